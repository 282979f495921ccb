// Furion 的替身：把声明式接口的调用变成真实的 HTTP 请求。
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Furion.HttpRemote;

/// <summary>
/// 声明式 HTTP 接口代理
/// </summary>
public class HttpDeclarativeProxy : DispatchProxy
{
    /// <summary>
    /// HTTP 客户端
    /// </summary>
    internal HttpClient Client { get; set; } = null!;

    /// <summary>
    /// 请求基地址
    /// </summary>
    internal string BaseAddress { get; set; } = "";

    /// <summary>
    /// 按方法的 [Post] 路径发送 POST 请求，返回原始响应
    /// </summary>
    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        // Only [Post] methods are handled here, and one without it throws. This differs from
        // Furion, which also maps [Get] and other verbs.
        var path = targetMethod!.GetCustomAttribute<PostAttribute>()!.Path;
        var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress.TrimEnd('/') + path);
        var cancellationToken = CancellationToken.None;
        var parameters = targetMethod!.GetParameters();
        for (var i = 0; i < parameters.Length; i++)
        {
            var value = args![i];
            if (parameters[i].GetCustomAttribute<HeaderAttribute>() is { } header)
                request.Headers.TryAddWithoutValidation(header.Name, value?.ToString());
            else if (parameters[i].IsDefined(typeof(BodyAttribute)))
                request.Content = new StringContent(
                    JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object)), Encoding.UTF8, "application/json");
            else if (value is CancellationToken token)
                cancellationToken = token;
        }

        return Client.SendAsync(request, cancellationToken);
    }
}
