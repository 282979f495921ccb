using System.Text.Json.Serialization;

namespace RenneVik.PushMessage.Xiaomi.Response;

/// <summary>
/// 小米推送响应
/// </summary>
public class MiPushResponse
{
    /// <summary>
    /// 结果码，0 为成功
    /// </summary>
    [JsonPropertyName("code")]
    public int Code { get; set; }

    /// <summary>
    /// 失败原因
    /// </summary>
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    /// <summary>
    /// 响应数据
    /// </summary>
    [JsonPropertyName("data")]
    public MiPushResponseData? Data { get; set; }
}
