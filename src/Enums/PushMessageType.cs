namespace RenneVik.Enums;

/// <summary>
/// 推送消息类型
/// </summary>
public enum PushMessageType
{
    /// <summary>
    /// 通知消息
    /// </summary>
    Notification,

    /// <summary>
    /// 透传消息
    /// </summary>
    Data,

    /// <summary>
    /// 静默消息
    /// </summary>
    Silent
}
