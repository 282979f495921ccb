namespace RenneVik.Enums;

/// <summary>
/// 推送平台
/// </summary>
public enum PushPlatform
{
    /// <summary>
    /// 小米推送
    /// </summary>
    Xiaomi
}
