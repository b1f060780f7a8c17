// Stand-in for the maker's launcher program (not available here): AppService starts it with the
// command line of the CommandArgs classes (--argstype names the action, then its options). It sets,
// deletes and checks the autorun entry under the current user's Run key (under Mono, Mono's own
// per-user registry files), records in %AppData%\DM-Lite\autoRun.txt whether the entry is there,
// and restarts the app.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CommandLine;
using Microsoft.Win32;
using Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs;

namespace Launcher
{
    public static class Program
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static int Main(string[] args)
        {
            var argsType = ArgsType.None;
            new Parser(s => s.IgnoreUnknownArguments = true).ParseArguments<ArgsBase>(args).WithParsed(x => argsType = x.ArgsType);
            switch (argsType)
            {
                case ArgsType.SetAutoRun:
                    return Run<SetAutoRunArgs>(args, x =>
                    {
                        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                        {
                            key.SetValue(x.AutoRunName, x.StartPath);
                        }
                        Record(x.AutoRunName, x.StartPath);
                    });
                case ArgsType.DeleteAutoRun:
                    return Run<DeleteAutoRunArgs>(args, x =>
                    {
                        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                        {
                            foreach (var name in key.GetValueNames().Where(n => Equals(key.GetValue(n), x.StartPath)))
                            {
                                key.DeleteValue(name);
                            }
                        }
                        Record(null, x.StartPath);
                    });
                case ArgsType.CheckAutoRun:
                    return Run<CheckAutoRunArgs>(args, x => Record(x.AutoRunName, x.StartPath));
                case ArgsType.Restart:
                    return Run<RestartArgs>(args, x =>
                    {
                        Thread.Sleep(x.Interval);
                        Process.Start(x.AppFilePath);
                    });
                default:
                    Console.Error.WriteLine("usage: Launcher.exe --argstype Restart|SetAutoRun|DeleteAutoRun|CheckAutoRun [options]");
                    return 2;
            }
        }

        private static int Run<T>(string[] args, Action<T> action) where T : ArgsBase
        {
            var result = 2;
            Parser.Default.ParseArguments<T>(args).WithParsed(x =>
            {
                action(x);
                result = 0;
            });
            return result;
        }

        /// <summary>
        /// Writes True or False to autoRun.txt: whether the entry <paramref name="name"/> with the
        /// value <paramref name="startPath"/> is there (no name: False).
        /// </summary>
        private static void Record(string name, string startPath)
        {
            bool autoRun;
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                autoRun = name != null && key != null && Equals(key.GetValue(name), startPath);
            }
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DM-Lite");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "autoRun.txt"), autoRun.ToString());
        }
    }
}
