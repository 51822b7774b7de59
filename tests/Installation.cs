using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavezo.Tests
{
    /// <summary>
    /// A temporary folder, and Uninstall keys in HKLM as the installer writes them; both are
    /// removed on Dispose.
    /// </summary>
    internal sealed class Installation : IDisposable
    {
        private const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string Wow6432Uninstall = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        private readonly List<string> keys = new List<string>();

        public Installation()
        {
            Root = Path.Combine(Path.GetTempPath(), "quavezo-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        /// <summary>
        /// Registers e.g. "Quavezo Quavezo Server 3.8" with a quoted InstallLocation, and returns
        /// the folder.
        /// </summary>
        public string Register(string keyName, string folderName, bool wow6432Node = false)
        {
            var folder = Path.Combine(Root, folderName);
            Directory.CreateDirectory(folder);
            var key = (wow6432Node ? Wow6432Uninstall : Uninstall) + keyName;
            using (var uninstallKey = Registry.LocalMachine.CreateSubKey(key))
                uninstallKey.SetValue("InstallLocation", "\"" + folder + "\"");
            keys.Add(key);
            return folder;
        }

        public void Dispose()
        {
            foreach (var key in keys)
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Directory.Delete(Root, true);
        }
    }
}
