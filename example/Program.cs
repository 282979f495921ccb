// 示例：做宿主的那部分工作（配置、依赖注入），发送一条消息并打印推送结果。
// 用法：dotnet run --project example -- send|topic|broadcast <消息 JSON 文件>
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Furion.HttpRemote;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenneVik.PushMessage.Service;
using RenneVik.PushMessage.Xiaomi.Api;
using RenneVik.PushMessage.Xiaomi.Service;

// Exactly two arguments are required: the command, then the path of the message JSON file. Any
// other count prints the usage line and exits with code 1.
if (args.Length != 2)
{
    Console.Error.WriteLine("用法: send|topic|broadcast <消息 JSON 文件>");
    return 1;
}

// appsettings.json is read from the build output directory, not the working directory. Environment
// variables are added after it, so they override its keys, e.g. Push__MiPush__AppSecret replaces
// Push:MiPush:AppSecret.
var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddEnvironmentVariables()
    .Build();
// Push:MiPush:BaseAddress becomes the address for IMiPushService. PushService is registered as
// scoped, so it is resolved inside a scope further down.
await using var provider = new ServiceCollection()
    .AddSingleton<IConfiguration>(configuration)
    .AddLogging(builder => builder.AddConsole())
    .AddHttpDeclarative<IMiPushService>(configuration["Push:MiPush:BaseAddress"])
    .AddScoped<IPushService, PushService>()
    .BuildServiceProvider();

// These options both read the message file and print the result. JsonStringEnumConverter lets
// MessageType be written by name, e.g. "Data".
var json = new JsonSerializerOptions
{
    WriteIndented = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    Converters = { new JsonStringEnumConverter() }
};
var message = JsonSerializer.Deserialize<UnifiedPushMessage>(File.ReadAllText(args[1]), json)!;
// Extras values deserialize as JsonElement because the value type is object. String elements are
// replaced by plain strings ("alias": "bob" becomes "bob"), while other kinds stay JsonElement.
// ToList copies the pairs first, so writing into the dictionary inside the loop does not break
// enumeration.
foreach (var (key, value) in message.Extras.ToList())
{
    if (value is JsonElement { ValueKind: JsonValueKind.String } text)
        message.Extras[key] = text.GetString()!;
}

using var scope = provider.CreateScope();
var push = scope.ServiceProvider.GetRequiredService<IPushService>();
// The message file is already parsed by this point, so a malformed file fails before an unknown
// command is reported.
var result = args[0] switch
{
    "send" => await push.SendAsync(message),
    "topic" => await push.SendTopicAsync(message),
    "broadcast" => await push.SendBroadcastAsync(message),
    _ => throw new ArgumentException($"未知命令: {args[0]}")
};
Console.WriteLine(JsonSerializer.Serialize(result, json));
return 0;
