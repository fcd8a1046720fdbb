/*
 * Runs the reading-polish, assistant-chat and social-post use cases through LocalAiFixture, wired
 * the way the comment at Polish says. Without a model file, or with the disable variable set, the
 * offline paths answer. With a model file, the host starts the server beside the test assembly,
 * and env.Timeout bounds those calls. The server-backed assertions expect the reply to equal the
 * trimmed input text.
 */
using FortuneKit.Application.Operations;
using FortuneKit.LocalAi;

namespace SanmeigakuPro.Tests.LocalAi;

public class LocalAiTests
{
    /// <summary>
    /// The first heading ends in two spaces and the paragraphs are split by four newlines; the
    /// offline assertions expect the spaces stripped and the gap cut to one blank line.
    /// </summary>
    private const string Reading = "【人体星図（十大主星）】  \n胸に貫索星を持ち、芯の強さが持ち味です。\n\n\n\n【天中殺】\n戌亥天中殺です。";
    private const string Name = "サンプル 太郎";
    private const string Topic = "中心星（元命）: 貫索星\nサンプル 太郎 さんは戌亥天中殺";

    // As App.ConfigureServices composes them.
    private static PolishReadingTextUseCase Polish(LocalAiFixture env)
        => new(new LlamaServerTextPolisher(env.Host, "鑑定文を整えてください。", new OfflineTextPolisher(LocalAiFixture.Trailer)));

    /// <summary>
    /// The chat service gets the fixture's Guidance text, and the disabled test expects exactly
    /// that text back.
    /// </summary>
    private static AskAiAssistantUseCase Chat(LocalAiFixture env) => new(new LocalAiChatService(env.Host, LocalAiFixture.Guidance));

    private static GenerateSocialPostUseCase SocialPost(LocalAiFixture env)
        => new(new LlamaServerSocialPostGenerator(env.Host, new OfflineSocialPostComposer()));

    [Fact]
    public async Task Polish_offline_adds_the_trailer_once_and_keeps_headings()
    {
        using var env = new LocalAiFixture(withModel: false);
        var first = await Polish(env).ExecuteAsync(Reading);
        // Polishing the already polished text checks that the trailer is not appended a second
        // time and that the text does not change further.
        var second = await Polish(env).ExecuteAsync(first.Text);

        Assert.False(second.UsedLocalModel);
        Assert.Equal(first.Text, second.Text);
        // Splitting on the trailer and skipping the first part leaves one part per occurrence, so
        // Single means the trailer appears exactly once.
        Assert.Single(second.Text.Split(LocalAiFixture.Trailer)[1..]);
        Assert.StartsWith("【人体星図（十大主星）】\n胸に", second.Text);
        Assert.Contains("持ち味です。\n\n【天中殺】", second.Text);
    }

    [Fact]
    public async Task Polish_through_the_server_uses_the_local_model()
    {
        using var env = new LocalAiFixture(withModel: true);
        // The timeout token is passed because this call may start the server.
        var result = await Polish(env).ExecuteAsync(Reading, env.Timeout);

        Assert.True(result.UsedLocalModel);
        Assert.Equal(Reading.Trim(), result.Text);
    }

    [Fact]
    public async Task Chat_answers_with_the_guidance_when_disabled()
    {
        using var disabled = new LocalAiFixture(withModel: true);
        // Set after the fixture is built and the model file exists, so only the disable variable
        // can stop the server path.
        Environment.SetEnvironmentVariable(disabled.Options.EnvDisable, "1");
        Assert.Equal(LocalAiFixture.Guidance, await Chat(disabled).ExecuteAsync("天中殺って何ですか？", "prompt"));
    }

    [Fact]
    public async Task Chat_answers_through_the_server()
    {
        using var env = new LocalAiFixture(withModel: true);
        // Leading and trailing spaces on the question are expected to be trimmed from the answer.
        Assert.Equal("天中殺って何ですか？", await Chat(env).ExecuteAsync(" 天中殺って何ですか？ ", "prompt", env.Timeout));
    }

    [Fact]
    public async Task Social_post_through_the_server_keeps_out_the_client_name()
    {
        using var env = new LocalAiFixture(withModel: true);
        // Topic contains Name, and Name is also passed in the exclusion list, so the draft must
        // drop it while keeping the star name.
        var draft = await SocialPost(env).ExecuteAsync(Topic, ["算命学"], [Name], env.Timeout);

        Assert.True(draft.UsedLocalModel);
        Assert.Contains("貫索星", draft.Text);
        Assert.DoesNotContain(Name, draft.Text);
    }

    [Fact]
    public async Task Social_post_without_a_chart_gives_no_draft()
    {
        using var env = new LocalAiFixture(withModel: false);
        // With a null topic, null tags and null names, the use case is expected to return an empty
        // draft rather than throw.
        Assert.Equal("", (await SocialPost(env).ExecuteAsync(null, null, null)).Text);
    }
}
