using System;
using System.IO;
using Xunit;

namespace ixnoren.Tests
{
    public class MenuSinkTests
    {
        [Fact]
        public void ExecuteMenuItemAnswers2AndTraces()
        {
            string sTemp = Path.Combine(Path.GetTempPath(), "solvofen-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sTemp);
            Environment.SetEnvironmentVariable("TEMP", sTemp);

            Assert.Equal(2, new solvofen().ExecuteMenuItem(null, "CMD1"));

            string[] lines = File.ReadAllLines(Path.Combine(sTemp, "solvofen.log"));
            Assert.EndsWith("ExecuteMenuItem called", lines[lines.Length - 1]);
        }
    }
}
