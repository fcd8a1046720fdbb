/*
 * Two check questions for each basic lesson (0-1 to 0-6), asked under the lesson text. They carry
 * the keys of the quiz questions on the same point, so an answer here feeds the same topic stats
 * and review card. Choice order is fixed per question.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>基礎レッスンの確認問題。</summary>
public static class LessonQuizzes
{
    /// <summary>レッスン番号の確認問題。未知の番号は空。</summary>
    public static IEnumerable<QuizItem> For(string lessonNo) => lessonNo switch
    {
        "0-1" =>
        [
            Item(1, "五行「木」が生じる（生み出す）五行は？", "火", ["土", "金", "水"], "相生の順は木→火→土→金→水→木。木は火を生みます。", LearningTopic.Gogyo, "gogyo-sousei"),
            Item(2, "五行「木」が剋す五行は？", "土", ["火", "金", "水"], "相剋は木剋土・土剋水・水剋火・火剋金・金剋木。木は土を抑えます。", LearningTopic.Gogyo, "gogyo-sokoku"),
        ],
        "0-2" =>
        [
            Item(3, "十干「丙」の五行は？", "火", ["木", "土", "水"], "甲乙は木、丙丁は火、戊己は土、庚辛は金、壬癸は水です。", LearningTopic.KanShi, "kanshi-stem"),
            Item(4, "十二支「申」の五行は？", "金", ["木", "火", "土"], "寅卯は木、巳午は火、申酉は金、亥子は水、辰戌丑未は土です。", LearningTopic.KanShi, "kanshi-branch"),
        ],
        "0-3" =>
        [
            Item(5, "どの蔵干を採るかを決めるものは？", "節入りからの経過日数", ["生まれた時刻", "干の陰陽", "年支の五行"], "節入りからの日数が浅いうちは初気、時間が経つほど本気に近づきます。", LearningTopic.Zokan, "zokan-honki"),
            Item(6, "元命（中心星）の材料になるのは、どの支の蔵干？", "月支", ["年支", "日支", "時支"], "月支の蔵干（多くは本気）から元命を導きます。", LearningTopic.Genmei, "genmei"),
        ],
        "0-4" =>
        [
            Item(7, "人体星図に入る十大主星はいくつ？", "5つ", ["3つ", "10", "12"], "陽占の人体星図は、十大主星5つと十二大従星3つから成ります。", LearningTopic.Shusei, "shusei"),
            Item(8, "人体星図に入る十二大従星はいくつ？", "3つ", ["5つ", "10", "12"], "十二大従星は年支・月支・日支に当てる3つです。", LearningTopic.Jusei, "jusei"),
        ],
        "0-5" =>
        [
            Item(9, "干合の組み合わせはどれ？", "甲・己", ["甲・庚", "丙・丁", "戊・壬"], "干合は甲己・乙庚・丙辛・丁壬・戊癸の5組です。", LearningTopic.GanGo, "gango"),
            Item(10, "支冲（正反対の支がぶつかる）の組み合わせはどれ？", "子・午", ["子・丑", "寅・亥", "卯・戌"], "支冲は十二支を円に並べて正反対の位置どうし。子の対冲は午です。", LearningTopic.Shichu, "shichu"),
        ],
        "0-6" =>
        [
            Item(11, "大運は何年ごとに巡る？", "10年", ["1年", "5年", "12年"], "大運は10年ごとに巡る後天的な運の流れです。", LearningTopic.Daiun, "daiun"),
            Item(12, "年運（毎年の干支）が切り替わるのはいつ？", "立春", ["元日", "冬至", "誕生日"], "年運は暦と同じく立春を境に切り替わります。", LearningTopic.YearBoundary, "year-boundary"),
        ],
        _ => [],
    };

    /// <summary>
    /// Odd seeds number the item "1" and even seeds "2", so seeds 3 and 4 in lesson 0-2 give items
    /// "1" and "2". The answer is paired with true and each wrong option with false before
    /// shuffling. The seed is a constant written into each call, so the same question always gets
    /// the same shuffle seed. Every lesson item is Beginner, and the key is passed through
    /// unchanged, so an answer here lands on the same key that QuestionBank uses for that topic.
    /// </summary>
    private static QuizItem Item(int seed, string question, string answer, string[] wrong, string explanation, LearningTopic topic, string key)
        => new((seed % 2 == 1 ? 1 : 2).ToString(), question,
            LearningContentBuilder.Shuffle([(answer, true), .. wrong.Select(w => (w, false))], seed),
            answer, explanation, topic, QuizDifficulty.Beginner, key);
}
