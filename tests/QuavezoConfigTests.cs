/*
 * Tests QuavezoConfig against registry entries and files on this machine. One test loads the full
 * set (repositories, rooms, room list, security, worker and visualizers), changes every part,
 * saves, reloads, and checks that raw user XML survives. Others cover defaults when files are
 * missing, the interface language kept in js\captions.js, the app setting that moves the
 * visualizer config folder, and the logon start option through the Task Scheduler.
 * WithInstallation registers server, worker and visualizer in a temporary folder and saves and
 * restores the visualizers' file, which lies outside that folder, around each test.
 */
using System;
using System.IO;
using System.Linq;
using Quavezo.Share.Config;
using Quavezo.Share.Configuration;
using Quavezo.Share.Configuration.Model;
using Xunit;

namespace Quavezo.Tests
{
    public class QuavezoConfigTests
    {
        /// <summary>
        /// Lies under the machine-wide data folder rather than the temporary installation, so every
        /// test and any real visualizer use this same file.
        /// </summary>
        private static readonly string VisualizerFile = Path.Combine(PathParameters.VisualizerConfigDir, ConfigurationManager.ConfigFile);

        /// <summary>
        /// A user with a permission child and an API user with a key; the round-trip test checks
        /// these later through the raw Attributes and Elements.
        /// </summary>
        private const string Security =
            "<security enabled=\"true\" https=\"false\">" +
            "<user name=\"admin\" role=\"admin\"><permission displayId=\"1\" subregionId=\"a\" /></user>" +
            "<ldap enabled=\"false\"><domain>corp</domain></ldap>" +
            "<apiUsers><apiUser name=\"svc\" key=\"k1\" /></apiUsers></security>";

        /// <summary>
        /// Registers server, worker and visualizer and runs the test; the visualizers' file, which
        /// lives outside the installation, is put back as it was.
        /// </summary>
        private static void WithInstallation(Action<Installation, string> test)
        {
            // The old text is kept before the file is deleted so each test starts with no file.
            // The finally block writes it back, even when the test throws, or leaves the file
            // deleted if none existed.
            var saved = File.Exists(VisualizerFile) ? File.ReadAllText(VisualizerFile) : null;
            File.Delete(VisualizerFile);
            try
            {
                using (var installation = new Installation())
                {
                    var server = installation.Register("Quavezo Quavezo Server 3.8", "server");
                    installation.Register("Quavezo Quavezo Worker 3.8", "worker");
                    installation.Register("Quavezo Quavezo Visualizer 3.8", "visualizer");
                    // The test gets server\config, the folder the XML files are read from.
                    test(installation, Path.Combine(server, "config"));
                }
            }
            finally
            {
                File.Delete(VisualizerFile);
                if (saved != null)
                    File.WriteAllText(VisualizerFile, saved);
            }
        }

        private static QuavezoConfig Loaded()
        {
            var config = new QuavezoConfig();
            config.Init();
            config.Load();
            return config;
        }

