/*
 * Finds where a server, a worker and a visualizer are installed, loads their configuration files
 * into typed objects, writes them back, and manages a logon scheduled task that starts the
 * visualizer. Init must run first: it fills every path property and sets the ConfigPath used by
 * WorkerConfigurationManager and ConfigurationManager, which Load and Save rely on. Load reads
 * each source on its own and logs any failure, so one bad file does not stop the others, and Save
 * writes back only what is non-null. The nested LanguageConfig finds the caption file named in a
 * script under the server's wwwroot and rewrites that name.
 */
using Microsoft.Win32.TaskScheduler;
using Quavezo.Core;
using Quavezo.Share.Configuration;
using Quavezo.Share.Configuration.Model;
using Quavezo.Share.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Quavezo.Share.Config
{
    public class QuavezoConfig
    {
        /// <summary>
        /// The same name is used to look up, delete and register the task, so
        /// GetVisualizerStartupOption and SetVisualizerStartupOption always act on the same entry
        /// in the scheduler's root folder.
        /// </summary>
        private const string TaskName = "QuavezoVisualizer";
        public RepositoriesXml Repositories { get; private set; }
        public RoomsXml Rooms { get; private set; }
        public  SecurityXml Security { get; private set; }
        public RoomListXml RoomList { get; private set; }
        public LanguageConfig Language { get; private set; }
        public WorkerConfiguration Worker { get; private set; }
        public List<VisConfiguration> Visualizers { get; private set; }
        public string RepositoriesConfigFile { get; private set; } = "";
        public string RoomsConfigFile { get; private set; } = "";
        public string RoomsListConfigFile { get; private set; } = "";
        public string SecurityConfigFile { get; private set; } = "";
        
        public bool IsServerInstalled { get; private set; }
        public string ServerConfigPath { get; private set; } = "";
        public string ServerInstallPath { get; private set; } = "";
        public string ServerWWWRootPath { get; private set; } = "";

        public bool IsWorkerInstalled { get; private set; }
        public string WorkerInstallPath { get; private set; } = "";

        public bool IsVisualizerInstalled { get; private set; }
        public string VisualizerInstallPath { get; private set; } = "";
        public string OpenRocPath { get; private set; } = "";
        public string OpenRocExe { get; private set; } = "";
        /// <summary>
        /// Starts as true, and no code in this class ever changes it.
        /// </summary>
        public bool DebugMode { get; private set; } = true;

        /// <summary>
        /// Only sets paths and flags and reads no files. Each Is*Installed flag is true only when
        /// its path is non-empty and the directory exists. The other paths are combined even when a
        /// flag is false.
        /// </summary>
        public void Init()
        {
            ServerInstallPath = PathParameters.ServerInstallPath;
            IsServerInstalled = !string.IsNullOrEmpty(ServerInstallPath) && Directory.Exists(ServerInstallPath);

            VisualizerInstallPath = PathParameters.VisualizerInstallPath;
            IsVisualizerInstalled = !string.IsNullOrEmpty(VisualizerInstallPath) && Directory.Exists(VisualizerInstallPath);

            WorkerInstallPath = PathParameters.WorkerInstallPath;
            IsWorkerInstalled = !string.IsNullOrEmpty(WorkerInstallPath) && Directory.Exists(WorkerInstallPath);

            ServerConfigPath = PathParameters.QuavezoServerConfigPath; 
            RepositoriesConfigFile = Path.Combine(ServerConfigPath, PathParameters.RepositoriesRelativeFilePath);
            RoomsConfigFile = Path.Combine(ServerConfigPath, PathParameters.RoomsRelativeFilePath);
            RoomsListConfigFile = Path.Combine(ServerConfigPath, PathParameters.RoomListRelativeFilePath);
            SecurityConfigFile = Path.Combine(ServerConfigPath, PathParameters.SecurityRelativeFilePath);
            // If ServerInstallPath is empty, Path.Combine returns the relative "wwwroot". Load's
            // Directory.Exists then resolves it against the current directory.
            ServerWWWRootPath = Path.Combine(ServerInstallPath, @"wwwroot");

            // ConfigPath is set through the type name, so it is shared process-wide. It must be
            // set before Load or Save calls WorkerConfigurationManager.
            WorkerConfigurationManager.ConfigPath = PathParameters.WorkerConfigFile;

            OpenRocPath = Path.Combine(VisualizerInstallPath, "openroc");
            OpenRocExe = Path.Combine(OpenRocPath, "OpenRoC.exe");

            // Does the same for the visualizer configuration manager, whose LoadConfigurations and
            // SaveConfiguration calls follow in Load and Save.
            ConfigurationManager.ConfigPath = PathParameters.VisualizerConfigDir;
        }

        /// <summary>
        /// A missing file is skipped without a message, and a file that fails to parse is logged.
        /// In both cases the property keeps its earlier value, which is null on the first call.
        /// </summary>
        public void Load()
        {

			if (File.Exists(RepositoriesConfigFile))
            {
                try
                {
                    Repositories = Serializator.FromFile<RepositoriesXml>(RepositoriesConfigFile);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
				}
            }
            if (File.Exists(RoomsConfigFile))
            {
                try
                {
                    Rooms = Serializator.FromFile<RoomsXml>(RoomsConfigFile);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            if (File.Exists(RoomsListConfigFile))
            {
                try
                {
                    RoomList = Serializator.FromFile<RoomListXml>(RoomsListConfigFile);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            if (File.Exists(SecurityConfigFile))
            {
                try
                {
                    Security = Serializator.FromFile<SecurityXml>(SecurityConfigFile);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            if (Directory.Exists(ServerWWWRootPath))
            {
                try
                {
                    Language = LanguageConfig.Load(ServerWWWRootPath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            // This call and the one for visualizers sit outside any try, so exceptions they raise
            // leave Load. A default worker configuration is made only when the worker is
            // installed. If making it fails, IsWorkerInstalled is cleared.
            Worker = WorkerConfigurationManager.LoadConfiguration();
            if (Worker == null && IsWorkerInstalled)
            {
                try
                {
                    Trace.WriteLine("Create default worker configuration...");
                    Worker = WorkerConfiguration.GetDefault();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    IsWorkerInstalled = false;
                }
            }
            Visualizers = ConfigurationManager.LoadConfigurations();
            // An empty list is treated like null and replaced by a single default
            // VisConfiguration. When the visualizer is not installed, Visualizers stays null or
            // empty.
            if (Visualizers == null || Visualizers.Count == 0)
            {
                if (IsVisualizerInstalled)
                {
                    try
                    {
                        Trace.WriteLine("Create default visualizer configuration...");
                        Visualizers = new List<VisConfiguration>(new[] { new VisConfiguration() });
                    }
                    catch (Exception ex)
                    {
                        IsVisualizerInstalled = false;
                        Trace.WriteLine(ex.ToString());
                    }
                }
            }

        }

        /// <summary>
        /// Writes to the paths Init computed, with no exception handling. If one writer throws, the
        /// writers after it do not run and the exception reaches the caller.
        /// </summary>
        public void Save()
        {
            if (Repositories != null)
            {
                Serializator.ToXmlFile(RepositoriesConfigFile, Repositories, true);
            }
            if (Rooms != null)
            {
                Serializator.ToXmlFile(RoomsConfigFile, Rooms, true);
            } 
            if (RoomList != null)
            {
                Serializator.ToXmlFile(RoomsListConfigFile, RoomList, true);
            }
            if (Security != null)
            {
                Serializator.ToXmlFile(SecurityConfigFile, Security, true);
            }
            // Language is null when wwwroot was missing or LanguageConfig.Load threw.
            Language?.Save();
            if (Visualizers != null)
            {
                ConfigurationManager.SaveConfiguration(Visualizers);
            }
            if (Worker != null)
            {
                WorkerConfigurationManager.SaveConfiguration(Worker);
            }
        }

        /// <summary>
        /// A static method that does not depend on Init. An app setting named
        /// "VisualizerConfigPath" overrides the default from PathParameters.
        /// </summary>
        public static string GetVisualizerConfigFolder()
        {
            var path = PathParameters.VisualizerConfigPath;
            if (ConfigTools.TryGetAppSettingsValue("VisualizerConfigPath", out string newPath))
            {
                path = newPath;
            }
            return path;
        }

        /// <summary>
        /// Only the scheduler's root folder is searched, and names are compared with case-sensitive
        /// Equals. Any scheduler error is logged and reported as false.
        /// </summary>
        public bool GetVisualizerStartupOption()
        {
            try
            {
                using (var ts = new TaskService())
                {
                    return ts.RootFolder.Tasks.FirstOrDefault(t => t.Name.Equals(TaskName)) != null;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                return false;
            }
        }

        public void SetVisualizerStartupOption(bool startupOption)
        {
            try
            {
                using (var ts = new TaskService())
                {
                    // Passing false means a missing task raises no exception. Deleting first lets
                    // both true and false calls start from a state with no task.
                    ts.RootFolder.DeleteTask(TaskName, false);
                    if (startupOption)
                    {
                        TaskDefinition td = ts.NewTask();
                        td.RegistrationInfo.Description = "Launch Quavezo on user logon";
                        // In the TaskScheduler library, TimeSpan.Zero removes the execution time
                        // limit, so the visualizer is not stopped after a set time.
                        td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                        td.Triggers.Add(new LogonTrigger());
                        td.Principal.RunLevel = TaskRunLevel.Highest;
                        // The old task has already been deleted at this point. So if the
                        // executable is missing, there is no startup task at all, and the
                        // exception is only logged.
                        if (!File.Exists(OpenRocExe))
                        {
                            throw new InvalidOperationException("Invalid visualizer path: " + OpenRocExe);
                        }
                        // The working directory is set to the openroc folder that holds the
                        // executable.
                        td.Actions.Add(new ExecAction(OpenRocExe, null, OpenRocPath));
                        ts.RootFolder.RegisterTaskDefinition(TaskName, td);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Instances are only created through the static Load method. The path given is the
        /// server's wwwroot folder.
        /// </summary>
        public class LanguageConfig
        {
            private Dictionary<string, string> avaliableLanguages;
            private readonly string configPath = "";
            private readonly string configFile = "";
            /// <summary>
            /// Matches names such as "Captions-fr.xml", ignoring case, with 1 to 30 characters
            /// between the dash and ".xml". The same pattern both finds the current name in
            /// captions.js and filters the files in assets\captions.
            /// </summary>
            private static readonly Regex _langFileRegex = new Regex(@"Captions-.{1,30}\.xml" , RegexOptions.IgnoreCase);

            private LanguageConfig(string path)
            {
                configPath = path;
                configFile = Path.Combine(configPath, "js\\captions.js");
                try
                {
                    var configContent = File.ReadAllText(configFile);
                    // Reads the AvaliableLanguages getter, which scans assets\captions on first
                    // use, so configPath must already be set. The match is compared to the
                    // file-name keys with case-sensitive Equals. When nothing matches,
                    // LanguageResource keeps the name captions.js holds, so Save leaves that name
                    // as it is, and Caption stays null while Enabled stays true.
                    var captionsPair = AvaliableLanguages.Where(x => x.Key.Equals(_langFileRegex.Match(configContent).Value)).FirstOrDefault();
                    LanguageResource = captionsPair.Key ?? _langFileRegex.Match(configContent).Value;
                    Caption = captionsPair.Value;
                    Enabled = true;
                }
				catch (Exception ex)
                {
                    // Reached when captions.js cannot be read, among other failures. Enabled is
                    // false, so Save writes nothing. The dictionary is filled here, so
                    // AvaliableLanguages never scans the folder and returns one entry under the
                    // key LanguageResource.
                    Trace.TraceError(ex.Message);
                    Enabled = false;
                    LanguageResource = "";
                    Caption = "_Not Installed";
                    avaliableLanguages = new Dictionary<string, string>() {
                        {LanguageResource, Caption }
                    };
                }

            }

            public bool Enabled { get; private set; }
            public string Caption { get; private set; } = "";
            public string LanguageResource { get; set; } = "";
            /// <summary>
            /// Reads captions.js again and replaces every match of the pattern with
            /// LanguageResource. LanguageResource can be set from outside and is not checked
            /// against AvaliableLanguages before it is written.
            /// </summary>
            public void Save()
            {
                if(Enabled)
                {
                    var configContent = File.ReadAllText(configFile);
                    configContent = _langFileRegex.Replace(configContent, LanguageResource);
                    File.WriteAllText(configFile, configContent);
                }
            }

            /// <summary>
            /// Built on first access and then cached, so caption files added or removed later are
            /// not seen. Each key is a file name and each value is the root element's "name"
            /// attribute.
            /// </summary>
            public Dictionary<string, string> AvaliableLanguages
            {
                get
                {
                    if(avaliableLanguages == null)
                    {
                        // Resolved relative to the wwwroot path passed to Load. If the folder does
                        // not exist, the result is an empty dictionary.
                        DirectoryInfo dir = new DirectoryInfo(Path.Combine(configPath, @"assets\captions"));
                        avaliableLanguages = new Dictionary<string, string>();
                        if (dir.Exists)
                        {
                            var captFiles = dir.GetFiles("*.xml").Where(file => _langFileRegex.IsMatch(file.Name));

                            foreach (FileInfo file in captFiles)
                            {
                                try
                                {
                                    var key = file.Name;
                                    XDocument document;
                                    using (var stream = file.OpenRead())
                                        document = XDocument.Load(stream);
                                    // A file without a root "name" attribute throws here. It is
                                    // logged and left out, and the remaining files are still read.
                                    var caption = document.Root.Attribute("name").Value;
                                    if(!avaliableLanguages.ContainsKey(key))
                                    {
                                        avaliableLanguages.Add(key, caption);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceError(ex.ToString());
                                }
                            }
                        }
                    }
                    return avaliableLanguages;
                }
            }

            /// <summary>
            /// The constructor catches failures to read captions.js, so those do not reach the
            /// caller. QuavezoConfig.Load still wraps this call in its own try.
            /// </summary>
            public static LanguageConfig Load(string path) => new LanguageConfig(path);
        }
    }
}
