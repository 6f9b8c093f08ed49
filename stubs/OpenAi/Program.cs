// Stand-in for OpenAI's chat completions server, which can't be reached here. Started as
// `dotnet run --project stubs/OpenAi -- http://127.0.0.1:5055`, it listens on that loopback address.
// POST /v1/chat/completions with a bearer token and a JSON body holding a model and a non-empty messages
// array answers a chat completion whose content names the model and quotes the last message's content;
// without a token it answers 401, with a body that lacks those 400, and on any other path 404.
OpenAiServer.Start(args[0]).WaitForShutdown();

public record ChatMessage(string? role, string? content);

public record ChatRequest(string? model, ChatMessage[]? messages);

public static class OpenAiServer
{
    // Starts listening on url (port 0 takes a free port); the app's Urls say where it listens.
    public static WebApplication Start(string url)
    {
        var app = WebApplication.Create();
        app.Urls.Add(url);
        app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
        {
            var authorization = request.Headers.Authorization.ToString();
            // Any non-blank token passes here; OpenAI's server rejects keys it does not know.
            if (!authorization.StartsWith("Bearer ") || authorization["Bearer ".Length..].Trim() == "")
                return Results.Unauthorized();
            ChatRequest? body;
            try { body = await request.ReadFromJsonAsync<ChatRequest>(); }
            catch (Exception e) when (e is System.Text.Json.JsonException or InvalidOperationException) { body = null; }
            if (body is not { model: { } model, messages: [.., var last] })
                return Results.BadRequest(new { error = new { message = "model and messages are required" } });
            // The content only echoes the last message, where OpenAI answers with generated text.
            return Results.Json(new
            {
                id = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model,
                choices = new[]
                {
                    new { index = 0, message = new ChatMessage("assistant", $"{model} answers \"{last.content}\""), finish_reason = "stop" }
                }
            });
        });
        app.Start();
        return app;
    }
}
