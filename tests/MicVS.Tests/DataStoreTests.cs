/*
 * Checks that values written to a named DataStore block are saved and then read back by a second
 * DataStore opened with the same name. Each test runs with the working directory switched to a
 * fresh temporary folder, so any file the store creates lands there and is deleted afterwards.
 */
using System;
using System.IO;
using JalleVel.Dotnet;
using Xunit;

namespace MicVS.Tests
{
    public class DataStoreTests : IDisposable
    {
        /// <summary>
        /// Saved so Dispose can restore it, because the working directory is shared by the whole
        /// process.
        /// </summary>
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();
        private readonly string _directory = Directory.CreateTempSubdirectory().FullName;

        public DataStoreTests()
        {
            // xUnit creates a new instance for each test, so every test gets its own empty folder.
            Directory.SetCurrentDirectory(_directory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldDirectory);
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void BlockValuesSurviveAReopen()
        {
            var settings = new DataStore("settings");
            Assert.False(settings.BlockExists("EQ"));
            Block eq = settings.NewBlock(new[] { "eq1", "eq2" }, "EQ");
            eq.WriteValue("eq1", "-3.5");
            eq.WriteValue("eq2", "1");
            // eq2 is written twice so that the assertion expecting "6" shows the later write
            // replaces the earlier one.
            eq.WriteValue("eq2", "6");
            settings.WriteToFile();

            // A separate instance can only see these values through the file that WriteToFile
            // saved.
            var reopened = new DataStore("settings");
            Assert.True(reopened.BlockExists("EQ"));
            Assert.Equal("-3.5", reopened.GetBlock("EQ").GetValue("eq1"));
            Assert.Equal("6", reopened.GetBlock("EQ").GetValue("eq2"));
        }
    }
}
