/*
 * Builds every flashcard once, during type initialization, from five sources: star names from
 * ShuseiCatalog, a local list of twelve names with meanings from JuseiCatalog, an inline term
 * table, the stem and branch lists of Sexagenary, and six group keys read through
 * TenchusatsuCatalog. Each card is tagged with a deck id constant, and All, AllIds and ByDeck all
 * derive from that single list. Decks only describes the decks and is linked to cards solely by
 * matching DeckId.
 */
using System.Collections.Generic;
using System.Linq;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>個々の暗記カード（表=語・裏=意味）。</summary>
public sealed record Flashcard(string Id, string DeckId, string Front, string Back);

/// <summary>暗記カードの分冊（デッキ）。</summary>
public sealed record FlashcardDeck(string DeckId, string Title, string Description);

/// <summary>
/// 暗記カード集。
/// 表に 語、裏に 意味/説明 を載せる。
/// </summary>
public static class FlashcardLibrary
{
    /// <summary>
    /// These ids are stored as each card's DeckId and are the key ByDeck compares against. Card ids
    /// use their own prefixes instead, e.g. "isou-" or "kanshi-stem-".
    /// </summary>
    public const string DeckShusei = "shusei";
    public const string DeckJusei = "jusei";
    public const string DeckIsouTerms = "isou-terms";
    public const string DeckKanShiGogyo = "kanshi-gogyo";
    public const string DeckTenchusatsu = "tenchusatsu";

    public static IReadOnlyList<FlashcardDeck> Decks { get; } = new[]
    {
        new FlashcardDeck(DeckShusei, "十大主星", "貫索星〜玉堂星の10星の意味"),
        new FlashcardDeck(DeckJusei, "十二大従星", "天報星〜天馳星の12星の意味と点数"),
        new FlashcardDeck(DeckIsouTerms, "位相法用語", "干合・支合・支冲・刑・害・破・三合会局などの意味"),
        new FlashcardDeck(DeckKanShiGogyo, "十干十二支の五行・陰陽", "十干・十二支それぞれの五行と陰陽"),
        new FlashcardDeck(DeckTenchusatsu, "天中殺6グループ", "子丑〜戌亥の6グループの意味"),
    };

    /// <summary>
    /// Cards are appended deck by deck in a fixed order, and ByDeck keeps that order within a deck
    /// because Where preserves sequence.
    /// </summary>
    private static IReadOnlyList<Flashcard> BuildAll()
    {
        var juseiStars = new[]
            { "天貴星", "天恍星", "天南星", "天禄星", "天将星", "天堂星", "天胡星", "天極星", "天庫星", "天馳星", "天報星", "天印星" };
        var tenchusatsuGroups = new[]
            { "子丑", "寅卯", "辰巳", "午未", "申酉", "戌亥" };

        var cards = new List<Flashcard>();

        foreach (var s in ShuseiCatalog.AllStars)
        {
            cards.Add(new Flashcard("shusei-" + s, DeckShusei, s, ShuseiCatalog.Meaning(s)));
        }
        foreach (var s in juseiStars)
        {
            cards.Add(new Flashcard("jusei-" + s, DeckJusei, s, JuseiCatalog.Meaning(s)));
        }

        // Each term is used both as the card front and as the id suffix, e.g. "isou-干合", so terms
        // must stay distinct for ids to stay unique, because nothing checks for duplicates.
        var isouTerms = new (string Term, string Meaning)[]
        {
            ("干合", "特定の天干同士が引き合い化気する関係。縁の深さを示す"),
            ("支合", "特定の地支同士が結びつく関係。安定・親和を示す"),
            ("支冲", "正反対の支がぶつかる関係。変動・移動を示す"),
            ("刑", "干支同士がぶつかり合い、行き過ぎ・摩擦を生む関係。庫気刑（丑戌未）・生貴刑（寅巳申）・旺気刑（子卯）・自刑（辰午酉亥）に分類する"),
            ("害", "支合を妨げる関係"),
            ("破", "形を崩す関係"),
            ("三合会局", "三つの支が揃って一つの五行局をつくる関係。目的の共有で強い力を発揮する"),
            ("方三位", "同じ方角の三支が揃う関係。三合会局と並ぶ地支の結集パターン"),
            ("正気半会", "三合会局のうち、中心となる帝旺支を含む2支の組合せ。結びつきが強い"),
            ("雑気半会", "三合会局のうち、中心の帝旺支を含まない2支の組合せ。正気半会よりやや弱い結びつき"),
            ("納音", "同じ天干で地支が対冲の干支の組合せ。家系や移動の宿命的変動を示す"),
            ("律音", "全く同じ干支が命式に重なること。一徹さ・同質の強調を示す"),
            ("天剋地冲", "干が相剋し支が冲する、最も強い変動・刷新の関係"),
        };
        foreach (var (term, meaning) in isouTerms)
        {
            cards.Add(new Flashcard("isou-" + term, DeckIsouTerms, term, meaning));
        }

        // 十干・十二支の五行・陰陽。
        foreach (var stem in Sexagenary.Stems)
        {
            cards.Add(new Flashcard("kanshi-stem-" + stem, DeckKanShiGogyo,
                "十干「" + stem + "」",
                $"五行は{Sexagenary.StemElement(stem)}、{Sexagenary.StemPolarity(stem)}干です。"));
        }
        foreach (var branch in Sexagenary.Branches)
        {
            // Branch cards state only the element, whereas stem cards also give the polarity.
            cards.Add(new Flashcard("kanshi-branch-" + branch, DeckKanShiGogyo,
                "十二支「" + branch + "」",
                "五行は" + Sexagenary.BranchElement(branch) + "です。"));
        }

        // 天中殺の6グループ。
        foreach (var group in tenchusatsuGroups)
        {
            // The id uses the raw group key, e.g. "tenchusatsu-子丑", while the front shows the
            // catalog's display name for it.
            cards.Add(new Flashcard("tenchusatsu-" + group, DeckTenchusatsu,
                TenchusatsuCatalog.GroupName(group),
                TenchusatsuCatalog.Summary(group)));
        }

        return cards;
    }

    public static IReadOnlyList<Flashcard> All { get; } = BuildAll();

    /// <summary>デッキに属する暗記カードだけを取り出す。</summary>
    public static IReadOnlyList<Flashcard> ByDeck(string deckId) =>
        All.Where(c => c.DeckId == deckId).ToList();

    /// <summary>
    /// Static initializers run in declaration order, so this must stay below All. If it were placed
    /// above All, All would still be null here and the type would fail to initialize.
    /// </summary>
    public static IReadOnlyList<string> AllIds { get; } = All.Select(c => c.Id).ToList();
}
