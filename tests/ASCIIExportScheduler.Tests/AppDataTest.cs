using System;
using System.IO;
using Xunit;

// The tests share the process's environment and the Task Scheduler stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASCIIExportScheduler.Tests
{
    /// <summary>
    /// Gives each test an application data folder of its own, where TaskSettingsManager keeps its file
    /// (Mono takes the folder from XDG_CONFIG_HOME).
    /// </summary>
    public abstract class AppDataTest : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "ASCIIExportScheduler.Tests", Guid.NewGuid().ToString("N"));

        protected AppDataTest()
        {
            Directory.CreateDirectory(Folder);
            // This variable is process-wide, which is why parallel test runs are disabled for the
            // assembly.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the tasks file and any other files the test wrote.
            Directory.Delete(Folder, true);
        }
    }
}
