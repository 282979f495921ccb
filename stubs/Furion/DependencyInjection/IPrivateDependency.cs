// Furion 的替身：依赖注入标记接口。
namespace Furion.DependencyInjection;

/// <summary>
/// 依赖注入标记
/// </summary>
public interface IPrivateDependency
{
}
