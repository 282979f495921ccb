using Furion.HttpRemote;
using System.Net.Http;

namespace RenneVik.PushMessage.Xiaomi.Api;

/// <summary>
/// 小米推送服务接口
/// </summary>
[BaseAddress("https://api.xmpush.xiaomi.com")]
public interface IMiPushService : IHttpDeclarative
{
    /// <summary>
    /// 发送推送消息到设备
    /// </summary>
    /// <param name="authorization">授权信息</param>
    /// <param name="payload">消息负载</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [Post("/v3/message/regid")]
    Task<HttpResponseMessage> SendToRegIdAsync(
        [Header("Authorization")] string authorization,
        [Body] object payload,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送推送消息到别名
    /// </summary>
    /// <param name="authorization">授权信息</param>
    /// <param name="payload">消息负载</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [Post("/v3/message/alias")]
    Task<HttpResponseMessage> SendToAliasAsync(
        [Header("Authorization")] string authorization,
        [Body] object payload,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送推送消息到用户账号
    /// </summary>
    /// <param name="authorization">授权信息</param>
    /// <param name="payload">消息负载</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [Post("/v3/message/user_account")]
    Task<HttpResponseMessage> SendToUserAccountAsync(
        [Header("Authorization")] string authorization,
        [Body] object payload,
        CancellationToken cancellationToken = default);
}
