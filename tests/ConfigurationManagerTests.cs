/*
 * Tests the visualizer ConfigurationManager: loading the list chosen by a -config= index and
 * saving it back, the forms of the config argument, building the next configuration, missing or
 * broken files, temp file paths, install folders from Uninstall registry keys, and Videowall input
 * numbering. The manager is a process-wide singleton with a static folder and index. Manager
 * therefore writes one shared file with two configurations and picks index 1 before Instance is
 * first read. Tests that change the index or the list put them back in finally; tests run one at a
 * time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavezo.Share.Configuration;
using Quavezo.Share.Configuration.Model;
using Xunit;

namespace Quavezo.Tests
{
    public class ConfigurationManagerTests
    {
        private static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "quavezo-test-visualizer");
        /// <summary>
        /// Never reset, so the folder is wiped and the file written only once per process.
        /// </summary>
        private static bool written;

        /// <summary>
        /// The singleton loads once per process: every test that uses it starts from the same
        /// file, written before the first read, with "-config=1" chosen.
        /// </summary>
        private static ConfigurationManager Manager()
        {
            // Set on every call, before Instance is read, so the first load reads the test folder.
            ConfigurationManager.ConfigPath = ConfigFolder;
            if (!written)
            {
                written = true;
                if (Directory.Exists(ConfigFolder))
                    Directory.Delete(ConfigFolder, true);
                Directory.CreateDirectory(ConfigFolder);
                // The first entry is all defaults. The second is Lobby display 3 with ports 8999
                // and 9000, which the expectations for the next configuration build on.
                var second = new VisConfiguration { RoomId = "Lobby", DisplayId = 3, ControlPort = 9000 };
                second.ScreenCapture.Port = 8999;
                ConfigurationManager.SaveConfiguration(new List<VisConfiguration> { new VisConfiguration(), second }, Path.Combine(ConfigFolder, ConfigurationManager.ConfigFile));
                // The index is zero-based, so "1" picks the Lobby entry, giving the Id "Lobby_3".
                ConfigurationManager.InitConfigurationIndexFromArgs("1");
            }
            return ConfigurationManager.Instance;
        }

        [Fact]
        public void Loads_the_configuration_chosen_by_the_index_and_saves_it_back()
        {
            var manager = Manager();

            Assert.Equal(1, ConfigurationManager.ConfigurationIndex);
            Assert.Equal(2, manager.Configurations.Count);
            Assert.Equal("Lobby_3", manager.Configuration.Id);
            // Width is never set above, so 960 comes from the defaults and survives the save and
            // load.
            Assert.Equal(960, manager.Configuration.ScreenCapture.Width);
            Assert.Equal("-config=1", ConfigurationManager.GetProcessArgument());

            manager.Configuration.ShowMouse = false;
            // Save writes the whole list back: only entry 1 turns ShowMouse off, and entry 0 keeps
            // true.
            manager.Save();

            var reloaded = ConfigurationManager.LoadConfigurations(Path.Combine(ConfigFolder, ConfigurationManager.ConfigFile));
            Assert.False(reloaded[1].ShowMouse);
            Assert.True(reloaded[0].ShowMouse);
            Assert.False(reloaded[0].WebPlugin.IgnoreCertificateError);
        }

        [Fact]
        public void Config_argument_forms()
        {
            Manager();
            try
            {
                // A numeric argument sets the index directly; GetProcessArgument echoes the index,
                // or formats the number it is given.
                ConfigurationManager.InitConfigurationIndexFromArgs("4");
                Assert.Equal(4, ConfigurationManager.ConfigurationIndex);
                Assert.Equal("-config=4", ConfigurationManager.GetProcessArgument());
                Assert.Equal("-config=7", ConfigurationManager.GetProcessArgument(7));

                // Not a number: the command line is read, and it has no -config= here.
                ConfigurationManager.InitConfigurationIndexFromArgs("x");
                Assert.Equal(0, ConfigurationManager.ConfigurationIndex);
            }
            finally
            {
                // Index 1 is restored so the other tests still get Lobby_3 as the chosen
                // configuration.
                ConfigurationManager.ConfigurationIndex = 1;
            }
        }

        [Fact]
        public void Next_configuration_takes_free_display_id_and_ports()
        {
            var manager = Manager();

            var next = manager.GetNextConfiguration();

            Assert.Equal("Hall", next.RoomId);
            // 4 is one past Lobby's display 3, and ports 9001 and 9002 come right after Lobby's
            // 8999 and 9000.
            Assert.Equal(4, next.DisplayId);
            Assert.Equal(9001, next.ScreenCapture.Port);
            Assert.Equal(9002, next.ControlPort);
            // The new configuration gets its own ScreenCapture object, so changing it leaves entry
            // 0 alone.
            Assert.NotSame(manager.Configurations[0].ScreenCapture, next.ScreenCapture);
        }

        [Fact]
        public void Next_configuration_of_one_default()
        {
            var manager = Manager();
            // Configurations is the live list, so clearing and refilling it changes what
            // GetNextConfiguration sees; the copy in saved restores it.
            var configurations = manager.Configurations;
            var saved = configurations.ToList();
            configurations.Clear();
            configurations.Add(new VisConfiguration());
            try
            {
                var next = manager.GetNextConfiguration();
                Assert.Equal(new[] { 2, 8088, 8089 }, new[] { next.DisplayId, next.ScreenCapture.Port, next.ControlPort });
            }
            finally
            {
                configurations.Clear();
                configurations.AddRange(saved);
            }
        }

        [Fact]
        public void Missing_or_broken_file_gives_null()
        {
            var broken = Path.Combine(Path.GetTempPath(), "quavezo-test-broken.json");
            // "[{" is cut-off content; both a broken file and a missing one give null instead of
            // throwing.
            File.WriteAllText(broken, "[{");
            try
            {
                Assert.Null(ConfigurationManager.LoadConfigurations(broken));
                Assert.Null(ConfigurationManager.LoadConfigurations(broken + ".missing"));
            }
            finally
            {
                File.Delete(broken);
            }
        }

        [Fact]
        public void Temp_file_path_keeps_the_url_extension()
        {
            var manager = Manager();

            // The extension comes from the URL path, so the ".txt" inside the query string is
            // ignored and ".png" is kept.
            var path = manager.GeneratePathToTempFile("http://127.0.0.1/files/a.png?size=1.txt");

            Assert.Equal(manager.GetPathToTempFolder(), Path.GetDirectoryName(path));
            Assert.True(Directory.Exists(manager.GetPathToTempFolder()));
            Assert.Equal(".png", Path.GetExtension(path));
            // Only a path is made: the folder exists afterwards, but the file does not.
            Assert.False(File.Exists(path));
            Assert.NotEqual(path, manager.GeneratePathToTempFile("http://127.0.0.1/files/a.png"));
            Assert.Equal(".mp4", Path.GetExtension(manager.GeneratePathToTempFile("clip.mp4")));
        }

        [Fact]
        public void Install_folders_come_from_the_uninstall_keys()
        {
            // Installation writes keys under HKLM, so this test needs rights to write there.
            using (var installation = new Installation())
            {
                Assert.False(ConfigurationManager.IsNewServer());
                var server = installation.Register("Quavezo Quavezo Server 3.8", "server");
                var visualizer = installation.Register("Selnonix Quavezo Visualizer 3.8", "visualizer", wow6432Node: true);

                // Found even though the visualizer key sits under Wow6432Node with another vendor
                // prefix; GetFolder returns the folder without the quotes that Register adds.
                Assert.Equal(server, ConfigurationManager.GetFolder(AppType.server));
                Assert.Equal(visualizer, ConfigurationManager.GetFolder(AppType.visualizer));
                Assert.Null(ConfigurationManager.GetFolder(AppType.worker));
                Assert.False(ConfigurationManager.IsNewServer());

                // A "New Server" key turns IsNewServer on, yet GetFolder for the server still
                // returns the first server's folder.
                installation.Register("Selnonix Quavezo New Server 3.8", "new-server");
                Assert.True(ConfigurationManager.IsNewServer());
                Assert.Equal(server, ConfigurationManager.GetFolder(AppType.server));
            }
            // Dispose deleted the keys, so the lookup finds nothing again.
            Assert.Null(ConfigurationManager.GetFolder(AppType.server));
        }

        [Fact]
        public void Videowall_input_ids_follow_the_highest()
        {
            var videowall = new Videowall();

            Assert.Equal("Input1", videowall.AddInput().Name);
            videowall.AddInput();
            videowall.AddInput();
            // Removes Input2 and leaves ids 1 and 3. The next id is 4, one past the highest,
            // rather than the free 2.
            videowall.Inputs.RemoveAt(1);

            var input = videowall.AddInput();
            Assert.Equal(4, input.Id);
            Assert.Equal("Input4", input.Name);
        }
    }
}
