/*
 * Builds the rows of a master reference table and a fixed glossary of terms for display.
 * BuildMasterRows reads the stem and branch lists from Sexagenary and the star lists from
 * ShuseiCatalog and JuseiCatalog, and adds rows in four passes, so rows come out grouped by
 * category in that order. For the twelve stages, BranchOfStage first finds a branch under the stem
 * 甲, and that branch is then used to look up the star. The glossary is a static list built when
 * the type is initialised, and its star entries take their meanings from the catalogs.
 */
using System.Linq;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>マスター表示用の1行（分類・名称・値・補足）。</summary>
public sealed record MasterRow(string Group, string Label, string Value, string Note);

/// <summary>
/// Holds no state apart from the glossary, so BuildMasterRows returns a new list on every call.
/// </summary>
public static class MasterCatalog
{
    /// <summary>十干・十二支・二十八元・十大主星・十二大従星の一覧。単一の参照テーブルから組み立てる。</summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows()
    {
        // The four loops below append in sequence, so their order sets the order of the groups in
        // the table.
        var rows = new List<MasterRow>();
        // The value joins the stem's element and polarity with "・", and the note stays empty.
        foreach (var stem in Sexagenary.Stems)
            rows.Add(new MasterRow("十干", stem, Sexagenary.StemElement(stem) + "・" + Sexagenary.StemPolarity(stem), ""));
        foreach (var branch in Sexagenary.Branches)
        {
            // Each hidden stem becomes stem, kind, day count and "日", and the parts are joined
            // with "/", so a branch with three hidden stems gives three slash-separated segments.
            var hidden = string.Join("/", Sexagenary.HiddenStems(branch).Select(h => $"{h.Stem}{h.Kind}{h.Days}日"));
            // Every branch gets the same fixed note about choosing the hidden stem by days since
            // the solar-term entry.
            rows.Add(new MasterRow("二十八元", branch, hidden, "節入りからの経過日数で初気→中気→本気を採用"));
        }
        // The group column holds the star's category and the note holds its meaning, which comes
        // from the same catalog text the glossary uses.
        foreach (var star in ShuseiCatalog.AllStars)
            rows.Add(new MasterRow("十大主星", star, ShuseiCatalog.StarGroup(star), ShuseiCatalog.Meaning(star)));
        // The meaning from the third tuple element is discarded, so these rows show only the
        // stage-to-star mapping and points.
        foreach (var stage in Sexagenary.TwelveStages)
        {
            // 一覧は甲で各運の星と点数
            var (name, points, _) = JuseiCatalog.Star("甲", BranchOfStage("甲", stage));
            // The label is the stage, an arrow and the star name, for example "stage→name", and
            // the value is the points followed by 点.
            rows.Add(new MasterRow("十二大従星", stage + "→" + name, $"{points}点", "十二運との対応（通説）"));
        }
        return rows;
    }

    /// <summary>
    /// Searches the branches in their list order and returns the first one whose twelve-stage under
    /// the given stem equals the requested stage.
    /// </summary>
    private static string BranchOfStage(string stem, string stage)
    {
        // 指定の十二運になる地支を逆算
        foreach (var b in Sexagenary.Branches)
            if (Sexagenary.TwelveStage(stem, b) == stage) return b;
        // Reached only when no branch yields the stage. 子 is returned so the star lookup still
        // gets a branch.
        return "子";
    }

