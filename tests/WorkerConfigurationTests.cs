/*
 * Tests the worker configuration. They save a default configuration to a JSON file and load it
 * back through WorkerConfigurationManager, split list-valued string settings, and build the
 * extension-to-file-type lookup without regard to case. They also check that files which are
 * missing or cannot be parsed load as null. The tests that use files keep them under the Root of a
 * disposable Installation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quavezo.Share.Configuration;
using Xunit;

namespace Quavezo.Tests
{
    public class WorkerConfigurationTests
    {
        [Fact]
        public void Default_configuration_saves_and_loads()
        {
            using (var installation = new Installation())
            {
                var file = Path.Combine(installation.Root, "worker", "Configuration.json");
                var configuration = WorkerConfiguration.GetDefault();
                // ApiKey and Urls are changed before saving so the load shows which edits come
                // back: Urls returns, but the loaded ApiKey is expected to be empty.
                configuration.ApiKey = "secret";
                configuration.Urls = "http://+:8082/";

                WorkerConfigurationManager.SaveConfiguration(configuration, file);
                // LoadConfiguration without an argument reads from ConfigPath, so the path must be
                // set before the call.
                WorkerConfigurationManager.ConfigPath = file;
                var loaded = WorkerConfigurationManager.LoadConfiguration();

                Assert.Equal(new[] { "http://+:8082/" }, loaded.GetUrls());
                Assert.Equal("", loaded.ApiKey);
                // Apart from Urls, the values asserted here are the ones GetDefault put in before
                // saving.
                Assert.Equal(@"C:\quavezo\inputs", loaded.InputsPath);
                // ".PNG" is looked up in upper case and ".zip" in lower case, so the lookup is
                // expected to ignore the extension's case.
                Assert.Equal("image", loaded.SupportedFileTypeByExtensionDict[".PNG"]);
                Assert.Equal("scenario", loaded.SupportedFileTypeByExtensionDict[".zip"]);
                Assert.Equal(8081, loaded.WorkerPort);
                Assert.Equal(32768, loaded.HttpInputBufferSize);

                // A bare file name is saved in the current folder.
                var current = Environment.CurrentDirectory;
                // The current directory is shared by the whole process, so it is restored in the
                // finally block even if saving throws.
                Environment.CurrentDirectory = installation.Root;
                try
                {
                    WorkerConfigurationManager.SaveConfiguration(configuration, "Configuration.json");
                }
                finally
                {
                    Environment.CurrentDirectory = current;
                }
                Assert.True(File.Exists(Path.Combine(installation.Root, "Configuration.json")));
            }
        }

        [Fact]
        public void List_settings_split_on_semicolons_and_commas()
        {
            var configuration = new WorkerConfiguration
            {
                Urls = "http://+:1/;;http://+:2/,",
                AllowedOrigins = "a,b",
                IpAddrWhiteList = "127.0.0.1;127.0.0.2",
                AllowedFolders = ""
            };

            Assert.Equal(new[] { "http://+:1/", "http://+:2/" }, configuration.GetUrls());
            Assert.Equal(new[] { "a", "b" }, configuration.GetAllowedOrigins());
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, configuration.GetIpAddrWhiteList());
            Assert.Empty(configuration.GetAllowedFolders());
            // An AllowedFolders set to "" gives no folders, while a configuration that never sets
            // it yields "*".
            Assert.Equal(new[] { "*" }, new WorkerConfiguration().GetAllowedFolders());
        }

        [Fact]
        public void Duplicate_extension_keeps_its_first_file_type()
        {
            var configuration = new WorkerConfiguration
            {
                SupportedFileTypes = new SupportedFileTypes
                {
                    FileTypes = new List<FileType>
                    {
                        new FileType { name = "image", Extensions = new List<string> { ".PNG" } },
                        new FileType { name = "other", Extensions = new List<string> { ".png", ".x" } }
                    }
                }
            };

            // ".PNG" and ".png" collapse into one key, so only ".PNG" and ".x" remain, and the
            // repeated extension keeps "image" from the earlier file type.
            Assert.Equal(2, configuration.SupportedFileTypeByExtensionDict.Count);
            Assert.Equal("image", configuration.SupportedFileTypeByExtensionDict[".png"]);
            Assert.Equal("other", configuration.SupportedFileTypeByExtensionDict[".X"]);
        }

        [Fact]
        public void Missing_or_broken_file_gives_null()
        {
            using (var installation = new Installation())
            {
                var file = Path.Combine(installation.Root, "Configuration.json");
                // Nothing exists at the path yet, so this covers the missing-file case. The
                // truncated JSON written next covers a parse failure, and both return null rather
                // than throwing.
                Assert.Null(WorkerConfigurationManager.LoadConfiguration(file));
                File.WriteAllText(file, "{ \"Urls\": ");
                Assert.Null(WorkerConfigurationManager.LoadConfiguration(file));
            }
        }
    }
}
