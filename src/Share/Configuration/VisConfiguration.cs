/*
 * Holds thumbnail preview settings and two sections of the display configuration, the custom
 * display area and the web plugin options, each with defaults set in code.
 */
namespace Quavezo.Share.Configuration
{
  using System.Drawing;

  using Newtonsoft.Json;

  public class FilePreviewSettings
  {
    public string MimeType { get; set; } = "image/png";

    public int ThumbnailQuality { get; set; } = 80;

    public int ThumbnailOptions { get; set; }

    public Size ThumbnailSize { get; set; } = new Size(96, 96);

    /// <summary>
    /// ThumbnailOptions of -1 turns shell previews off, and any other value, including the default
    /// 0, leaves them on. The flag is not serialized.
    /// </summary>
    [JsonIgnore]
    public bool ShellPreviewEnabled => this.ThumbnailOptions != -1;

    public int OperationTimeout { get; set; } = 3000;
  }
}

namespace Quavezo.Share.Configuration.Model
{
  public class CustomDisplayArea
  {
    /// <summary>
    /// By default the area is disabled, 1920x1080, and placed at the origin.
    /// </summary>
    public CustomDisplayArea()
    {
      this.Width = 1920;
      this.Height = 1080;
      this.X = 0;
      this.Y = 0;
      this.Enabled = false;
    }

    public bool Enabled { get; set; }

    public int X { get; set; }

    public int Y { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }
  }

  public class WebPluginConfiguration
  {
    public bool EnableConsoleLog { get; set; }

    public bool DisablePopupBlocking { get; set; }

    public bool DisableHardwareAcceleration { get; set; }

    public bool ForceDarkMode { get; set; } = true;

    public bool IgnoreCertificateError { get; set; }

    public bool AutoplayNoUserGesture { get; set; } = true;

    public bool EnableTouchEvents { get; set; } = true;

    public bool EnableSmoothScrolling { get; set; } = true;
    
    public bool ForceScrollbar { get; set; } = true;
    
    public string Locale { get; set; } = "en-US";
  }
}