        [Fact]
        public void Configuration_set_loads_and_saves()
        {
            WithInstallation((installation, configFolder) =>
            {
                Directory.CreateDirectory(configFolder);
                // The four file names match the relative paths in PathParameters.
                File.WriteAllText(Path.Combine(configFolder, "repositories.xml"), "<repositories><repository name=\"main\" url=\"http://127.0.0.1:8081/C/\" /></repositories>");
                File.WriteAllText(Path.Combine(configFolder, "rooms.xml"), "<rooms><room id=\"Hall\" name=\"Conference Hall\"><display id=\"1\"><parameter name=\"title\">Main</parameter></display></room></rooms>");
                File.WriteAllText(Path.Combine(configFolder, "room-list.xml"), "<room-list workerPort=\"8081\"><room id=\"Hall\" name=\"Conference Hall\" /></room-list>");
                File.WriteAllText(Path.Combine(configFolder, "security.xml"), Security);
                var worker = WorkerConfiguration.GetDefault();
                worker.Urls = "http://+:9001/";
                // WorkerConfigFile resolves against the worker folder registered just above.
                WorkerConfigurationManager.SaveConfiguration(worker, PathParameters.WorkerConfigFile);
                ConfigurationManager.SaveConfiguration(new[] { new VisConfiguration { RoomId = "Lobby" } }.ToList(), VisualizerFile);

                var config = Loaded();
                Assert.True(config.IsServerInstalled && config.IsWorkerInstalled && config.IsVisualizerInstalled);
                Assert.Equal("main", config.Repositories.Repository.Single().Name);
                Assert.Equal("Main", config.Rooms.GetRoomById("Hall").GetDisplayById("1").GetTitle());
                Assert.Equal("Conference Hall", config.RoomList.GetRoomById("Hall").Name);
                Assert.Equal("corp", config.Security.Ldap.Domain);
                Assert.Equal(new[] { "http://+:9001/" }, config.Worker.GetUrls());
                Assert.Equal("Lobby", config.Visualizers.Single().RoomId);

                config.Repositories.Repository[0].Url = "http://127.0.0.1:8082/";
                config.Rooms.Rooms[0].GetDisplayById("1").SetParamValue("title", "Left");
                config.RoomList.LogEvents = true;
                config.Security.Https = true;
                config.Worker.Urls = "http://+:9002/";
                // Id is built from RoomId and DisplayId: "Lobby" and 2 reload as "Lobby_2".
                config.Visualizers[0].DisplayId = 2;
                // A single Save writes every section that was changed above.
                config.Save();

                var reloaded = Loaded();
                Assert.Equal("http://127.0.0.1:8082/", reloaded.Repositories.Repository[0].Url);
                Assert.Equal("Left", reloaded.Rooms.Rooms[0].GetDisplayById("1").GetTitle());
                Assert.True(reloaded.RoomList.LogEvents);
                Assert.True(reloaded.Security.Https);
                Assert.Equal("http://+:9002/", reloaded.Worker.Urls);
                Assert.Equal("Lobby_2", reloaded.Visualizers[0].Id);

                var user = reloaded.Security.Users.Single();
                // Users and API users keep only their raw attributes and child elements: name
                // "admin", a permission with displayId 1 and key "k1" come back unchanged after
                // the save.
                Assert.Equal("admin", user.Attributes.Single(a => a.Name == "name").Value);
                Assert.Equal("1", user.Elements.Single().GetAttribute("displayId"));
                Assert.Equal("k1", reloaded.Security.ApiUsers.ApiUsers.Single().Attributes.Single(a => a.Name == "key").Value);
            });
        }

        [Fact]
        public void Installed_parts_without_files_get_defaults()
        {
            WithInstallation((installation, configFolder) =>
            {
                // No file is written. Rooms stays null, the worker gets defaults (PreviewSize
                // "Medium"), the visualizers get one default entry "Hall_1", and Language is null.
                var config = Loaded();

                Assert.Null(config.Rooms);
                Assert.Equal("Medium", config.Worker.PreviewSize);
                Assert.Equal("Hall_1", config.Visualizers.Single().Id);
                Assert.Null(config.Language);
            });
        }

        [Fact]
        public void Interface_language_is_read_and_changed()
        {
            using (var installation = new Installation())
            {
                // The installation root serves directly as the web root; no registry key is
                // needed.
                var wwwroot = installation.Root;
                var captions = Path.Combine(wwwroot, @"assets\captions");
                Directory.CreateDirectory(captions);
                File.WriteAllText(Path.Combine(captions, "Captions-en.xml"), "<captions name=\"English\" />");
                File.WriteAllText(Path.Combine(captions, "Captions-de.xml"), "<captions name=\"Deutsch\" />");
                // Has no name attribute and is left out of AvaliableLanguages, which holds only
                // the de and en files.
                File.WriteAllText(Path.Combine(captions, "Captions-xx.xml"), "<captions />");
                // captions.js names the chosen caption file; Load takes "English" from that file's
                // name attribute.
                File.WriteAllText(Path.Combine(wwwroot, "js\\captions.js"), "var captions = 'assets/captions/Captions-en.xml';");

                var language = QuavezoConfig.LanguageConfig.Load(wwwroot);
                Assert.True(language.Enabled);
                Assert.Equal("English", language.Caption);
                Assert.Equal(new[] { "Captions-de.xml", "Captions-en.xml" }, language.AvaliableLanguages.Keys.OrderBy(k => k));

                language.LanguageResource = "Captions-de.xml";
                language.Save();

                var reloaded = QuavezoConfig.LanguageConfig.Load(wwwroot);
                Assert.Equal("Captions-de.xml", reloaded.LanguageResource);
                Assert.Equal("Deutsch", reloaded.Caption);
                // Save replaces only the file name inside the path in captions.js; the rest of the
                // line is kept.
                Assert.Equal("var captions = 'assets/captions/Captions-de.xml';", File.ReadAllText(Path.Combine(wwwroot, "js\\captions.js")));

                // A name with no caption file stays as it is when saved without a new choice.
                File.WriteAllText(Path.Combine(wwwroot, "js\\captions.js"), "var captions = 'assets/captions/Captions-fr.xml';");
                // Captions-fr.xml does not exist, so Save leaves the line as it was.
                QuavezoConfig.LanguageConfig.Load(wwwroot).Save();
                Assert.Equal("var captions = 'assets/captions/Captions-fr.xml';", File.ReadAllText(Path.Combine(wwwroot, "js\\captions.js")));
            }
        }

