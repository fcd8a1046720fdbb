/*
 * Small option types the screen view models switch on: the reading-practice self grade, the
 * presentation screen's display theme, the script chapters, the life-map year range, and one
 * library category entry with its count.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>読解演習の自己採点。未採点が既定値（0）。</summary>
public enum ReadingSelfAssessment { NotAssessed = 0, Got, NotYet }

/// <summary>プレゼンテーション画面の表示テーマ。</summary>
public enum PresentationTheme { JintaiChart, ThisYearFortune, LuckFlow, TenchusatsuCalendar }

/// <summary>鑑定台本の章。</summary>
public enum ScriptChapterKind { Shukumei, UnkiNoNagare, ThemeFukabori, Matome }

/// <summary>ライフマップの表示期間。</summary>
public enum ThemeLifeMapRangeMode { TenYears, TwentyYears, Lifetime }

/// <summary>ライブラリのカテゴリ1件（件数つき）。</summary>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);
