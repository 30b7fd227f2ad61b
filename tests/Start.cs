using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs the start (example/) on a scenario in a fresh process and returns what it printed.</summary>
    public static class Start
    {
        static readonly string Built = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
            "example", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0"));

        public static string Run(string scenario, Action<string> prepare = null)
        {
            string root = Path.Combine(Path.GetTempPath(), "acs-" + Guid.NewGuid().ToString("N"));
            string program = Built;
            if (prepare != null)
            {
                program = Path.Combine(root, "program");
                Copy(Built, program);
                prepare(program);
            }
            Directory.CreateDirectory(root);
            string file = Path.Combine(root, "scenario.txt");
            File.WriteAllText(file, scenario);
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(program, "Example.dll"), file, "--work", Path.Combine(root, "work") })
                info.ArgumentList.Add(arg);
            using Process process = Process.Start(info);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            try { Directory.Delete(root, true); } catch (IOException) { }
            return output + error.Result;
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
