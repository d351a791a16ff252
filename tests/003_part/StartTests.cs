using System.IO;
using Xunit;

namespace ralteVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void UnknownCommandIsAnErrorAndTheLoopGoesOnUntilExit()
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "ralteVanStart" + System.Guid.NewGuid().ToString("N"));
            var output = new StringWriter();
            Program.Run(dataFolder, new StringReader("frobnicate\n\nfrobnicate again\nexit\nfrobnicate\n"), output);
            var lines = output.ToString().Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("error: unknown command: frobnicate", lines[0]);
        }
    }
}
