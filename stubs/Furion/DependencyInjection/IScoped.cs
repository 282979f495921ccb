// Furion 的替身：范围生存期标记接口。
namespace Furion.DependencyInjection;

/// <summary>
/// 范围生存期标记
/// </summary>
public interface IScoped : IPrivateDependency
{
}
