// The start: loads the plug-in as the BepInEx loader does, plays the game's part in the stand-in
// (stubs/) and prints what happened. Usage: Example <scenario file> [--work DIR]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Fixed time step handed to EngineLoop.Frame for every simulated frame, so "step 60"
        /// advances one second of game time.
        /// </summary>
        const float FrameSeconds = 1f / 60f;
        /// <summary>
        /// Bodies by the name given in "spawn". Spawning a second body with the same name replaces
        /// the entry, so later commands reach only the newest body of that name.
        /// </summary>
        static readonly Dictionary<string, Game.Body> bodies = new Dictionary<string, Game.Body>();
        /// <summary>
        /// Held buttons stay down until "release". Pressed buttons count only for the next
        /// simulated frame, because Step clears them right after its first PushInput.
        /// </summary>
        static readonly HashSet<string> held = new HashSet<string>(), pressed = new HashSet<string>();
        /// <summary>
        /// Config entries keyed "Section/Key", gathered from "set" lines. They are written into the
        /// plug-in's .cfg only when "load" runs, so a set after the last load never reaches the
        /// file.
        /// </summary>
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>
        /// Null until the first "load" and again after End. Commands that need it at those times
        /// throw NullReferenceException, which Main reports as a failing line.
        /// </summary>
        static Game game;
        static BaseUnityPlugin plugin;
        /// <summary>
        /// Aim direction and movement vector pushed into the game on every stepped frame, until
        /// another "aim" or "move" line replaces them.
        /// </summary>
        static Vector3 aim = Vector3.forward, move = Vector3.zero;

        public static int Main(string[] args)
        {
            // The invariant culture makes every float.Parse and number format in the run use a
            // dot, as in "1.5", whatever the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length < 1) { Console.Error.WriteLine("usage: Example <scenario file> [--work DIR]"); return 2; }
            int workIndex = Array.IndexOf(args, "--work");
            // "--work DIR" picks the BepInEx root, and a relative path resolves against the
            // current directory. When the option is missing, or "--work" is the last argument,
            // ".work" is used.
            string work = Path.GetFullPath(workIndex >= 0 && workIndex + 1 < args.Length ? args[workIndex + 1] : ".work");
            Paths.BepInExRootPath = work;
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.CachePath);
            BepInEx.Logging.Logger.Listeners.Add(new ConsoleListener());
            int line = 0;
            // Lines run in file order. Blank lines and lines starting with # are skipped but still
            // counted, so the number in an error message is the line's number in the file.
            foreach (string raw in File.ReadAllLines(args[0]))
            {
                line++;
                string text = raw.Trim();
                if (text.Length == 0 || text.StartsWith("#")) continue;
                // The first command that throws stops the run with exit code 1 and skips End, so
                // the game's end-of-run handling and engine shutdown never run after a failure.
                try { Run(text); }
                catch (Exception e) { Console.WriteLine("! line " + line + " '" + text + "': " + e.Message); return 1; }
            }
            // Reaching the end of the file ends the run just as an "end" line does. If the script
            // already ended it, game is null and this does nothing.
            End();
            return 0;
        }

        static void Run(string text)
        {
            // Empty entries are dropped, so extra spaces are harmless. A command given too few
            // words throws IndexOutOfRangeException, which is reported as that line's error.
            string[] w = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                // Substring(4) drops "set " and keeps the rest as written, because the value may
                // contain spaces.
                case "set": Set(text.Substring(4)); break;
                case "load": Load(w.Length > 1 && w[1] == "late"); break;
                case "spawn": Spawn(w); break;
                // The count is optional and defaults to 1: "give acolyte ITEM" gives one, and
                // "give acolyte ITEM 3" gives three.
                case "give": game.Give(Body(w[1]), w[2], w.Length > 3 ? int.Parse(w[3]) : 1); break;
                case "buff": Buff(w); break;
                case "echo": game.EchoForm(Body(w[1]), w[2] == "on"); break;
                case "terrain": game.Terrain(Vec(w, 1), Vec(w, 4)); break;
                case "souls": game.Souls(Body(w[1]), int.Parse(w[2])); break;
                case "damage": Console.WriteLine("> hit on " + w[1] + (game.Damage(Body(w[1]), float.Parse(w[2])) ? " rejected" : " taken")); break;
                case "skill": game.ChooseSkill(Body(w[1]), w[2], w[3]); break;
                case "aim": aim = Vec(w, 1); break;
                case "move": move = Vec(w, 1); break;
                case "press": pressed.Add(w[1]); break;
                case "hold": held.Add(w[1]); break;
                case "release": held.Remove(w[1]); break;
                case "step": Step(int.Parse(w[1])); break;
                case "print": Print(w); break;
                // The null-conditional call lets a scene change run before any load or after the
                // end, when game is null.
                case "scene": Console.WriteLine("> scene " + w[1]); EngineLoop.LoadScene(w[1]); game?.Floor(); break;
                case "end": End(); break;
                // Needs both a loaded plug-in and a game, because plugin.gameObject and the frame
                // stepped afterwards use them.
                case "unload": Console.WriteLine("> plug-in destroyed"); UnityEngine.Object.DestroyImmediate(plugin.gameObject); Step(1); break;
                case "host": case "join": case "report": Net.Command(w, game, bodies, plugin.GetType().Assembly); break;
                default: throw new InvalidOperationException("unknown command " + w[0]);
            }
        }

        /// <summary>"set Section/Key = value": written into the plug-in's .cfg before it loads.</summary>
        static void Set(string assignment)
        {
            // Everything before the first '=' is the key and everything after it is the value,
            // both trimmed. Without '=', IndexOf gives -1 and Substring throws. Setting the same
            // key again overwrites the earlier value.
            int eq = assignment.IndexOf('=');
            settings[assignment.Substring(0, eq).Trim()] = assignment.Substring(eq + 1).Trim();
        }

        /// <summary>
        /// Merges the collected settings into the existing .cfg text line by line instead of
        /// rewriting the file, so other entries and comments survive.
        /// </summary>
        static void WriteSettings(string cfg)
        {
            if (settings.Count == 0) return;
            var lines = File.Exists(cfg) ? File.ReadAllLines(cfg).ToList() : new List<string>();
            foreach (var s in settings)
            {
                int slash = s.Key.IndexOf('/');
                // A key without '/' gives slash -1, and Substring(0, -1) throws. "General/Speed"
                // becomes section "[General]" and key "Speed".
                string section = "[" + s.Key.Substring(0, slash) + "]", key = s.Key.Substring(slash + 1);
                // The header must match a whole line exactly. A section not yet in the file is
                // appended at its end.
                int at = lines.IndexOf(section);
                if (at < 0) { lines.Add(section); at = lines.Count - 1; }
                // The section runs until the next line starting with '[' or until the end of the
                // file.
                int end = lines.FindIndex(at + 1, l => l.StartsWith("["));
                if (end < 0) end = lines.Count;
                int existing = lines.FindIndex(at + 1, end - at - 1, l => l.Split('=')[0].Trim() == key);
                // An existing entry is replaced. A new one is inserted just before the next
                // header, so it stays inside its own section.
                if (existing >= 0) lines[existing] = key + " = " + s.Value; else lines.Insert(end, key + " = " + s.Value);
            }
            File.WriteAllLines(cfg, lines);
        }

        /// <summary>The loader's part, then the game's content loading (the other way round for "load late").</summary>
        static void Load(bool late)
        {
            // The plug-in DLL and the game folder are looked for next to the running executable,
            // not in the work folder.
            string folder = AppContext.BaseDirectory;
            // "load late": the game has loaded its content before the loader starts the plug-in.
            if (late) { game = new Game(Path.Combine(folder, "game")); game.LoadContent(); }
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, "AcolyteRebalance.dll"));
            // The plug-in class is the first type that derives from BaseUnityPlugin and carries
            // BepInPlugin. First throws when there is no such type.
            Type type = assembly.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t)
                && t.GetCustomAttribute<BepInPlugin>() != null);
            // The file is named after the plug-in's GUID. It is written before AddComponent, so
            // anything the plug-in reads from its config when created already sees the set values.
            WriteSettings(Path.Combine(Paths.ConfigPath, type.GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
            var manager = new GameObject("BepInEx_Manager");
            // As in Unity, the manager object is kept across scene loads, so only "unload" removes
            // the plug-in.
            UnityEngine.Object.DontDestroyOnLoad(manager);
            plugin = (BaseUnityPlugin)manager.AddComponent(type);
            Console.WriteLine("> plug-in " + plugin.Info.Metadata.Name + " enabled=" + plugin.enabled
                + " patched methods=" + PatchedMethods());
            // In the late order the game already exists and its content is loaded, so both steps
            // are skipped here.
            if (late) return;
            game = new Game(Path.Combine(folder, "game"));
            game.LoadContent();
        }

        /// <summary>
        /// Form: spawn NAME [at X Y Z] [health H] [FLAG...]. The name acolyte makes the player
        /// body. Any other name is an enemy type, spawned with the given health (0 when none is
        /// given) and the remaining words as flags.
        /// </summary>
        static void Spawn(string[] w)
        {
            Vector3 at = Vector3.zero; float health = 0f; var flags = new HashSet<string>();
            for (int i = 2; i < w.Length; i++)
            {
                // "at" takes the next three words as coordinates, and i += 3 plus the loop's i++
                // moves past them. With "spawn lemurian at 1 0 5 elite", i goes from 2 to 6 and
                // "elite" becomes a flag.
                if (w[i] == "at") { at = Vec(w, i + 1); i += 3; }
                else if (w[i] == "health") health = float.Parse(w[++i]);
                else flags.Add(w[i]);
            }
            Game.Body body = w[1] == "acolyte" ? game.SpawnAcolyte(at) : game.SpawnEnemy(w[1], at, health, flags);
            bodies[w[1]] = body;
            Console.WriteLine("> spawned " + w[1] + " at " + Fmt(at));
        }

        static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // A button is down when it is held or was pressed since the last step. After
                // "press X" then "step 5", X is down on frame 1 only.
                game.PushInput(aim, move, b => held.Contains(b) || pressed.Contains(b));
                pressed.Clear();
                EngineLoop.Frame(FrameSeconds);
            }
        }

        /// <summary>"buff BODY BUFF [SECONDS]": the buff's name may have spaces ("No Grace").</summary>
        static void Buff(string[] w)
        {
            // The last word counts as seconds only when there are at least four words and it
            // parses as a number. "buff acolyte No Grace 5" gives name "No Grace" and 5 seconds,
            // while "buff acolyte No Grace" gives 0 seconds.
            bool timed = w.Length > 3 && float.TryParse(w[w.Length - 1], out _);
            // Joins from word 2, leaving out the trailing number when there is one. For the
            // five-word example the count is 5 - 3 = 2 words.
            string name = string.Join(" ", w, 2, w.Length - (timed ? 3 : 2));
            game.Buff(Body(w[1]), name, timed ? float.Parse(w[w.Length - 1]) : 0f);
        }

        /// <summary>
        /// Any word that is not a known report is taken as a body name, so "print acolyte"
        /// describes that body.
        /// </summary>
        static void Print(string[] w)
        {
            switch (w[1])
            {
                case "string": Console.WriteLine(w[2] + " = " + game.Localized(w[2])); break;
                case "skill": Console.WriteLine(game.DescribeSkill(w[2])); break;
                case "config": Console.WriteLine(File.ReadAllText(plugin.Config.ConfigFilePath)); break;
                case "catalog": Console.WriteLine(game.Catalog(plugin.GetType().Assembly)); break;
                // Posted sound events are printed and then cleared, so each "print sounds" shows
                // only the events since the previous one.
                case "sounds": Console.WriteLine("sounds: " + string.Join(", ", AkSoundEngine.postedEvents)); AkSoundEngine.postedEvents.Clear(); break;
                case "effects": Console.WriteLine("effects: " + game.Effects()); break;
                case "objects": Console.WriteLine("objects: " + Game.Objects(string.Join(" ", w, 2, w.Length - 2))); break;
                case "model": Console.WriteLine(game.DescribeModel(Body(w[2]))); break;
                case "hits": Console.WriteLine("hits: " + game.Hits()); break;
                // Unity's bool test on objects makes a destroyed or never-loaded plug-in read as
                // false instead of throwing.
                case "plugin": Console.WriteLine("plug-in enabled=" + (plugin && plugin.enabled) + " patched methods=" + PatchedMethods()); break;
                default: Console.WriteLine(game.Describe(w[1], Body(w[1]))); break;
            }
        }

        /// <summary>
        /// Runs the game's end-of-run handling and shuts the engine down, then reports how many
        /// methods still carry patches. Setting game to null makes a second End, such as an "end"
        /// line followed by the end of the file, do nothing.
        /// </summary>
        static void End()
        {
            if (game == null) return;
            Console.WriteLine("> end of run");
            game.EndRun();
            EngineLoop.Shutdown();
            Console.WriteLine("patched methods after the end: " + PatchedMethods());
            game = null;
        }

        /// <summary>Game methods that still carry a patch.</summary>
        static int PatchedMethods() => Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .Count(p => p != null && p.Prefixes.Count + p.Postfixes.Count + p.Transpilers.Count + p.Finalizers.Count > 0);

        static Game.Body Body(string name)
        {
            if (!bodies.TryGetValue(name, out Game.Body body)) throw new InvalidOperationException("no body " + name);
            return body;
        }

        /// <summary>
        /// Reads three words in a row starting at index i as x, y and z, so "aim 0 0 1" gives (0,
        /// 0, 1).
        /// </summary>
        static Vector3 Vec(string[] w, int i) => new Vector3(float.Parse(w[i]), float.Parse(w[i + 1]), float.Parse(w[i + 2]));

        /// <summary>
        /// Rounds each component to at most two decimals and drops trailing zeros: (1.5, 0, 2.333)
        /// prints as "(1.5, 0, 2.33)".
        /// </summary>
        internal static string Fmt(Vector3 v) => "(" + v.x.ToString("0.##") + ", " + v.y.ToString("0.##") + ", " + v.z.ToString("0.##") + ")";

        /// <summary>
        /// Prints each BepInEx log event as "[Level: Source] message", so the plug-in's log lines
        /// appear in order among the command echoes.
        /// </summary>
        sealed class ConsoleListener : ILogListener
        {
            public void LogEvent(object sender, LogEventArgs eventArgs)
            {
                Console.WriteLine("[" + eventArgs.Level + ": " + eventArgs.Source.SourceName + "] " + eventArgs.Data);
            }
        }
    }
}