        [Fact]
        public void Language_without_captions_js_is_disabled()
        {
            using (var installation = new Installation())
            {
                var language = QuavezoConfig.LanguageConfig.Load(installation.Root);
                language.Save();

                Assert.False(language.Enabled);
                Assert.Equal("_Not Installed", language.AvaliableLanguages.Single().Value);
                // Without captions.js, Enabled is false, the single entry is "_Not Installed", and
                // Save creates no file or folder.
                Assert.Empty(Directory.GetFileSystemEntries(installation.Root));
            }
        }

        [Fact]
        public void Visualizer_config_folder_is_overridden_by_the_app_setting()
        {
            // With no app setting, the folder is PathParameters.VisualizerConfigPath.
            Assert.Equal(PathParameters.VisualizerConfigPath, QuavezoConfig.GetVisualizerConfigFolder());

            // Mono reads a program's config file once, so the program is a new AppDomain.
            using (var installation = new Installation())
            {
                var configFile = Path.Combine(installation.Root, "program.exe.config");
                File.WriteAllText(configFile, "<configuration><appSettings><add key=\"VisualizerConfigPath\" value=\"/srv/visualizer\" /></appSettings></configuration>");
                // The same ApplicationBase lets the new domain load the test assemblies;
                // ConfigurationFile makes it read the file written above.
                var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile };
                var program = AppDomain.CreateDomain("program", null, setup);
                try
                {
                    // Static state is not shared between domains, so the result comes back through
                    // SetData in that domain and GetData here.
                    program.DoCallBack(ReadVisualizerConfigFolder);
                    Assert.Equal("/srv/visualizer", program.GetData("folder"));
                }
                finally
                {
                    // Unloading in finally keeps the domain from outliving the test even when the
                    // assertion fails.
                    AppDomain.Unload(program);
                }
            }
        }

        private static void ReadVisualizerConfigFolder()
        {
            AppDomain.CurrentDomain.SetData("folder", QuavezoConfig.GetVisualizerConfigFolder());
        }

        [Fact]
        public void Visualizer_starts_at_logon_through_the_task_scheduler()
        {
            using (var installation = new Installation())
            {
                var openRoc = Path.Combine(installation.Register("Quavezo Quavezo Visualizer 3.8", "visualizer"), "openroc");
                Directory.CreateDirectory(openRoc);
                // An empty OpenRoC.exe under visualizer\openroc is enough; Init alone is called,
                // without Load, before the startup option is used.
                File.WriteAllText(Path.Combine(openRoc, "OpenRoC.exe"), "");
                var config = new QuavezoConfig();
                config.Init();

                config.SetVisualizerStartupOption(true);
                // The option reads back as set: true after enabling and false after disabling.
                Assert.True(config.GetVisualizerStartupOption());
                config.SetVisualizerStartupOption(false);
                Assert.False(config.GetVisualizerStartupOption());

                File.Delete(config.OpenRocExe);
                // With OpenRocExe deleted, enabling has no effect and the option still reads
                // false.
                config.SetVisualizerStartupOption(true);
                Assert.False(config.GetVisualizerStartupOption());
            }
        }
    }
}
