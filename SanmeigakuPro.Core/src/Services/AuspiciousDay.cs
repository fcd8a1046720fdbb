using System;

namespace SanmeigakuPro.Core.Services;

/// <summary>一日の吉凶判断を一行にまとめたもの。</summary>
public sealed record AuspiciousDay(
    DateOnly Date,
    string Kanji,
    string Shusei,
    string Mark,
    string Note,
    bool IsTenchusatsuDay);
