/*
 * Sends a UnifiedPushMessage to the Xiaomi push API and turns the HTTP reply into a PushResult.
 * SendAsync checks the Enabled flag from the Push:MiPush configuration section, builds a flat
 * dictionary through BuildMiPushPayload, and calls the regid or alias endpoint of IMiPushService
 * depending on the message's target. It then maps the status code and JSON body onto the result.
 * Exceptions raised inside SendAsync's try block are logged and returned as MI_PUSH_ERROR results.
 * Topic and broadcast sends return a failure without making any request.
 */
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Text.Json;
using RenneVik.Enums;
using RenneVik.PushMessage.Config;
using RenneVik.PushMessage.Service;
using RenneVik.PushMessage.Xiaomi.Api;
using RenneVik.PushMessage.Xiaomi.Response;

namespace RenneVik.PushMessage.Xiaomi.Service;

/// <summary>
/// 小米推送服务实现类
/// </summary>
public class PushService : IPushService, IScoped, IPrivateDependency
{
    /// <summary>
    /// 小米推送配置
    /// </summary>
    private readonly MiPushConfig _config;

    /// <summary>
    /// 日志记录器
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// 小米推送服务客户端
    /// </summary>
    private readonly Api.IMiPushService _service;

    /// <summary>
    /// 初始化小米推送服务实例
    /// </summary>
    /// <param name="configuration">配置接口</param>
    /// <param name="service">小米推送服务客户端</param>
    /// <param name="logger">日志记录器</param>
    public PushService(IConfiguration configuration, Api.IMiPushService service, ILogger<PushService> logger)
    {
        // When the Push:MiPush section is missing or cannot be bound, a default MiPushConfig is
        // used, so _config is never null.
        _config = configuration.GetSection("Push:MiPush").Get<MiPushConfig>() ?? new MiPushConfig();
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// 推送平台类型
    /// </summary>
    public PushPlatform Platform => PushPlatform.Xiaomi;

    /// <summary>
    /// 发送单条推送消息
    /// </summary>
    /// <param name="message">推送消息</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>推送结果</returns>
    public async Task<PushResult> SendAsync(UnifiedPushMessage message, CancellationToken cancellationToken = default)
    {
        // A disabled service returns a failure before any payload is built or any request is sent.
        if (!_config.Enabled)
        {
            return new PushResult
            {
                Success = false,
                DeviceToken = message.DeviceToken,
                ErrorCode = "SERVICE_DISABLED",
                ErrorMessage = "小米推送服务未启用",
                Platform = Platform
            };
        }

        try
        {
            var payload = BuildMiPushPayload(message);
            // The app secret goes into the Authorization header as "key=<secret>" on every call.
            var authorization = $"key={_config.AppSecret}";

            HttpResponseMessage apiResponse;
            // A device token wins over an alias, so a message with both is sent to the regid
            // endpoint. An alias counts only when Extras holds a non-empty string under "alias";
            // any other value type is treated as absent.
            if (!string.IsNullOrEmpty(message.DeviceToken))
            {
                apiResponse = await _service.SendToRegIdAsync(authorization, payload, cancellationToken);
            }
            else if (!string.IsNullOrEmpty(message.Extras.GetValueOrDefault("alias") as string))
            {
                apiResponse = await _service.SendToAliasAsync(authorization, payload, cancellationToken);
            }
            else
            {
                // Token lists, topics and all-device targets are never sent from here, because
                // only a single token or an alias reaches a request.
                return new PushResult
                {
                    Success = false,
                    DeviceToken = message.DeviceToken,
                    ErrorCode = "INVALID_TARGET",
                    ErrorMessage = "需要指定设备令牌或别名",
                    Platform = Platform
                };
            }

            // RawResponse keeps the body text for every status code, including error statuses.
            var result = new PushResult
            {
                Platform = Platform,
                RawResponse = await apiResponse.Content.ReadAsStringAsync(cancellationToken)
            };

            // Only 200 OK has its body parsed as a MiPushResponse. Any other status records the
            // enum name as ErrorCode, e.g. 401 gives "Unauthorized".
            if (apiResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var content = await apiResponse.Content.ReadAsStringAsync(cancellationToken);
                var miResponse = !string.IsNullOrWhiteSpace(content)
                    ? JsonSerializer.Deserialize<MiPushResponse>(content)
                    : null;
                // Success requires a parsed reply with Code 0. An empty or whitespace body leaves
                // miResponse null, so Success is false and ErrorCode and ErrorMessage stay null.
                result.Success = miResponse?.Code == 0;
                result.MessageId = miResponse?.Data?.Id;
                if (!result.Success)
                {
                    result.ErrorCode = miResponse?.Code.ToString();
                    result.ErrorMessage = miResponse?.Reason;
                }
            }
            else
            {
                result.Success = false;
                result.ErrorCode = apiResponse.StatusCode.ToString();
                result.ErrorMessage = await apiResponse.Content.ReadAsStringAsync(cancellationToken);
            }

            result.DeviceToken = message.DeviceToken;
            return result;
        }
        catch (Exception ex)
        {
            // Exceptions from BuildMiPushPayload reach this point too, so those are logged twice:
            // once there and once here.
            _logger.LogError(ex, "小米推送失败");
            return new PushResult
            {
                Success = false,
                DeviceToken = message.DeviceToken,
                ErrorCode = "MI_PUSH_ERROR",
                ErrorMessage = $"小米推送错误: {ex.Message}",
                Platform = Platform
            };
        }
    }

    /// <summary>
    /// 按主题发送推送消息
    /// </summary>
    /// <param name="message">推送消息</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>推送结果</returns>
    public Task<PushResult> SendTopicAsync(UnifiedPushMessage message, CancellationToken cancellationToken = default)
    {
        // No request is made. Unlike the other failure results, DeviceToken is left unset.
        return Task.FromResult(new PushResult
        {
            Success = false,
            ErrorCode = "UNSUPPORTED_PLATFORM",
            ErrorMessage = $"不支持的推送平台: {Platform}",
            Platform = Platform
        });
    }

    /// <summary>
    /// 发送广播推送消息
    /// </summary>
    /// <param name="message">推送消息</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>推送结果</returns>
    public Task<PushResult> SendBroadcastAsync(UnifiedPushMessage message, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(new PushResult
        {
            Success = false,
            ErrorCode = "UNSUPPORTED_PLATFORM",
            ErrorMessage = $"不支持的推送平台: {Platform}",
            Platform = Platform
        });
    }

    /// <summary>
    /// 构建小米推送负载
    /// </summary>
    /// <param name="message">推送消息</param>
    /// <returns>小米推送负载</returns>
    private object BuildMiPushPayload(UnifiedPushMessage message)
    {
        try
        {
            // A null message is rejected here. The exception is then logged and rethrown by the
            // catch below.
            if (message == null)
                throw new ArgumentNullException(nameof(message), "推送消息不能为空");

            var payload = new Dictionary<string, object>();

            // 设置目标
            if (!string.IsNullOrWhiteSpace(message.DeviceToken))
            {
                // Target precedence: a single token, then the alias, then the token list, then the
                // topic, and finally all devices.
                payload["registration_id"] = message.DeviceToken;
            }
            else if (message.Extras.GetValueOrDefault("alias") is string { Length: > 0 } alias)
            {
                // 与 SendAsync 一样，只认非空字符串
                payload["alias"] = alias;
            }
            else if (message.DeviceTokens != null && message.DeviceTokens.Count > 0)
            {
                // The token list is joined with commas, e.g. ["a","b"] becomes "a,b", and it is
                // sent under the same key as a single token.
                payload["registration_id"] = string.Join(",", message.DeviceTokens);
            }
            else if (!string.IsNullOrWhiteSpace(message.Topic))
            {
                payload["topic"] = message.Topic;
            }
            else
            {
                // This sets "all" to the string "true", not a boolean, and applies when no token,
                // alias, token list or topic is given.
                payload["all"] = "true";
            }

            // 构建消息内容
            var messageContent = new Dictionary<string, object>();

            // 通知消息
            if (message.MessageType != PushMessageType.Data)
            {
                // This block runs for Notification and Silent types, and for any type other than
                // Data.
                var notification = new Dictionary<string, object>
                {
                    ["title"] = message.Title,
                    ["description"] = message.Body
                };

                // 设置通知配置
                var notifyConfig = new Dictionary<string, object>
                {
                    ["notify_type"] = -1,
                    ["notify_id"] = 0,
                    ["notify_foreground"] = 1,
                    ["notify_effect"] = 1,
                    ["ring"] = 1,
                    ["vibrate"] = 1,
                    ["clearable"] = 1,
                    ["only_once"] = 0
                };

                // 设置声音
                if (!string.IsNullOrWhiteSpace(message.Sound) && message.Sound != "default")
                {
                    // A sound of "default" is left out, the same as an empty one.
                    notifyConfig["sound_uri"] = message.Sound;
                }

                // 设置角标
                if (message.Badge > 0)
                {
                    // A badge of zero or less is omitted entirely.
                    notifyConfig["badge"] = message.Badge;
                }

                // 设置通知渠道
                if (!string.IsNullOrWhiteSpace(message.ChannelId) && message.ChannelId != "default")
                {
                    // A channel of "default" is skipped, so no channel_id is sent for it.
                    notifyConfig["channel_id"] = message.ChannelId;
                }

                // 设置点击动作
                if (!string.IsNullOrWhiteSpace(message.ClickAction))
                {
                    var clickAction = new Dictionary<string, object>
                    {
                        ["type"] = 1, // 打开指定Activity
                        ["intent"] = message.ClickAction
                    };
                    // The click action is written only when ClickAction has visible text;
                    // otherwise notify_config has no click_action key.
                    notifyConfig["click_action"] = clickAction;
                }

                // 扩展数据
                var extra = new Dictionary<string, object>();
                if (message.CustomData != null && message.CustomData.Count > 0)
                {
                    foreach (var kvp in message.CustomData)
                    {
                        // CustomData entries are copied first, so a custom key named message_id,
                        // priority, time_to_live or only_online is overwritten by the assignments
                        // that follow.
                        extra[kvp.Key] = kvp.Value;
                    }
                }

                // 添加消息ID
                if (!string.IsNullOrWhiteSpace(message.MessageId))
                {
                    extra["message_id"] = message.MessageId;
                }

                // 设置优先级
                extra["priority"] = message.Priority;

                // 设置生存时间
                extra["time_to_live"] = message.TimeToLive;

                // 设置是否仅在线
                extra["only_online"] = message.OnlyOnline;

                // 设置定时发送时间
                if (message.ScheduleTime.HasValue && message.ScheduleTime.Value > 0)
                {
                    // A null, zero or negative ScheduleTime means no time_to_send, so the message
                    // is sent right away.
                    extra["time_to_send"] = message.ScheduleTime.Value;
                }

                // 构建最终的notification对象
                notification["extra"] = extra;
                // Priority, time_to_live and only_online end up both in this extra map and at the
                // top level of the message.
                notification["notify_config"] = notifyConfig;
                messageContent["notification"] = notification;
            }

            // 根据消息类型设置
            if (message.MessageType == PushMessageType.Data ||
                message.MessageType == PushMessageType.Silent)
            {
                // 透传消息
                var passThrough = new Dictionary<string, object>
                {
                    ["payload"] = message.CustomData != null ?
                        JsonSerializer.Serialize(message.CustomData) : "",
                    ["is_offline"] = !message.OnlyOnline,
                    ["offline_expire_time"] = message.TimeToLive
                };
                // A Silent message therefore carries both a notification and a pass_through
                // section.
                messageContent["pass_through"] = passThrough;
            }

            // 设置消息类型
            messageContent["message_type"] = message.MessageType switch
            {
                PushMessageType.Notification => 0, // 通知消息
                PushMessageType.Data => 1, // 透传消息
                PushMessageType.Silent => 2, // 静默消息
                _ => 0
            };

            // 设置消息ID
            if (!string.IsNullOrWhiteSpace(message.MessageId))
            {
                // msg_id is sent only for a non-blank MessageId, but stats_tag below is set
                // unconditionally, so a missing id serialises there as null.
                messageContent["msg_id"] = message.MessageId;
            }

            // 设置消息有效期
            messageContent["time_to_live"] = message.TimeToLive;

            // 设置是否仅在线
            messageContent["only_online"] = message.OnlyOnline;

            // 设置定时发送时间
            if (message.ScheduleTime.HasValue && message.ScheduleTime.Value > 0)
            {
                messageContent["time_to_send"] = message.ScheduleTime.Value;
            }

            // 设置消息优先级
            messageContent["priority"] = message.Priority;

            // 设置是否需要回执
            messageContent["need_ack"] = 0;

            // 设置统计标签
            messageContent["stats_tag"] = message.MessageId;

            // 设置APP包名
            if (!string.IsNullOrWhiteSpace(_config.AppPackageName))
            {
                // Without a configured package name, the restricted_package_name key is left out.
                messageContent["restricted_package_name"] = _config.AppPackageName;
            }

            // The whole message section is sent as one JSON string under "message". The dictionary
            // values are serialised by their runtime types, so nested dictionaries become JSON
            // objects.
            payload["message"] = JsonSerializer.Serialize(messageContent);

            // The log shows "设备" whenever registration_id is present; otherwise it shows alias,
            // topic or all-devices.
            _logger.LogDebug("构建小米推送负载完成，消息类型: {MessageType}, 目标类型: {TargetType}",
                message.MessageType,
                payload.ContainsKey("registration_id") ? "设备" : payload.ContainsKey("alias") ? "别名" :
                    payload.ContainsKey("topic") ? "主题" : "全量");

            // The returned dictionary holds exactly one target key plus "message". SendAsync
            // passes it on as the request body.
            return payload;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "构建小米推送负载失败");
            // The exception is rethrown unchanged after logging, so the caller's catch still sees
            // the original exception type and message.
            throw;
        }
    }
}
