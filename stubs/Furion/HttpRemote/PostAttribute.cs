// Furion 的替身：声明式 HTTP 特性。
namespace Furion.HttpRemote;

/// <summary>
/// POST 请求路径
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class PostAttribute(string path) : Attribute
{
    /// <summary>
    /// POST 请求路径
    /// </summary>
    public string Path { get; } = path;
}
