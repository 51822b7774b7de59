/*
 * License tiers numbered from 1, so default 0 names none.
 */
namespace Quavezo.Share
{
  /// <summary>
  /// Тип лицензии
  /// </summary>
  public enum LicenseType
  {
    LITE = 1,
    EDU = 2,
    STANDARD = 3,
    STANDARD_PLUS = 4,
    PRO = 5,
    PRO_PLUS = 6,
    ENTERPRISE = 7
  }
}
