/*
 * Defines the settings tree for one display, stored as one element of the JSON list that
 * ConfigurationManager loads. Each class sets its defaults in a constructor or in property
 * initializers, and values present in the JSON override them, so a file with missing keys still
 * produces complete settings. Nested sections are created up front, so callers can reach, for
 * example, ScreenCapture.Port on a freshly built object without null checks.
 */
namespace Quavezo.Share.Configuration.Model
{
  using System.Linq;

  using Newtonsoft.Json;

  public class VisConfiguration
  {
    public VisConfiguration()
    {
      this.RoomId = "Hall";
      this.DisplayId = 1;
      this.CloneId = 1;
      this.CloneMode = false;
      this.ShowMouse = true;
      this.HideTaskbar = false;
      this.ShowBackgroundForm = false;
      this.Server = "http://127.0.0.1:8080/quavezo/";
      this.DrawingEnable = false;
      this.SmartSourceSync = true;
      this.ControlPort = 8087;
      this.ForceZOrder = ForceZOrderEnum.off;
    }

    /// <summary>
    /// Built from room and display, e.g. "Hall_1" for the defaults. JSON ignores it, so it is never
    /// stored and always matches the current values.
    /// </summary>
    [JsonIgnore]
    public string Id => $"{this.RoomId}_{this.DisplayId}";

    public string RoomId { get; set; }

    public int DisplayId { get; set; }

    public int CloneId { get; set; }

    public bool CloneMode { get; set; }

    public bool ShowMouse { get; set; }

    public bool HideTaskbar { get; set; }

    public bool ShowBackgroundForm { get; set; }

    public int HeaderFontSize { get; set; } = -1;

    public int HeaderHeight { get; set; } = -1;

    public string Server { get; set; }

    public bool DrawingEnable { get; set; }

    public ForceZOrderEnum ForceZOrder { get; set; }

    public bool SmartSourceSync { get; set; }

    public int ControlPort { get; set; }

    public CustomDisplayArea CustomDisplayArea { get; set; } = new CustomDisplayArea();

    public VideoPlugin VideoPlugin { get; set; } = new VideoPlugin();

    public WebPluginConfiguration WebPlugin { get; set; } = new WebPluginConfiguration();

    public Videowall Videowall { get; set; } = new Videowall();

    public ScreenCapture ScreenCapture { get; set; } = new ScreenCapture();

    public OnvifConfig OnvifConfig { get; set; } = new OnvifConfig();

    public NdiConfig NdiConfig { get; set; } = new NdiConfig();

    public VideoPresenterConfig VideoPresenter { get; set; } = new VideoPresenterConfig();
  }

  public class VideoPlugin
  {
    public VideoPlugin()
    {
      this.FeedbackTimeout = 20000;
    }

    public bool DatapathNative { get; set; }

    public int FeedbackTimeout { get; set; }

    public bool DisableVlcHwDecoder { get; set; }
  }

  /// <summary>
  /// The default port 8086 sits just below the default ControlPort 8087; GetNextConfiguration
  /// allocates both from one pool.
  /// </summary>
  public class ScreenCapture
  {
    public ScreenCapture()
    {
      this.Port = 8086;
      this.Width = 960;
      this.Height = 540;
      this.Aspect = true;
      this.Quality = 80;
      this.FrameRate = 2;
      this.Https = false;
      this.AllowedIps = string.Empty;
      this.Password = string.Empty;
    }

    public int Port { get; set; }

    public bool Https { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    public bool Aspect { get; set; }

    public int Quality { get; set; }

    public int FrameRate { get; set; }

    /// <summary>
    /// Has no initializer, so it starts at Auto, the first CaptureType member, while VncCaptureType
    /// starts at GDI.
    /// </summary>
    public CaptureType CaptureType { get; set; }
    public CaptureType VncCaptureType { get; set; } = CaptureType.GDI;

    public bool Vnc { get; set; }

    /// <summary>
    /// Null means the value is absent from the configuration; MaxFps and DisconnectTimeout work the
    /// same way.
    /// </summary>
    public int? VncPort { get; set; }

    public string AllowedIps { get; set; }

    public string SslCertHash { get; set; }

    public string Password { get; set; }

    public int? MaxFps { get; set; }

    public int? DisconnectTimeout { get; set; }

  }
  public enum CaptureType
  {
    Auto,

    GDI,

    DXGIDeskDupl,

    WGC,

    DCapt,
  }


  /// <summary>
  /// One capture input of a Videowall; AddInput assigns Id and Name.
  /// </summary>
  public class Input
  {
    public int Id { get; set; }
    public string Guid { get; set; }

    public string Name { get; set; }

    public string QuavezoAgentUrl { get; set; }

    public PIXELFORMAT DatapathPixelFormat { get; set; }
  }
  public class Videowall
  {
    public Videowall()
    {
      this.Enabled = true;
      this.PreviewEnabled = true;
      this.PreviewWidth = 500;
      this.PreviewHeight = 500;
      this.PreviewTimeOut = 500;
      this.DatapathDmaDirectPreview = true;
      InputsPath = "C:/quavezo/inputs";
    }

    public bool Enabled { get; set; }

    public bool PreviewEnabled { get; set; }

    public int PreviewWidth { get; set; }

    public int PreviewHeight { get; set; }

    public int PreviewTimeOut { get; set; }

    public string InputsPath { get; set; }

    public bool MatroxForceIpxVideoStream { get; set; }

    public bool DisableIPX { get; set; }

    public bool DatapathDmaDirect { get; set; }

    public bool DatapathDmaDirectPreview { get; set; }

    public bool DatapathForceSqxVideoStream { get; set; }

    public bool DatapathCustomPreview { get; set; }

    public string YuanModel { get; set; }

    public int YuanNumberOfInputs { get; set; }

    /// <summary>
    /// Created empty so AddInput works on a new object; loaded JSON replaces it under
    /// ObjectCreationHandling.Replace.
    /// </summary>
    public System.Collections.Generic.List<Input> Inputs { get; set; } = new System.Collections.Generic.List<Input>();

    /// <summary>
    /// Numbers the new input one past the highest existing Id rather than by count, so gaps are not
    /// reused: Ids 1 and 3 give 4 and the name "Input4", and an empty list starts at 1. Returns the
    /// entry just appended.
    /// </summary>
    public Input AddInput()
    {
      int nextId = Inputs.Any() ? Inputs.Max(input => input.Id) + 1 : 1;

      Inputs.Add(new Input()
      {
        Id = nextId,
        Name = $"Input{nextId}"
      });

      return Inputs.Last();
    }
  }

  public class NdiConfig
  {
    public string StorageFolder { get; set; } = @"C:\QuavezoContent\NDI\";

    public string Login { get; set; } = "User";

    public string Password { get; set; }

    public string ExternalSources { get; set; }

    public string Groups { get; set; }
  }

  public class OnvifConfig
  {
    public string StorageFolder { get; set; } = @"C:\QuavezoContent\Onvif\";

    public string Login { get; set; } = "User";

    public string Password { get; set; }
  }

  public class VideoPresenterConfig
  {
    public int AdapterIndex { get; set; }

    public int PresenterType { get; set; }

    public int DecoderType { get; set; } = 2;

    public bool LowLatency { get; set; } = true;

    public bool AspectRatio { get; set; } = true;
  }
}
