using System;
using System.IO;
using SydeLix.MultiFamily.Database;

// The tests share static state (settings, the local database, the encoder's folder): one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// Keeps the program's local data (database, logs, user.config) in a temp folder, and opens
    /// the local database once, as App.OnStartup does.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "mf-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
            L.Initialize();
            DbManager.Instance.CreateDB("");
        }

        public static void Init() { }
    }
}
