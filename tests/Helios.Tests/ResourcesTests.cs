/*
 * Checks the Helios resources in the three shipped cultures. Every public string property of
 * Strings must be present and must format with the argument counts and types its callers pass.
 * Column names and the PANI layout must stay the same across cultures, while user messages must
 * differ. The two alarm sounds must be distinct WAVE streams. InCulture switches the thread's UI
 * culture, which the resource lookups read, around each read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Helios.Resources;
using Xunit;

namespace Helios.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// Collected once by reflection, so a newly added string property is covered without
        /// changing the tests.
        /// </summary>
        static readonly PropertyInfo[] StringMembers = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string)).ToArray();

        // MainWindow sets the UI culture from the stored language before anything is shown.
        static T InCulture<T>(string culture, Func<T> read)
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                return read();
            }
            finally
            {
                // Restored in finally so a failing assert cannot leave another culture on the
                // thread for later tests.
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("es-ES")]
        [InlineData("pt-BR")]
        public void EveryStringIsThereAndFormatsWithItsCallersArguments(string culture)
        {
            InCulture(culture, () =>
            {
                foreach (PropertyInfo member in StringMembers)
                    Assert.False(string.IsNullOrWhiteSpace((string)member.GetValue(null)), member.Name);

                DateTime now = new DateTime(2026, 12, 13, 9, 5, 0);
                // string.Format throws when a template names an index beyond the arguments given,
                // so each call passes the count its callers use.
                Assert.Contains("300", string.Format(Strings.AlarmLevelsOutOfRange, Strings.SPO2, 0, 300));
                Assert.Contains("20", string.Format(Strings.AlarmLevelsNegativeStOutOfRange, -20, -0.1));
                Assert.Contains("20", string.Format(Strings.AlarmLevelsPositiveStOutOfRange, 0.1, 20));
                Assert.Contains("120", string.Format(Strings.CpuVersion, (byte)1, (byte)2, (byte)120));
                Assert.Contains("3", string.Format(Strings.CpuVersionBeta, (byte)1, (byte)2, 12, 3));
                Assert.Contains("09:05", string.Format(Strings.DateTimeFormat, now, now));
                // The same template must also take placeholder text when no reading exists.
                Assert.Contains("--:--", string.Format(Strings.DateTimeFormat, "--/--/--", "--:--"));
                Assert.Contains("36.9", string.Format(Strings.TemperatureValueFormat, "36.9"));
                Assert.Contains("7", string.Format(Strings.VersionRevision, 1, 0, 7));
                Assert.Contains("8", string.Format(Strings.VersionRevisionBuild, 1, 0, 7, 8));

                // LoadPatientInfo splits the stored value on spaces and takes parts 0, 2 and 3.
                string[] pani = string.Format(Strings.PaniValueFormat, "120", "80", "93").Split(' ');
                Assert.Equal(new[] { "120", "80", "(93)" }, new[] { pani[0], pani[2], pani[3] });
                // InCulture needs a result, so the block returns a dummy value.
                return 0;
            });
        }

        [Theory]
        [InlineData("es-ES")]
        [InlineData("pt-BR")]
        public void MessagesAreTranslatedAndColumnNamesAreNot(string culture)
        {
            // Column names must match the database columns and the PANI format is parsed by
            // position, so neither may change with culture.
            foreach (PropertyInfo member in StringMembers.Where(p => p.Name.EndsWith("ColumnName") || p.Name == "PaniValueFormat"))
                Assert.Equal(InCulture("en-US", () => member.GetValue(null)), InCulture(culture, () => member.GetValue(null)));

            foreach (string message in new[] { "NotFoundCoordinator", "PatientConflict", "SaveChangesQuestion", "EcgLeadsOff", "LowBattery", "ResetPlease" })
            {
                PropertyInfo member = typeof(Strings).GetProperty(message);
                // These messages must differ from the English text, showing that the culture has
                // its own translation.
                Assert.NotEqual(InCulture("en-US", () => member.GetValue(null)), InCulture(culture, () => member.GetValue(null)));
            }
        }

        [Fact]
        public void BothAlarmSoundsAreWaveStreamsAndDiffer()
        {
            byte[] technical = ReadAll(Audio.TechnicalAlarm);
            byte[] physiological = ReadAll(Audio.PhysiologicalAlarm);

            foreach (byte[] sound in new[] { technical, physiological })
            {
                // A WAVE file starts with RIFF at byte 0 and WAVE at byte 8, after the 4-byte
                // chunk size.
                Assert.Equal("RIFF", Encoding.ASCII.GetString(sound, 0, 4));
                Assert.Equal("WAVE", Encoding.ASCII.GetString(sound, 8, 4));
            }
            Assert.NotEqual(technical, physiological);
        }

        /// <summary>
        /// Copies the resource stream into a byte array so the two sounds can be compared byte for
        /// byte.
        /// </summary>
        static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
