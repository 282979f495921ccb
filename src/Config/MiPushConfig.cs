namespace RenneVik.PushMessage.Config;

/// <summary>
/// 小米推送配置（配置节 Push:MiPush）
/// </summary>
public class MiPushConfig
{
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// 应用密钥
    /// </summary>
    public string AppSecret { get; set; } = "";

    /// <summary>
    /// 应用包名
    /// </summary>
    public string AppPackageName { get; set; } = "";
}
