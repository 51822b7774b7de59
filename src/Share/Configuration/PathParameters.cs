/*
 * Builds every path the configuration tool reads or writes. The three install folders are looked
 * up again on each read and become "" for a missing part. For example, with no server installed,
 * the server's config path is just "config", relative to the current directory.
 */
namespace Quavezo.Share.Configuration
{
  using System;
  using System.IO;

  /// <summary>
  /// Where the installed parts keep their files. The install folders are read from the registry on
  /// each call, and are "" when a part is not installed.
  /// </summary>
  public static class PathParameters
  {
    public static string ServerInstallPath => ConfigurationManager.GetFolder(AppType.server) ?? "";

    public static string VisualizerInstallPath => ConfigurationManager.GetFolder(AppType.visualizer) ?? "";

    public static string WorkerInstallPath => ConfigurationManager.GetFolder(AppType.worker) ?? "";

    public static string QuavezoServerConfigPath => Path.Combine(ServerInstallPath, "config");

    public static readonly string RepositoriesRelativeFilePath = "repositories.xml";

    public static readonly string RoomsRelativeFilePath = "rooms.xml";

    public static readonly string RoomListRelativeFilePath = "room-list.xml";

    public static readonly string SecurityRelativeFilePath = "security.xml";

    public static string WorkerConfigFile => Path.Combine(WorkerInstallPath, WorkerConfigurationManager.ConfigFileName);

    /// <summary>
    /// Lies under the machine-wide application data folder rather than an install folder, so it is
    /// the same whether or not the visualizer is installed.
    /// </summary>
    public static string VisualizerConfigDir =>
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Quavezo", "Visualizer");

    public static string VisualizerConfigPath => VisualizerConfigDir;

    /// <summary>
    /// Follows ConfigurationManager.ConfigPath, which callers can set (the tests do), so it can
    /// differ from VisualizerConfigDir.
    /// </summary>
    public static string VisualizerConfigFile => Path.Combine(ConfigurationManager.ConfigPath, ConfigurationManager.ConfigFile);

    public static string TempFileFolder => Path.Combine(Path.GetTempPath(), "Quavezo");
  }
}
