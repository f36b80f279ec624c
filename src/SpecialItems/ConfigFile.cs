using System.Configuration;
using System.Linq;

namespace SpecialItems {
    public static class ConfigFile {
        public static void ModifyConfig(ConfigFileType file, string key, string value) {
            // Writes nothing when no app settings exist yet, and ConnectionString requests are
            // ignored.
            if (file.Equals(ConfigFileType.ApplicationSettings) && ConfigurationManager.AppSettings.Keys.Count > 0) {
                Configuration configuracao = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (ConfigurationManager.AppSettings.AllKeys.Contains(key)) {
                    configuracao.AppSettings.Settings[key].Value = value;
                } else {
                    configuracao.AppSettings.Settings.Add(new KeyValueConfigurationElement(key, value));
                }
                configuracao.Save(ConfigurationSaveMode.Modified);
                // Without this refresh, ConfigurationManager.AppSettings keeps returning the
                // cached values from before the save.
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        public static string ReadConfig(ConfigFileType file, string key) {
            Configuration configuracao = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A missing key, a blank value, or any file type other than ApplicationSettings all
            // fall back to "pt-BR", so callers never get null.
            return (file.Equals(ConfigFileType.ApplicationSettings) && configuracao.AppSettings.Settings.AllKeys.Contains(key) && !string.IsNullOrWhiteSpace(configuracao.AppSettings.Settings[key].Value))
                       ? configuracao.AppSettings.Settings[key].Value
                       : "pt-BR";
        }

        #region Nested type: ConfigFileType

        public enum ConfigFileType {
            ApplicationSettings,
            ConnectionString
        } ;

        #endregion
    }
}
