/*
 * Per-input pixel format held in Input.DatapathPixelFormat, AUTO by default.
 */
namespace Quavezo.Share.Configuration.Model
{
  public enum PIXELFORMAT
  {
      AUTO,

      RGB555,

      RGB565,

      RGB888,

      GREY,

      RGB24,

      YUY2
  }
}
