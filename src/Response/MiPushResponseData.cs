using System.Text.Json.Serialization;

namespace RenneVik.PushMessage.Xiaomi.Response;

/// <summary>
/// 小米推送响应数据
/// </summary>
public class MiPushResponseData
{
    /// <summary>
    /// 消息ID
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }
}
