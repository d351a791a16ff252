/*
 * Of five inputs only two lines print, because a blank input prints nothing and exit stops the
 * loop before the last command.
 */
using System.IO;
using Xunit;

namespace ralteVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void UnknownCommandIsAnErrorAndTheLoopGoesOnUntilExit()
        {
            var printed = Route.Run(Route.NewDataFolder(false), "frobnicate", "", "frobnicate again", "exit", "frobnicate");
            var lines = printed.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("error: unknown command: frobnicate", lines[0]);
        }
    }
}
