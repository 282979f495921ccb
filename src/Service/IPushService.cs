using RenneVik.Enums;

namespace RenneVik.PushMessage.Service;

/// <summary>
/// 推送服务接口
/// </summary>
public interface IPushService
{
    /// <summary>
    /// 推送平台类型
    /// </summary>
    PushPlatform Platform { get; }

    /// <summary>
    /// 发送单条推送消息
    /// </summary>
    Task<PushResult> SendAsync(UnifiedPushMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// 按主题发送推送消息
    /// </summary>
    Task<PushResult> SendTopicAsync(UnifiedPushMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送广播推送消息
    /// </summary>
    Task<PushResult> SendBroadcastAsync(UnifiedPushMessage message, CancellationToken cancellationToken = default);
}
