namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// 守護神の判定結果:主となる干・五行、忌む五行と詳細を保持する。
/// </summary>
public sealed record ShugojinResult(string PrimaryStems, string PrimaryElement, string UnfavorableElement, string Detail);
