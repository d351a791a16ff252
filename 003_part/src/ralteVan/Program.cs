using System;
using System.Collections.Generic;
using System.IO;

namespace ralteVan
{
    /// <summary>
    /// The handheld program's start. The screens are not part of this code: the start sets up the
    /// data folder and reads typed commands, one a line, each command one job run by the parts' own
    /// classes, until "exit" or the end of input.
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// Works on the Data folder beside the exe (backups in the Backup folder beside it), with
        /// standard input and output.
        /// </summary>
        public static void Main(string[] args)
        {
            string exeFolder = AppDomain.CurrentDomain.BaseDirectory;
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(exeFolder, "Data");
            Run(dataFolder, Console.In, Console.Out);
        }

        /// <summary>
        /// Runs the command loop on a data folder; Main and the tests both come through here.
        /// </summary>
        public static void Run(string dataFolder, TextReader input, TextWriter output)
        {
            var session = new Session(dataFolder, output);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var words = SplitWords(line);
                if (words.Count == 0)
                    continue;
                string command = words[0].ToLowerInvariant();
                if (command == "exit")
                    break;
                try
                {
                    Action<Session, List<string>> job;
                    if (!Commands.TryGetValue(command, out job))
                        throw new ArgumentException("unknown command: " + command + " (known: " + string.Join(", ", Commands.Keys) + ", exit)");
                    job(session, words.GetRange(1, words.Count - 1));
                }
                catch (Exception ex)
                {
                    output.WriteLine("error: " + ex.Message);
                }
                output.Flush();
            }
        }

        /// <summary>
        /// Each command and the job it runs; the parts' partial files add theirs.
        /// </summary>
        static readonly Dictionary<string, Action<Session, List<string>>> Commands = new Dictionary<string, Action<Session, List<string>>>();

        /// <summary>
        /// Words split on blanks; a word in double quotes may hold blanks.
        /// </summary>
        static List<string> SplitWords(string line)
        {
            var words = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                int start;
                if (line[i] == '"')
                {
                    start = ++i;
                    while (i < line.Length && line[i] != '"') i++;
                    words.Add(line.Substring(start, i - start));
                    i++;
                    continue;
                }
                start = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
                words.Add(line.Substring(start, i - start));
            }
            return words;
        }

        /// <summary>
        /// What one run of the program holds: its folders and where the jobs print.
        /// </summary>
        public partial class Session
        {
            public readonly string DataFolder;
            public readonly TextWriter Out;

            public Session(string dataFolder, TextWriter output)
            {
                DataFolder = dataFolder;
                Out = output;
                Directory.CreateDirectory(dataFolder);
            }
        }
    }
}
