// Furion 的替身：声明式 HTTP 接口的注册。
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.HttpRemote;

/// <summary>
/// 声明式 HTTP 接口注册扩展
/// </summary>
public static class HttpDeclarativeServiceCollectionExtensions
{
    /// <summary>
    /// 注册声明式 HTTP 接口，HTTP 客户端取自 IHttpClientFactory 的默认客户端
    /// </summary>
    /// <param name="services">服务集合</param>
    /// <param name="baseAddress">基地址，为空时用接口的 [BaseAddress]</param>
    public static IServiceCollection AddHttpDeclarative<T>(this IServiceCollection services, string? baseAddress = null)
        where T : class, IHttpDeclarative
    {
        var address = baseAddress ?? typeof(T).GetCustomAttribute<BaseAddressAttribute>()!.Address;
        services.AddHttpClient();
        return services.AddTransient(provider =>
        {
            var service = DispatchProxy.Create<T, HttpDeclarativeProxy>();
            var proxy = (HttpDeclarativeProxy)(object)service;
            proxy.Client = provider.GetRequiredService<IHttpClientFactory>().CreateClient();
            proxy.BaseAddress = address;
            return service;
        });
    }
}
