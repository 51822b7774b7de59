/*
 * Loads the whole configuration set and prints a one-time summary to the console: which parts are
 * installed and where, rooms with their display counts, the room list, worker URLs, visualizers
 * with control ports, whether the visualizer starts at logon, and the interface language. Init
 * runs before Load, the same order the tests use. Any section may come back null, so each one has
 * an empty fallback, and a missing file prints an empty list instead of throwing.
 */
using System;
using System.Linq;
using Quavezo.Core;
using Quavezo.Share.Config;
using Quavezo.Share.Configuration.Model;

namespace Quavezo.Example
{
    /// <summary>
    /// What a configuration tool does when it opens: finds the installation, loads its
    /// configuration set and shows what it found.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var config = new QuavezoConfig();
            config.Init();
            config.Load();

            Console.WriteLine($"Server:     {Installed(config.IsServerInstalled, config.ServerInstallPath)}");
            Console.WriteLine($"Worker:     {Installed(config.IsWorkerInstalled, config.WorkerInstallPath)}");
            Console.WriteLine($"Visualizer: {Installed(config.IsVisualizerInstalled, config.VisualizerInstallPath)}");

            // A room whose Displays list is null counts as 0 displays.
            var rooms = config.Rooms?.Rooms ?? Enumerable.Empty<RoomXml>();
            Console.WriteLine("Rooms: " + string.Join(", ", rooms.Select(r => $"{r.Id} ({r.Displays?.Count ?? 0} displays)")));
            var roomList = config.RoomList?.Rooms ?? Enumerable.Empty<RoomListRoomXml>();
            Console.WriteLine("Room list: " + string.Join(", ", roomList.Select(r => $"{r.Id} {r.Url}")));
            Console.WriteLine("Worker URLs: " + string.Join(", ", config.Worker?.GetUrls() ?? new string[0]));

            var visualizers = config.Visualizers ?? Enumerable.Empty<VisConfiguration>();
            Console.WriteLine("Visualizers: " + string.Join(", ", visualizers.Select(v => $"{v.Id} control port {v.ControlPort}")));
            Console.WriteLine("Visualizer starts at logon: " + (config.GetVisualizerStartupOption() ? "yes" : "no"));

            var language = config.Language;
            // Language is null when nothing about it was found, and then prints as a dash.
            Console.WriteLine(language == null
                ? "Language: -"
                : $"Language: {language.Caption} ({language.LanguageResource}); available: {string.Join(", ", language.AvaliableLanguages.Values)}");
        }

        private static string Installed(bool installed, string path)
        {
            return installed ? "installed in " + path : "not installed";
        }
    }
}
