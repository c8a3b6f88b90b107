using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LguRuTranslation.Tests
{
    /// <summary>
    /// Starts the example as a child process in a game folder of its own, since the plugin keeps
    /// its dictionaries and patches for the life of the process.
    /// </summary>
    internal static class ExampleRun
    {
        public static readonly string ExampleDir = typeof(ExampleRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "ExampleDir").Value;

        private static readonly string Root = NewRoot();

        private static string NewRoot()
        {
            string root = Directory.CreateTempSubdirectory("lgu-tests-").FullName;
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(root, true);
            return root;
        }

        /// <summary>A new game folder with these files in BepInEx/config.</summary>
        public static string Game(params (string Name, string Text)[] configFiles)
        {
            string game = Directory.CreateDirectory(Path.Combine(Root, "game-" + Guid.NewGuid())).FullName;
            string config = Directory.CreateDirectory(Path.Combine(game, "BepInEx", "config")).FullName;
            foreach (var (name, text) in configFiles) File.WriteAllText(Path.Combine(config, name), text);
            return game;
        }

        public static (string, string) Settings(string line) => ("ru.lgu.translation.cfg", "[General]\n" + line);

        /// <summary>A dictionary that translates only the add-on's level line.</summary>
        public static string LevelLine(string translation) => $$"""{"LVL {0}: {1}% less bee damage": "{{translation}} {0}"}""";

        /// <summary>A copy of the example's folder, for files put beside LguRuTranslation.dll.</summary>
        public static string CopyOfExample()
        {
            string copy = Directory.CreateDirectory(Path.Combine(Root, "example-" + Guid.NewGuid())).FullName;
            foreach (string file in Directory.GetFiles(ExampleDir)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            return copy;
        }

        public static string Run(string game, params string[] args) => RunFrom(ExampleDir, game, args);

        public static string RunFrom(string exampleDir, string game, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = game, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(exampleDir, "Example.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) throw new Exception($"example exited with {process.ExitCode}: {output}{error.Result}");
            return output;
        }
    }
}
