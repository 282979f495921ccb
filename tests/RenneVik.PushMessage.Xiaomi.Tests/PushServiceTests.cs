/*
 * Tests the Xiaomi push service through a container assembled as the example host assembles it.
 * The primary handler of every IHttpClientFactory client is replaced by _handler, whose
 * StatusCode, Answer and Error the tests set and whose recorded requests and bodies they read.
 * Each test builds its own provider, calls IPushService (or IMiPushService directly), then checks
 * the one recorded request's path, Authorization header and payload against the returned
 * PushResult. The payload's "message" field is itself a JSON string, so checks on it parse twice.
 */
using System.Net;
using System.Text.Json;
using Furion.HttpRemote;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.Enums;
using RenneVik.PushMessage.Service;
using RenneVik.PushMessage.Xiaomi.Api;
using RenneVik.PushMessage.Xiaomi.Service;
using Xunit;

namespace RenneVik.PushMessage.Xiaomi.Tests;

/// <summary>
/// 小米推送服务测试：按宿主的方式组装，HTTP 应答来自测试处理器
/// </summary>
public class PushServiceTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own handler and sees
    /// only its own requests.
    /// </summary>
    private readonly TestHandler _handler = new();

    /// <summary>
    /// With enabled false no Push:MiPush keys are set at all, so Enabled reads as false and there
    /// is no secret or package name. No base address is passed, so the interface's [BaseAddress] is
    /// used, as the last test checks.
    /// </summary>
    private IServiceProvider Build(bool enabled)
    {
        var settings = new Dictionary<string, string?>();
        if (enabled)
        {
            settings["Push:MiPush:Enabled"] = "true";
            settings["Push:MiPush:AppSecret"] = "secret";
            settings["Push:MiPush:AppPackageName"] = "com.example.app";
        }

        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings).Build())
            .AddLogging()
            .AddHttpDeclarative<IMiPushService>()
            .AddScoped<IPushService, PushService>();
        // ConfigureHttpClientDefaults covers the unnamed client that the declarative proxy takes
        // from the factory, so every request reaches _handler instead of the network.
        services.ConfigureHttpClientDefaults(builder => builder.ConfigurePrimaryHttpMessageHandler(() => _handler));
        return services.BuildServiceProvider();
    }

    private IPushService Push(bool enabled = true) =>
        Build(enabled).CreateScope().ServiceProvider.GetRequiredService<IPushService>();

    /// <summary>
    /// Assert.Single also fails the test unless exactly one request was sent.
    /// </summary>
    private JsonElement SentPayload() => JsonDocument.Parse(Assert.Single(_handler.Requests).Body).RootElement;

    private JsonElement SentMessage() => JsonDocument.Parse(SentPayload().GetProperty("message").GetString()!).RootElement;

    [Fact]
    public async Task SendAsync_ToDevice_PostsToRegIdAndReturnsMessageId()
    {
        // With the enabled settings and a device token, the request goes to regid, authorized as
        // "key=secret". msg-1 is expected from the handler's answer when none is set.
        var result = await Push().SendAsync(new UnifiedPushMessage { DeviceToken = "token-1", Title = "标题", Body = "内容" });

        var request = Assert.Single(_handler.Requests).Request;
        Assert.Equal("/v3/message/regid", request.RequestUri!.AbsolutePath);
        Assert.Equal("key=secret", Assert.Single(request.Headers.GetValues("Authorization")));
        Assert.Equal("token-1", SentPayload().GetProperty("registration_id").GetString());
        Assert.Equal("标题", SentMessage().GetProperty("notification").GetProperty("title").GetString());
        Assert.Equal("com.example.app", SentMessage().GetProperty("restricted_package_name").GetString());
        Assert.True(result.Success);
        Assert.Equal("msg-1", result.MessageId);
        Assert.Equal("token-1", result.DeviceToken);
    }

    /// <summary>
    /// Notification carries only notification, with message_type 0. Data carries only pass_through,
    /// whose payload is CustomData as a JSON string, with message_type 1. Silent carries both, with
    /// message_type 2.
    /// </summary>
    [Theory]
    [InlineData(PushMessageType.Notification, true, false, 0)]
    [InlineData(PushMessageType.Data, false, true, 1)]
    [InlineData(PushMessageType.Silent, true, true, 2)]
    public async Task SendAsync_BuildsPayloadShapeOfMessageType(PushMessageType type, bool notification, bool passThrough, int messageType)
    {
        await Push().SendAsync(new UnifiedPushMessage { DeviceToken = "t", MessageType = type, CustomData = new() { ["k"] = "v" } });

        var message = SentMessage();
        Assert.Equal(notification, message.TryGetProperty("notification", out _));
        Assert.Equal(passThrough, message.TryGetProperty("pass_through", out var pass));
        if (passThrough)
            Assert.Equal("""{"k":"v"}""", pass.GetProperty("payload").GetString());
        Assert.Equal(messageType, message.GetProperty("message_type").GetInt32());
    }

    [Fact]
    public async Task SendAsync_ToAlias_PostsAliasToAlias()
    {
        // No device token is set, so the alias in Extras selects the alias endpoint. The payload
        // must hold exactly alias and message, in that order, with no registration_id.
        var result = await Push().SendAsync(new UnifiedPushMessage { Extras = { ["alias"] = "bob" } });

        Assert.Equal("/v3/message/alias", Assert.Single(_handler.Requests).Request.RequestUri!.AbsolutePath);
        Assert.Equal("bob", SentPayload().GetProperty("alias").GetString());
        Assert.Equal(new[] { "alias", "message" }, SentPayload().EnumerateObject().Select(p => p.Name));
        Assert.True(result.Success);
    }

    [Fact]
    public async Task SendAsync_WithTokenAndAlias_PostsToRegId()
    {
        // A device token takes precedence over an alias: with both set, the request still goes to
        // regid.
        await Push().SendAsync(new UnifiedPushMessage { DeviceToken = "t", Extras = { ["alias"] = "bob" } });

        Assert.Equal("/v3/message/regid", Assert.Single(_handler.Requests).Request.RequestUri!.AbsolutePath);
    }

    /// <summary>
    /// A disabled service with a token gives SERVICE_DISABLED. No token and no alias gives
    /// INVALID_TARGET, and so does an alias that is not a string, e.g. 42. In every row nothing is
    /// sent and the token is echoed back.
    /// </summary>
    [Theory]
    [InlineData(false, "t", null, "SERVICE_DISABLED")]
    [InlineData(true, null, null, "INVALID_TARGET")]
    [InlineData(true, null, 42, "INVALID_TARGET")]
    public async Task SendAsync_WithoutServiceOrTarget_SendsNothing(bool enabled, string? token, object? alias, string code)
    {
        var message = new UnifiedPushMessage { DeviceToken = token };
        if (alias != null)
            message.Extras["alias"] = alias;

        var result = await Push(enabled).SendAsync(message);

        Assert.Empty(_handler.Requests);
        Assert.False(result.Success);
        Assert.Equal(code, result.ErrorCode);
        Assert.Equal(token, result.DeviceToken);
    }

    /// <summary>
    /// HTTP 200 with a non-zero code maps code and reason to ErrorCode and ErrorMessage. A blank
    /// 200 body fails with both null. A non-success status gives its enum name and the body text.
    /// RawResponse always holds the body as received.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, """{"code":22000,"reason":"bad"}""", "22000", "bad")]
    [InlineData(HttpStatusCode.OK, " ", null, null)]
    [InlineData(HttpStatusCode.BadRequest, "oops", "BadRequest", "oops")]
    public async Task SendAsync_WhenRejected_ReturnsFailure(HttpStatusCode status, string answer, string? code, string? reason)
    {
        _handler.StatusCode = status;
        _handler.Answer = answer;

        var result = await Push().SendAsync(new UnifiedPushMessage { DeviceToken = "t" });

        Assert.False(result.Success);
        Assert.Equal(code, result.ErrorCode);
        Assert.Equal(reason, result.ErrorMessage);
        Assert.Equal(answer, result.RawResponse);
        Assert.Equal("t", result.DeviceToken);
    }

    [Fact]
    public async Task SendAsync_WhenRequestThrows_ReturnsMiPushError()
    {
        // A transport exception is not rethrown: it comes back as a MI_PUSH_ERROR result whose
        // message contains the exception text.
        _handler.Error = new HttpRequestException("down");

        var result = await Push().SendAsync(new UnifiedPushMessage { DeviceToken = "t" });

        Assert.False(result.Success);
        Assert.Equal("MI_PUSH_ERROR", result.ErrorCode);
        Assert.Contains("down", result.ErrorMessage);
    }

    [Fact]
    public async Task SendTopicAndBroadcast_AreUnsupportedAndSendNothing()
    {
        var push = Push();
        // Even with a topic set and the service enabled, both calls return UNSUPPORTED_PLATFORM.
        var message = new UnifiedPushMessage { Topic = "news" };

        foreach (var result in new[] { await push.SendTopicAsync(message), await push.SendBroadcastAsync(message) })
            Assert.Equal("UNSUPPORTED_PLATFORM", result.ErrorCode);
        Assert.Empty(_handler.Requests);
    }

    [Fact]
    public async Task MiPushService_SendToUserAccount_PostsJsonBody()
    {
        _handler.StatusCode = HttpStatusCode.Accepted;
        // IMiPushService is transient, so it is taken from the root provider without a scope. The
        // declarative interface is called directly to check the POST method, the URL built from
        // [BaseAddress] plus the path, the header passed as given, and the anonymous object as the
        // JSON body.
        var service = Build(true).GetRequiredService<IMiPushService>();

        var response = await service.SendToUserAccountAsync("key=secret", new { user_account = "u1" });

        var (request, body) = Assert.Single(_handler.Requests);
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("https://api.xmpush.xiaomi.com/v3/message/user_account", request.RequestUri!.ToString());
        Assert.Equal("key=secret", Assert.Single(request.Headers.GetValues("Authorization")));
        Assert.Equal("""{"user_account":"u1"}""", body);
        // The 202 status shows the call hands back the raw HTTP response rather than a parsed
        // result.
        Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
    }
}
