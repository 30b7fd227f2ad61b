/*
 * Runs the built example program, Example.dll, through the dotnet command on a scenario text and
 * returns everything it wrote to standard output, followed by standard error. Run makes one
 * temporary folder per call and writes scenario.txt there. It passes that file with a --work
 * folder inside the same folder and deletes the folder afterwards. With a prepare callback it
 * first copies the whole build into that folder, so the callback can change files without touching
 * the shared build. RunTwo starts two such processes at once on one free loopback port and waits
 * for both.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs the start (example/) on a scenario in a fresh process and returns what it printed.</summary>
    public static class Start
    {
        /// <summary>
        /// Goes four folders up from the test output folder, then into
        /// example/bin/&lt;configuration&gt;/net10.0, taking the configuration from the folder
        /// above the base directory. For example, a base of R/tests/bin/Debug/net10.0/ gives
        /// R/example/bin/Debug/net10.0.
        /// </summary>
        static readonly string Built = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
            "example", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0"));

        public static string Run(string scenario, Action<string> prepare = null)
        {
            // The GUID in "N" form, 32 hex digits, gives each call its own folder, so runs in
            // parallel never share scenario or work files.
            string root = Path.Combine(Path.GetTempPath(), "acs-" + Guid.NewGuid().ToString("N"));
            string program = Built;
            // With a callback the program runs from root/program instead of Built; Copy creates
            // root as a side effect.
            if (prepare != null)
            {
                program = Path.Combine(root, "program");
                Copy(Built, program);
                prepare(program);
            }
            // Needed when there is no callback. When Copy has already made root, the call does
            // nothing.
            Directory.CreateDirectory(root);
            string file = Path.Combine(root, "scenario.txt");
            File.WriteAllText(file, scenario);
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(program, "Example.dll"), file, "--work", Path.Combine(root, "work") })
                info.ArgumentList.Add(arg);
            using Process process = Process.Start(info);
            // Standard error drains in the background while standard output is read here. Reading
            // the two one after the other could hang once the child fills the unread pipe.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // An IOException while deleting, for example from a file still in use, is swallowed so
            // the output is still returned. The temporary folder then stays behind.
            try { Directory.Delete(root, true); } catch (IOException) { }
            // Error text is appended after all of the output, so the lines of the two streams are
            // not in time order.
            return output + error.Result;
        }

        /// <summary>
        /// Runs two starts at once on a free port of 127.0.0.1 ("{port}" in the scenarios): one hosts a
        /// two-player run, the other joins it. Returns what each printed; a start still running after
        /// two minutes is stopped.
        /// </summary>
        public static (string host, string client) RunTwo(string host, string client)
        {
            // Binding port 0 makes the system pick a free port. The listener is stopped straight
            // away so the host process can bind that port itself.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            string root = Path.Combine(Path.GetTempPath(), "acs-" + Guid.NewGuid().ToString("N"));
            var outputs = new System.Threading.Tasks.Task<string>[2];
            string[] scenarios = { host, client };
            for (int i = 0; i < 2; i++)
            {
                // Folders 0 and 1 keep the host's and the client's scenario and work files apart.
                string folder = Path.Combine(root, i.ToString()), file = Path.Combine(folder, "scenario.txt");
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, scenarios[i].Replace("{port}", port));
                var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
                // Both processes run straight from Built, since RunTwo takes no prepare callback.
                foreach (string arg in new[] { Path.Combine(Built, "Example.dll"), file, "--work", Path.Combine(folder, "work") })
                    info.ArgumentList.Add(arg);
                Process process = Process.Start(info);
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                // Each wait runs on the thread pool, so both processes run side by side. After
                // 120000 ms a process is killed along with its child processes, and the second
                // WaitForExit waits until it has really ended.
                outputs[i] = System.Threading.Tasks.Task.Run(() =>
                {
                    if (!process.WaitForExit(120000)) process.Kill(true);
                    process.WaitForExit();
                    return output.Result + error.Result;
                });
            }
            // Blocks until both tasks finish; the host's text comes first in the tuple, whichever
            // process ends first.
            var result = (outputs[0].Result, outputs[1].Result);
            try { Directory.Delete(root, true); } catch (IOException) { }
            return result;
        }

        /// <summary>
        /// Copies files first and then recurses into each subfolder. File.Copy without overwrite
        /// throws if a target file already exists, so the target is expected to be new.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
