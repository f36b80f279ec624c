/*
 * Checks, against the shipped Helios.exe.config, that ConfigFile reads the stored language and
 * that a choice written through it reaches the file for the next start. The test host's own config
 * file is swapped for the shipped one and the cached sections are reread. Afterwards the host's
 * file is put back, or removed if there was none.
 */
using System;
using System.Configuration;
using System.IO;
using SpecialItems;
using Xunit;

namespace Helios.Tests
{
    public class LanguageSettingTests
    {
        [Fact]
        public void TheShippedLanguageIsReadAndAChoiceIsStoredForTheNextStart()
        {
            // OpenExeConfiguration and AppSettings read the test host's own config file, so the
            // shipped Helios.exe.config takes its place for this test.
            string hostConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Helios.exe.config");
            // Null when the host had no config file, which tells the finally block to delete the
            // copy instead of restoring it.
            byte[] original = File.Exists(hostConfig) ? File.ReadAllBytes(hostConfig) : null;
            try
            {
                File.Copy(shipped, hostConfig, true);
                // ConfigurationManager caches sections, so without a refresh the asserts would
                // still see the host's old values.
                ConfigurationManager.RefreshSection("appSettings");
                ConfigurationManager.RefreshSection("connectionStrings");

                Assert.Equal("pt-BR", ConfigurationManager.AppSettings["Language"]);
                Assert.Equal("pt-BR", ConfigFile.ReadConfig(ConfigFile.ConfigFileType.ApplicationSettings, "Language"));
                Assert.NotNull(ConfigurationManager.ConnectionStrings["AccessConnectionString"]);

                // Writing the key under the connection-string type must leave the app setting
                // untouched, as the next assert checks.
                ConfigFile.ModifyConfig(ConfigFile.ConfigFileType.ConnectionString, "Language", "es-ES");
                Assert.Equal("pt-BR", ConfigFile.ReadConfig(ConfigFile.ConfigFileType.ApplicationSettings, "Language"));

                ConfigFile.ModifyConfig(ConfigFile.ConfigFileType.ApplicationSettings, "Language", "en-US");
                Assert.Equal("en-US", ConfigFile.ReadConfig(ConfigFile.ConfigFileType.ApplicationSettings, "Language"));
                Assert.Contains("value=\"en-US\"", File.ReadAllText(hostConfig));
            }
            finally
            {
                if (original != null)
                    File.WriteAllBytes(hostConfig, original);
                else
                    File.Delete(hostConfig);
                ConfigurationManager.RefreshSection("appSettings");
                ConfigurationManager.RefreshSection("connectionStrings");
            }
        }
    }
}
