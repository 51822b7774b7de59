/*
 * Reads and writes a WorkerConfiguration as JSON, by default at the static ConfigPath, which
 * callers must set first. Loading catches every error, traces it and returns null, while saving
 * creates the target folder and lets write errors propagate to the caller.
 */
namespace Quavezo.Share.Configuration
{
  using System;
  using System.Diagnostics;
  using System.IO;

  using Newtonsoft.Json;

  using Quavezo.Share.Configuration.Model;

  public class WorkerConfigurationManager
  {
    public static readonly string ConfigFileName = "Configuration.json";

    public static string ConfigPath
    {
      get;
      set;
    }

    public WorkerConfiguration Configuration
    {
      get;
    }

    /// <summary>
    /// Uses ConfigPath; if it is null the reader throws, the error is caught, and the result is
    /// null.
    /// </summary>
    public static WorkerConfiguration LoadConfiguration()
    {
      return LoadConfiguration(ConfigPath);
    }

    public static WorkerConfiguration LoadConfiguration(string fileName)
    {
      WorkerConfiguration configuration = null;

      try
      {
        // Replace lets values in the file replace the objects the class creates itself instead of
        // being merged into them.
        var serializer = new JsonSerializer()
        {
          ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        using (StreamReader sr = new StreamReader(fileName))
        using (JsonReader reader = new JsonTextReader(sr))
        {
          configuration = serializer.Deserialize<WorkerConfiguration>(reader);
        }
      }
      catch (Exception e)
      {
        Trace.TraceError(e.Message);
      }

      return configuration;
    }

    public static void SaveConfiguration(WorkerConfiguration configuration, string configPath = null)
    {
      string configFilePath = configPath ?? ConfigPath;
      string directory = Path.GetDirectoryName(configFilePath);

      // A bare file name has no directory part, so no folder is created and the file is written
      // relative to the current directory.
      if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }

      using (StreamWriter sw = new StreamWriter(configFilePath))
      using (JsonWriter writer = new JsonTextWriter(sw))
      {
        var serializer = new JsonSerializer
        {
          Formatting = Formatting.Indented
        };

        serializer.Serialize(writer, configuration);
      }
    }
  }
}
