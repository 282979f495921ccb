// 小米推送服务端的本机替身：只供示例在本机发送，按请求作答。
// 启动：dotnet run --project stubs/MiPushServer -- --urls http://127.0.0.1:5080 --AppSecret … --AppPackageName …
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var secret = app.Configuration["AppSecret"];
var packageName = app.Configuration["AppPackageName"];

foreach (var (endpoint, target) in new[] { ("regid", "registration_id"), ("alias", "alias"), ("user_account", "user_account") })
{
    app.MapPost($"/v3/message/{endpoint}", async (HttpRequest request) =>
    {
        if (request.Headers.Authorization != $"key={secret}")
            return Results.Text("invalid authorization", statusCode: 401);

        JsonObject body, message;
        try
        {
            body = (await JsonNode.ParseAsync(request.Body))!.AsObject();
            message = JsonNode.Parse(body["message"]!.GetValue<string>())!.AsObject();
        }
        catch (Exception)
        {
            return Results.Text("body must be a JSON object whose message is a JSON object string", statusCode: 400);
        }

        if (body[target] is null)
            return Results.Json(new { result = "error", code = 1, reason = $"missing {target}" });
        if (!string.IsNullOrEmpty(packageName) && message["restricted_package_name"]?.ToString() != packageName)
            return Results.Json(new { result = "error", code = 2, reason = $"restricted_package_name is not {packageName}" });

        var id = Guid.NewGuid().ToString("N");
        Console.WriteLine($"{id} /v3/message/{endpoint} {target}={body[target]} {body["message"]}");
        return Results.Json(new { result = "ok", code = 0, data = new { id } });
    });
}

app.Run();
