/*
 * Checks the INI-backed settings. BaseSettings reads and writes typed values within one section of
 * an IniFileLight file. IniLight rewrites a file section by section. AppSettings takes its values
 * from the Server section of its config file. Each INI test uses a new temporary file, so these
 * tests share no file.
 */
using System;
using System.IO;
using JiwaTransactionProcessor.Config;
using Xunit;

namespace JiwaTransactionProcessor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TypedValuesRoundTripBySection()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // Creates two settings objects over the same file, one per section.
            var server = new BaseSettings("Server", new IniFileLight(file));
            var user = new BaseSettings("Application", new IniFileLight(file));
            var when = new DateTime(2026, 3, 5, 12, 0, 0);
            server.Write("Database", "Demo");
            server.Write("Port", 23642);
            server.Write("Since", when);
            server.Write("HideOnStartup", true);
            // Save is called before rereading, so the values must have reached the file.
            server.Save();

            var reread = new BaseSettings("Server", new IniFileLight(file));
            Assert.Equal("Demo", reread.Read("Database", "JiwaDemo"));
            // Each Read takes its type from the default argument, which is also what comes back
            // when the key is missing.
            Assert.Equal(23642, reread.Read("Port", 0));
            Assert.Equal(when, reread.Read("Since", DateTime.MinValue));
            Assert.True(reread.Read("HideOnStartup", false));
            // Another section does not see the keys.
            Assert.False(new BaseSettings("Application", new IniFileLight(file)).Read("HideOnStartup", false));
            // The Application section never had Database, so the default comes back.
            Assert.Equal("JiwaDemo", user.Read("Database", "JiwaDemo"));
        }

        [Fact]
        public void IniLightSavesEverySectionUnderItsName()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            File.WriteAllLines(file, new[] { "[Server]", "Database=Branch", "[Application]", "HideOnStartup=True" });
            // Loading and saving without changes still rewrites the file.
            new IniLight(file).Save();

            // Section names keep their case while keys are written in lower case; values keep
            // their case.
            Assert.Equal(new[] { "[Server]", "database=Branch", "[Application]", "hideonstartup=True" }, File.ReadAllLines(file));
            // The lookup still finds the key under its original mixed-case name.
            Assert.Equal("True", new IniLight(file).ReadValue("Application", "HideOnStartup"));
        }

        [Fact]
        public void AppSettingsComeFromTheServerSectionOfTheConfigFile()
        {
            // Database appears in both sections, and only the Server value must be used.
            File.WriteAllText(AppSettings.ConfigFileName, "[Application]\nDatabase=Wrong\n[Server]\nDatabase=Branch\nUserName=Scanner\n");
            try
            {
                var settings = new AppSettings();
                Assert.Equal("Branch", settings.Database);
                Assert.Equal("Scanner", settings.UserName);
                // Server is absent from the file, so the built-in default is expected.
                Assert.Equal(@".\sqlexpress", settings.Server);
            }
            finally
            {
                // The config file has a fixed name, so it is removed even on failure to keep other
                // tests from reading it.
                File.Delete(AppSettings.ConfigFileName);
            }
        }
    }
}
