/*
 * Selects which installed product GetFolder looks up in the registry.
 */
namespace Quavezo.Share.Configuration
{
  public enum AppType
  {
    server,

    visualizer,
        
    worker,
  }
}
