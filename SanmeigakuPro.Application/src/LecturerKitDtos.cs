using System.Text.Json;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Rulesets;
using FortuneKit.Application.Operations;

namespace SanmeigakuPro.Application.Operations;

/// <summary>研修タブの一覧 DTO（UI 表示用）。</summary>
public sealed record LecturerKitFieldDto(string Label, string Answer, bool IsMasked);

/// <summary>算出根拠ヒント 1 件の DTO。</summary>
public sealed record LecturerKitHintDto(string No, string Title, string Formula, string Explanation);
