// Furion 的替身：声明式 HTTP 特性。
namespace Furion.HttpRemote;

/// <summary>
/// 以 JSON 发送的请求体参数
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public class BodyAttribute : Attribute
{
}
