using System;
using System.IO;

namespace ralteVan.Tests
{
    /// <summary>
    /// A data folder of a test's own for the start's command loop, with the sample route from
    /// stubs/BackOffice/data when asked.
    /// </summary>
    public static class Route
    {
        public static readonly string SampleFolder = Path.Combine(FindRoot(), "stubs", "BackOffice", "data");

        static string FindRoot()
        {
            var dir = Path.GetDirectoryName(typeof(Route).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "ralteVan.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>
        /// A new empty folder holding a Data folder (the Backup folder goes beside it); the sample
        /// route's download.dat is copied in when withDownload.
        /// </summary>
        public static string NewDataFolder(bool withDownload)
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "ralteVanTest" + Guid.NewGuid().ToString("N"), "Data");
            Directory.CreateDirectory(dataFolder);
            if (withDownload)
                File.Copy(Path.Combine(SampleFolder, "download.dat"), Path.Combine(dataFolder, "download.dat"));
            return dataFolder;
        }

        /// <summary>
        /// Runs the commands through Program.Run on the data folder and returns what was printed.
        /// </summary>
        public static string Run(string dataFolder, params string[] commands)
        {
            var output = new StringWriter();
            Program.Run(dataFolder, new StringReader(string.Join("\n", commands) + "\n"), output);
            return output.ToString();
        }
    }
}
