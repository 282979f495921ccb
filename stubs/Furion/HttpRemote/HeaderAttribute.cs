// Furion 的替身：声明式 HTTP 特性。
namespace Furion.HttpRemote;

/// <summary>
/// 请求头名称
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public class HeaderAttribute(string name) : Attribute
{
    /// <summary>
    /// 请求头名称
    /// </summary>
    public string Name { get; } = name;
}
