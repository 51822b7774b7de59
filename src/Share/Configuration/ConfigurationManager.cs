/*
 * Loads a JSON list of display configurations, picks one by an index taken from a "-config=N"
 * command-line argument, and exposes it through a lazily created singleton. The static constructor
 * creates the visualizer config folder before anything reads or writes it. Instance builds the
 * manager, whose constructor calls LoadConfigurations and reads ConfigurationIndex, so an index
 * set in code takes effect only if it is set before the first Instance access. Static helpers save
 * the list back, derive a new configuration with unused IDs and ports, clone configurations
 * through a JSON round trip, and find install folders through the Windows uninstall registry keys.
 */
namespace Quavezo.Share.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;

  using Microsoft.Win32;

  using Newtonsoft.Json;

  using Quavezo.Share.Configuration.Model;

  public partial class ConfigurationManager
  {
    /// <summary>
    /// Null until first read or set; the ConfigurationIndex getter fills it from the command line
    /// on demand.
    /// </summary>
    private static int? _configurationIndex;

    /// <summary>
    /// Volatile so a thread that sees a non-null value in the unlocked check of Instance also sees
    /// a fully constructed object.
    /// </summary>
    private static volatile ConfigurationManager _instance;

    private static readonly object SyncRoot;

    /// <summary>
    /// Runs once before the type is first used, so the config folder exists before any load or save
    /// that targets it.
    /// </summary>
    static ConfigurationManager()
    {
      SyncRoot = new object();
      if (!Directory.Exists(PathParameters.VisualizerConfigDir))
      {
        Directory.CreateDirectory(PathParameters.VisualizerConfigDir);
      }
    }

    /// <summary>
    /// If loading failed (null list) or the index is past the end, Configuration falls back to a
    /// default VisConfiguration, and Configurations itself may stay null.
    /// </summary>
    private ConfigurationManager()
    {
      this.Configurations = LoadConfigurations();
      this.Configuration = this.Configurations?.ElementAtOrDefault(ConfigurationIndex) ?? new VisConfiguration();
    }

    public VisConfiguration Configuration { get; }

    public List<VisConfiguration> Configurations { get; }

    public string GetPathToTempFolder()
    {
        return PathParameters.TempFileFolder;
    }

    public void CheckFoldersExists()
    {
      if (!Directory.Exists(PathParameters.TempFileFolder))
      {
        Directory.CreateDirectory(PathParameters.TempFileFolder);
      }
    }

    /// <summary>
    /// Cuts the query string only when "?" comes after a ".", so "clip.mp4?t=5" becomes "clip.mp4"
    /// and yields ".mp4"; the result keeps the leading dot or is empty.
    /// </summary>
    private string GetExtension(string url)
    {
      if (url.IndexOf('?') >= 0 && url.IndexOf('.') >= 0 && url.IndexOf('?') > url.IndexOf('.'))
        url = url.Substring(0, url.IndexOf('?'));
      return Path.GetExtension(url);
    }

    /// <summary>
    /// Creates the temp folder if needed and returns a unique path in it, a new GUID plus the URL's
    /// extension; no file is created.
    /// </summary>
    public string GeneratePathToTempFile(string url)
    {
      this.CheckFoldersExists();
      string fileName = Guid.NewGuid().ToString() + this.GetExtension(url);
      return Path.Combine(PathParameters.TempFileFolder, fileName);
    }

    /// <summary>
    /// Reads configPath or the visualizer config file. Any failure, such as a missing file or
    /// malformed JSON, is traced and yields null instead of throwing. Replace makes nested objects
    /// come from the JSON rather than being merged into the constructor defaults.
    /// </summary>
    public static List<VisConfiguration> LoadConfigurations(string configPath = null)
    {
      List<VisConfiguration> visConfigurations = null;
      try
      {
        string configJson = System.IO.File.ReadAllText(configPath ?? ConfigFileName);
        JsonSerializerSettings settings = new JsonSerializerSettings()
        {
              ObjectCreationHandling = ObjectCreationHandling.Replace
        };
        visConfigurations = JsonConvert.DeserializeObject<List<VisConfiguration>>(configJson, settings);
      }
      catch (Exception e)
      {
        Trace.TraceError(e.Message);
      }

      return visConfigurations;
    }

    /// <summary>
    /// Double-checked locking: the lock is taken only while no instance exists, and the inner check
    /// stops two racing threads from each building a manager.
    /// </summary>
    public static ConfigurationManager Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (SyncRoot)
          {
            if (_instance == null)
              _instance = new ConfigurationManager();
          }
        }

        return _instance;
      }
    }

    /// <summary>
    /// Order matters, because GetFolder returns the path from the first company whose key gives
    /// one.
    /// </summary>
    public static string[] CompnyNames = { "Quavezo", "Selnonix" };
    public const string VisualizerAppName = "Quavezo Visualizer 3.8";
    public const string WorkerAppName = "Quavezo Worker 3.8";
    public const string ServerAppName = "Quavezo Server 3.8";
    public const string ServerNewAppName = "Quavezo New Server 3.8";

    public static string ConfigFileName => PathParameters.VisualizerConfigFile;

    public static readonly string ConfigFile = "Configuration.json";

    /// <summary>
    /// The first read runs InitConfigurationIndexFromArgs; a value set explicitly beforehand is
    /// kept and never replaced from the command line.
    /// </summary>
    public static int ConfigurationIndex
    {
      get

      {
        if (!_configurationIndex.HasValue)
          InitConfigurationIndexFromArgs();

        return _configurationIndex.GetValueOrDefault();
      }
      set => _configurationIndex = value;
    }

    public static string ConfigPath { get; set; } = PathParameters.VisualizerConfigDir;

    /// <summary>
    /// Writes the Configurations property as indented JSON and overwrites the file at configPath or
    /// the default config file.
    /// </summary>
    public void Save(string configPath = null, List<VisConfiguration> configurations = null)
    {
      System.IO.File.WriteAllText(configPath ?? ConfigFileName, JsonConvert.SerializeObject(Configurations, Formatting.Indented));
    }

    public static void SaveConfiguration(List<VisConfiguration> configurations, string configPath = null)
    {
      System.IO.File.WriteAllText(configPath ?? ConfigFileName, JsonConvert.SerializeObject(configurations, Formatting.Indented));
    }

    /// <summary>
    /// A parsable argument wins outright. Otherwise the index resets to 0 and the process arguments
    /// are scanned, and the first one starting with "-config=" ends the scan: "-config=2" gives 2,
    /// while "-config=x" leaves 0.
    /// </summary>
    public static void InitConfigurationIndexFromArgs(string configurationIndex = null)
    {
      if (int.TryParse(configurationIndex ?? string.Empty, out int index))
      {
        ConfigurationIndex = index;
      }
      else
      {
        _configurationIndex = 0;
        foreach (string arg in Environment.GetCommandLineArgs())
        {
          var par = "-config=";
          if (arg != null && arg.StartsWith(par))
          {
            if (int.TryParse(arg.Replace(par, ""), out int intPar))
            {
              _configurationIndex = intPar;
              break;
            }

            break;
          }
        }
      }
    }

    /// <summary>
    /// Builds the argument that InitConfigurationIndexFromArgs recognises, e.g. index 3 gives
    /// "-config=3", so a process started with it picks the same configuration.
    /// </summary>
    public static string GetProcessArgument(int? index = null)
    {
      return string.Format("-config={0}", index ?? ConfigurationIndex);
    }

    /// <summary>
    /// For servers both product names are tried for each company, the plain server name first.
    /// Returns null when no company has an install, because GetAppPath returns an empty string for
    /// that case and the filter skips it. Undefined enum values throw.
    /// </summary>
    public static string GetFolder(AppType appType)
    {
      string[] appNames;
      switch (appType)
      {
        case AppType.server:
          {
            appNames = new[] { ServerAppName, ServerNewAppName };
            break;
          }

        case AppType.visualizer:
          {
            appNames = new[] { VisualizerAppName };
            break;
          }

        case AppType.worker:
          {
            appNames = new[] { WorkerAppName };
            break;
          }

        default: throw new ArgumentOutOfRangeException(nameof(appType), appType, null);
      }

      return CompnyNames.Select(company => GetAppPath(company, appNames)).FirstOrDefault(path => !string.IsNullOrEmpty(path));
    }

    public static bool IsNewServer()
    {
      return CompnyNames.Select(company => GetAppPath(company, ServerNewAppName)).Any(path => !string.IsNullOrEmpty(path));
    }

    /// <summary>
    /// Tries each app name in order, first under the native uninstall key and then under the 32-bit
    /// view. Returns the first non-empty InstallLocation with surrounding quotes removed, or an
    /// empty string.
    /// </summary>
    private static string GetAppPath(string companyName, params string[] appNames)
    {
      foreach (var appName in appNames)
      {
        var keyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + companyName + " " + appName;
        var key = Registry.LocalMachine.OpenSubKey(keyName);
                
        if (key == null) // Любое 64-битное приложение в 32-битном контексте видит ветвь HKLM\Software\WOW6432Node. Также 32-битное приложение видит ветвь HKLM\Software (но не HKLM\SoftwareWOW6432Node), которая содержит только 32-битные данные. Вот так:
        {
          keyName = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + companyName + " " + appName;
          key = Registry.LocalMachine.OpenSubKey(keyName);
        }

        if (key != null)
        {
          var path = key.GetValue("InstallLocation") as string;
          key.Dispose();
          if (!string.IsNullOrEmpty(path))
          {
            return path.Trim('"');
          }
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Starts from a clone of the first configuration, so an empty list makes First throw. Ports
    /// come from one shared pool of control and capture ports: with one entry on 8087 and 8086, the
    /// capture port becomes 8088 and the control port 8089.
    /// </summary>
    public VisConfiguration GetNextConfiguration()
    {
      var clone = CloneConfiguration(Configurations.First());
      clone.DisplayId = GetNextValue(Configurations, new Func<VisConfiguration, int>[] { configuration => configuration.DisplayId });
      clone.ScreenCapture.Port = GetNextValue(Configurations, new Func<VisConfiguration, int>[] { configuration => configuration.ControlPort, configuration => configuration.ScreenCapture.Port });
      // The clone joins the pool here, so the new control port cannot equal the capture port just
      // assigned.
      clone.ControlPort = GetNextValue(Configurations.Concat(new[] { clone }), new Func<VisConfiguration, int>[] { configuration => configuration.ControlPort, configuration => configuration.ScreenCapture.Port });

      return clone;
    }

    /// <summary>
    /// One more than the highest value that any selector gives over the configurations.
    /// </summary>
    private static int GetNextValue(IEnumerable<VisConfiguration> configurations, Func<VisConfiguration, int>[] selectors)
    {
      return configurations.SelectMany(configuration => selectors.Select(selector => selector(configuration))).Max() + 1;
    }

    public static VisConfiguration CloneConfiguration(VisConfiguration config)
    {
      return CloneJson(config);
    }

    /// <summary>
    /// Deep copy through serialization, so only JSON-visible members travel and JsonIgnore members
    /// are recomputed. Replace keeps lists created by constructors from getting the copied items
    /// added on top of their own.
    /// </summary>
    public static T CloneJson<T>(T source)
    {
      if (source is null)
      {
        return default(T);
      }

      JsonSerializerSettings settings = new JsonSerializerSettings()
      {
              ObjectCreationHandling = ObjectCreationHandling.Replace
      };

      return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source), settings);
    }
  }
}
