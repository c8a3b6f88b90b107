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

        public static string NewGameFolder() => Directory.CreateTempSubdirectory("lgu-game-").FullName;

        public static string Run(string game, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = game, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(ExampleDir, "Example.dll"));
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
