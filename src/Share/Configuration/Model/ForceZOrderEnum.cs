/*
 * Two-state switch held in VisConfiguration.ForceZOrder, which defaults to off.
 */
namespace Quavezo.Share.Configuration.Model
{
  public enum ForceZOrderEnum
  {
    on,
    off,
  }
}
