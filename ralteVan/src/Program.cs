using System;

internal static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [MTAThread]
    private static void Main()
    {
        // Passes an empty array, so ralteVan.Program.Main receives no arguments.
        ralteVan.Program.Main(new string[0]);
    }
}
