// Furion 的替身：声明式 HTTP 接口标记。
namespace Furion.HttpRemote;

/// <summary>
/// 声明式 HTTP 接口标记
/// </summary>
public interface IHttpDeclarative
{
}
