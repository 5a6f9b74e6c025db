// Stand-in for Windows' taskkill.exe, for the form the module calls: `taskkill /F /PID <id> [/T]`
// ends that process and, with /T, its child processes, found in /proc. Exits 0, or 128 when that
// process can't be found or ended.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Taskkill
{
    public static class Program
    {
        private const int ExitSuccess = 0;
        private const int ExitNotFound = 128;

        public static int Main(string[] args)
        {
            int pid = -1;
            bool tree = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i].ToUpperInvariant();
                if (arg == "/PID" && i + 1 < args.Length)
                {
                    int.TryParse(args[++i], out pid);
                }
                else if (arg == "/T")
                {
                    tree = true;
                }
            }
            return Kill(pid, tree) ? ExitSuccess : ExitNotFound;
        }

        /// <summary>
        /// Ends the process and, with tree, its children, listed first: its end hands them on to another parent.
        /// False when the process can't be found or ended.
        /// </summary>
        private static bool Kill(int pid, bool tree)
        {
            List<int> children = new List<int>();
            foreach (string dir in tree ? Directory.GetDirectories("/proc") : new string[0])
            {
                int child;
                if (int.TryParse(Path.GetFileName(dir), out child) && ParentOf(dir) == pid)
                {
                    children.Add(child);
                }
            }
            bool killed = false;
            try
            {
                using (Process process = Process.GetProcessById(pid))
                {
                    process.Kill();
                }
                Console.WriteLine("SUCCESS: The process with PID {0} has been terminated.", pid);
                killed = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: The process with PID {0} could not be terminated: {1}", pid, e.Message);
            }
            foreach (int child in children)
            {
                Kill(child, true);
            }
            return killed;
        }

        /// <summary>
        /// The parent id in /proc/&lt;id&gt;/stat: the second field after the command name's closing parenthesis.
        /// </summary>
        private static int ParentOf(string dir)
        {
            try
            {
                string stat = File.ReadAllText(Path.Combine(dir, "stat"));
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                return int.Parse(fields[1]);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
