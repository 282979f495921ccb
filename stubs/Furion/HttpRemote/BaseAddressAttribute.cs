// Furion 的替身：声明式 HTTP 特性。
namespace Furion.HttpRemote;

/// <summary>
/// 请求基地址
/// </summary>
[AttributeUsage(AttributeTargets.Interface)]
public class BaseAddressAttribute(string address) : Attribute
{
    /// <summary>
    /// 请求基地址
    /// </summary>
    public string Address { get; } = address;
}
