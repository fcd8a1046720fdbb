/*
 * Stand-in for llama.cpp's `llama-server` (and the GGUF model it would load), which can't be had
 * here. It takes the same arguments FortuneKit.LocalAi.LlamaServerHost passes
 * (-m <model> --host 127.0.0.1 --port <port>), refuses to start when the model file is missing,
 * listens on 127.0.0.1 only, and answers:
 *   GET  /health               {"status":"ok"}
 *   POST /v1/chat/completions  an OpenAI-style chat completion whose content is the last user
 *                              message of the request, unchanged (no model runs)
 * Anything else gets 404. It runs until the process is ended.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

string? model = null;
var port = 8080;
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] is "-m" or "--model") model = args[++i];
    else if (args[i] == "--port") port = int.Parse(args[++i]);
}
if (model is null || !File.Exists(model))
{
    Console.Error.WriteLine($"error: failed to load model '{model}'");
    return 1;
}

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.Error.WriteLine($"server is listening on http://127.0.0.1:{port}");
while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    var path = request.Url!.AbsolutePath;
    JsonNode reply;
    if (request.HttpMethod == "GET" && path == "/health")
    {
        reply = new JsonObject { ["status"] = "ok" };
    }
    else if (request.HttpMethod == "POST" && path == "/v1/chat/completions")
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var body = JsonNode.Parse(await reader.ReadToEndAsync())!;
        var content = body["messages"]!.AsArray().LastOrDefault(m => (string?)m!["role"] == "user")?["content"]?.GetValue<string>() ?? "";
        reply = new JsonObject
        {
            ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
            ["object"] = "chat.completion",
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["model"] = Path.GetFileName(model),
            ["choices"] = new JsonArray(new JsonObject
            {
                ["index"] = 0,
                ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = content },
                ["finish_reason"] = "stop",
            }),
        };
    }
    else
    {
        context.Response.StatusCode = 404;
        reply = new JsonObject { ["error"] = new JsonObject { ["code"] = 404, ["message"] = "File Not Found" } };
    }
    var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
    context.Response.ContentType = "application/json; charset=utf-8";
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}
