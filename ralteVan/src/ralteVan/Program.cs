using System;
using System.Collections.Generic;
using System.IO;
using MobileDatabase;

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
            Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), Console.In, Console.Out);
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
        static readonly Dictionary<string, Action<Session, List<string>>> Commands = GetCommands();

        static Dictionary<string, Action<Session, List<string>>> GetCommands()
        {
            var commands = new Dictionary<string, Action<Session, List<string>>>();
            AddSessionCommands(commands);
            AddSellingCommands(commands);
            AddVendingCommands(commands);
            AddDexCommands(commands);
            AddPrintingCommands(commands);
            return commands;
        }

        static partial void AddSessionCommands(Dictionary<string, Action<Session, List<string>>> commands);
        static partial void AddSellingCommands(Dictionary<string, Action<Session, List<string>>> commands);
        static partial void AddVendingCommands(Dictionary<string, Action<Session, List<string>>> commands);
        static partial void AddDexCommands(Dictionary<string, Action<Session, List<string>>> commands);
        static partial void AddPrintingCommands(Dictionary<string, Action<Session, List<string>>> commands);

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
        /// What one run of the program holds: its folders, its settings, the database when there is
        /// one, and where the jobs print.
        /// </summary>
        public partial class Session
        {
            public readonly string DataFolder;
            public readonly string BackupFolder;
            public readonly TextWriter Out;
            public Config Config;
            public MobileFolders Folders { get { return MobileFolders.Singleton; } }
            public MobileCache Cache { get { return MobileCache.Singleton; } }

            /// <summary>
            /// Sets the folders (the Backup folder beside the data folder), loads config.txt and, when
            /// there is a download.dat, the MobileCache.
            /// </summary>
            public Session(string dataFolder, TextWriter output)
            {
                DataFolder = Path.GetFullPath(dataFolder);
                BackupFolder = Path.Combine(Path.GetDirectoryName(DataFolder), "Backup");
                Out = output;
                Directory.CreateDirectory(DataFolder);
                Directory.CreateDirectory(BackupFolder);
                MobileCache.SetFolders(DataFolder, BackupFolder);
                LoadConfig();
                SharedCache.ResetCachedDataAfterNewMobileDownload(null);
                LoadCache();
            }

            /// <summary>
            /// Loads config.txt through Config. LoadFromFile sets the folders again, with the backup
            /// folder the settings name, so they are set back to this session's.
            /// </summary>
            public void LoadConfig()
            {
                Config = Config.LoadFromFile(DataFolder, Folders.ConfigFileName, Folders.MobileDownloadFileName, false);
                MobileCache.SetFolders(DataFolder, BackupFolder);
            }

            /// <summary>
            /// The MobileCache of the data folder's download.dat, when there is one, as the singleton.
            /// </summary>
            public void LoadCache()
            {
                MobileCache.SetSingleton(null);
                if (MobileCache.HasMobileDownloadFile(Folders))
                    ReloadCache();
            }

            /// <summary>
            /// Loads the MobileCache from the data folder and makes it the singleton.
            /// </summary>
            public void ReloadCache()
            {
                MobileCache.SetSingleton(MobileCache.LoadFromDisk(Folders));
                // What the program does after a new download: the logged-in employee, truck and
                // warehouse go back to the handheld's own.
                SharedCache.ResetCachedDataAfterNewMobileDownload(Cache);
            }

            /// <summary>
            /// The loaded database; a job that needs one fails without it.
            /// </summary>
            public MobileCache RequireCache()
            {
                if (Cache == null)
                    throw new InvalidOperationException("no database: sync first");
                return Cache;
            }

            public void SaveConfig()
            {
                Config.SaveToFile(Config, Folders.ConfigFileName, false, Folders.ConfigTempFileName);
            }
        }
    }
}
