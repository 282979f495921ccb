using RenneVik.Enums;

namespace RenneVik.PushMessage.Service;

/// <summary>
/// 统一推送消息
/// </summary>
public class UnifiedPushMessage
{
    /// <summary>
    /// 消息ID
    /// </summary>
    public string? MessageId { get; set; }

    /// <summary>
    /// 消息类型
    /// </summary>
    public PushMessageType MessageType { get; set; }

    /// <summary>
    /// 标题
    /// </summary>
    public string Title { get; set; } = "";

    /// <summary>
    /// 内容
    /// </summary>
    public string Body { get; set; } = "";

    /// <summary>
    /// 设备令牌
    /// </summary>
    public string? DeviceToken { get; set; }

    /// <summary>
    /// 设备令牌列表
    /// </summary>
    public List<string>? DeviceTokens { get; set; }

    /// <summary>
    /// 主题
    /// </summary>
    public string? Topic { get; set; }

    /// <summary>
    /// 提示音
    /// </summary>
    public string? Sound { get; set; }

    /// <summary>
    /// 角标数
    /// </summary>
    public int Badge { get; set; }

    /// <summary>
    /// 通知渠道ID
    /// </summary>
    public string? ChannelId { get; set; }

    /// <summary>
    /// 点击动作
    /// </summary>
    public string? ClickAction { get; set; }

    /// <summary>
    /// 自定义数据
    /// </summary>
    public Dictionary<string, object>? CustomData { get; set; }

    /// <summary>
    /// 扩展参数（如 alias）
    /// </summary>
    public Dictionary<string, object> Extras { get; set; } = new();

    /// <summary>
    /// 优先级
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// 生存时间
    /// </summary>
    public int TimeToLive { get; set; }

    /// <summary>
    /// 是否仅在线
    /// </summary>
    public bool OnlyOnline { get; set; }

    /// <summary>
    /// 定时发送时间
    /// </summary>
    public long? ScheduleTime { get; set; }
}