    /// <summary>用語集。教材の主要用語を網羅する。</summary>
    public static readonly IReadOnlyList<GlossaryEntry> Glossary =
    [
        new("陰占", "年・月・日の干支で表す命式の土台。家系や宿命の構造を読む"),
        new("陽占", "陰占から導く人体星図。十大主星5つと十二大従星3つで性格と人生を読む"),
        new("人体星図", "頭・胸・腹・左手・右手に主星、初年・中年・晩年に従星を配した図。算命学の代名詞"),
        new("元命", "月支の蔵干から採る中心星。その人の本質・人生のテーマを示す"),
        new("十大主星", "貫索・石門・鳳閣・調舒・禄存・司禄・車騎・牽牛・龍高・玉堂の10星。日干との五行関係で決まる"),
        new("十二大従星", "天報〜天馳の12星。人生の各時期のエネルギー状態を示し、点数（1〜12点）を持つ"),
        new("エネルギー点数", "三つの従星の点数合計（最大36点）。体力・気力の総量の目安"),
        new("天中殺", "日干支の旬から決まる、十二支のうち欠けた2支。6グループあり、該当する年月日は新規拡大に不向きとされる"),
        // 十大主星（ShuseiCatalog の meaning を単一ソースにして重複を防ぐ）
        new("貫索星", ShuseiCatalog.Meaning("貫索星")),
        new("石門星", ShuseiCatalog.Meaning("石門星")),
        new("鳳閣星", ShuseiCatalog.Meaning("鳳閣星")),
        new("調舒星", ShuseiCatalog.Meaning("調舒星")),
        new("禄存星", ShuseiCatalog.Meaning("禄存星")),
        new("司禄星", ShuseiCatalog.Meaning("司禄星")),
        new("車騎星", ShuseiCatalog.Meaning("車騎星")),
        new("牽牛星", ShuseiCatalog.Meaning("牽牛星")),
        new("龍高星", ShuseiCatalog.Meaning("龍高星")),
        new("玉堂星", ShuseiCatalog.Meaning("玉堂星")),
        // 十二大従星（JuseiCatalog の meaning を単一ソースにして重複を防ぐ）
        new("天報星", JuseiCatalog.Meaning("天報星")),
        new("天印星", JuseiCatalog.Meaning("天印星")),
        new("天貴星", JuseiCatalog.Meaning("天貴星")),
        new("天恍星", JuseiCatalog.Meaning("天恍星")),
        new("天南星", JuseiCatalog.Meaning("天南星")),
        new("天禄星", JuseiCatalog.Meaning("天禄星")),
        new("天将星", JuseiCatalog.Meaning("天将星")),
        new("天堂星", JuseiCatalog.Meaning("天堂星")),
        new("天胡星", JuseiCatalog.Meaning("天胡星")),
        new("天極星", JuseiCatalog.Meaning("天極星")),
        new("天庫星", JuseiCatalog.Meaning("天庫星")),
        new("天馳星", JuseiCatalog.Meaning("天馳星")),
        // 二十八元・位相法
        new("蔵干", "地支の中に蔵された天干。算命学では二十八元と呼び、節入りからの日数で初気・中気・本気を使い分ける"),
        new("位相法", "干合・支合・三合会局・方三位・正気半会・雑気半会・支冲・刑（庫気刑・生貴刑・旺気刑・自刑）・害・破など、干支同士の関係を読む技法"),
        new("干合", "特定の天干同士が引き合い化気する関係。縁の深さを示す"),
        new("支合", "特定の地支同士が結びつく関係。安定・親和を示す"),
        new("三合会局", "三つの支が揃って一つの五行局をつくる関係。目的の共有で強い力を発揮する"),
        new("正気半会", "三合会局のうち、中心となる帝旺支を含む2支（長生+帝旺 または 帝旺+墓庫）の組合せ。結びつきが強い"),
        new("雑気半会", "三合会局のうち、中心の帝旺支を含まない2支（長生+墓庫）の組合せ。正気半会よりやや弱い結びつき"),
        new("支冲", "正反対の支がぶつかる関係。変動・移動を示す"),
        new("刑", "干支同士がぶつかり合い、行き過ぎ・摩擦を生む関係。算命学では庫気刑（丑戌未）・生貴刑（寅巳申）・旺気刑（子卯）・自刑（辰午酉亥）に分類する"),
        // 刑の種別定義（庫気刑・生貴刑・旺気刑・自刑の4種）
        new("庫気刑", "丑・戌・未の三刑。目上との争い、権力や財産をめぐる摩擦を示す"),
        new("生貴刑", "寅・巳・申の三刑。目下との争い、出世や名誉をめぐる摩擦を示す"),
        new("旺気刑", "子・卯の刑。他人との争い、礼儀を欠いた衝突を示す"),
        new("自刑", "辰・午・酉・亥の自刑。身内や自分自身との葛藤、自らを追い込みやすい関係を示す"),
        new("納音", "同じ天干で地支が対冲の干支の組合せ。家系や移動の宿命的変動を示す"),
        new("律音", "全く同じ干支が命式に重なること。一徹さ・同質の強調を示す"),
        new("守護神", "命式の気候バランスを整える五行・十干。調候守護神が代表的（流派により算法が異なる）"),
        new("異常干支", "六十干支のうち、宿命に強い個性・スケール・特殊な縁を与えるとされる特定の干支。本ソフトは朱学院系の7干支（暗合＋天極星/天報星）に基づく"),
        new("宿命中殺", "命式の年月日の支に、自分の天中殺の支を持つこと。年柱該当＝生年中殺、月柱該当＝生月中殺と個別に区別し、両方該当は二中殺として強調する。日柱は旬空の構造上、対象にならない"),
        new("干支番号", "六十干支の通し番号（甲子=1〜癸亥=60）。命式の干支を一意に識別する番号"),
        new("剋線", "人体星図の5つの位置に配置された十大主星どうしを、五行の相剋関係（木剋土・土剋水・水剋火・火剋金・金剋木）で結んだ線。内面の葛藤やエネルギーの偏りの現れとされる"),
        new("五本能", "十大主星を5つの本能（自我=守備／伝達=表現／蓄財=魅力／行動=攻撃／習得=学習）へ分類したもの。人体星図の星の偏りから強み・欠けを読む"),
        new("開運ナビ", "守護神の五行から導く開運の色・方位・季節・相性の良い干・行動指針。守護神が無い流派では最も不足する五行で代用"),
        new("大運", "10年ごとに巡る後天運。立運年齢から始まり、月柱から順行または逆行する"),
        new("立運", "大運が始まる年齢。生まれた日から節入りまでの日数を3で割って求める（丸め方は流派差）"),
        new("年運", "毎年巡る干支による1年の運気。立春で切り替わる"),
    ];
}
