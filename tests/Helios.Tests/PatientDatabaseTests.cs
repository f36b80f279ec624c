/*
 * Runs the patients-table templates from SQLStrings against an in-memory SQLite database built
 * from the shipped Patients.sql, and reads rows back by the column names in Strings. Helpers fill
 * a template with string.Format after doubling quotes, then either count affected rows or return
 * the selected rows. Admit, Patient and BusyBed wrap the insert and the two selects. The
 * connection opens in the constructor and closes in Dispose, and xUnit builds a new instance for
 * each test, so each test starts on an empty table.
 */
using System;
using System.Data;
using System.IO;
using Helios.Resources;
using Mono.Data.Sqlite;
using SpecialItems;
using Xunit;

namespace Helios.Tests
{
    /// <summary>
    /// The shipped schema on SQLite, standing in for the Access file, driven by SQLStrings filled
    /// the way DeviceScreen fills them: string.Format with every text value's quotes doubled.
    /// </summary>
    public class PatientDatabaseTests : IDisposable
    {
        const string Device = "00-13-A2-00-40-12-ABCD";
        /// <summary>
        /// The memory database lives only as long as this open connection, so schema and rows
        /// vanish when Dispose closes it.
        /// </summary>
        readonly SqliteConnection conn = new SqliteConnection("Data Source=:memory:");

        public PatientDatabaseTests()
        {
            conn.Open();
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Patients.sql")));
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its quoted literal: a'b becomes a''b,
        /// which the database stores and returns as a'b.
        /// </summary>
        static string Quoted(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the affected row count: 1 for an insert, or for an update or delete that matches
        /// one device label, and 0 when no row matches.
        /// </summary>
        int Execute(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                return cmd.ExecuteNonQuery();
        }

        DataRowCollection Select(string sql)
        {
            DataSet dataSet = new DataSet();
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(sql, conn))
                adapter.Fill(dataSet);
            // Each select template yields one result set, so only the first table is read.
            return dataSet.Tables[0].Rows;
        }

        int Admit(string device, string name, string room, string bed)
        {
            // Fixed limits, high before low for BPM, SpO2 and ST, which the read-back tests
            // compare against; they hold no quotes, so they go in unescaped.
            return Execute(string.Format(SQLStrings.InsertPatient, Quoted(device), Quoted(name), Quoted(room), Quoted(bed),
                "160", "40", "100", "85", "20.0", "-20.0"));
        }

        DataRow Patient(string device)
        {
            DataRowCollection rows = Select(string.Format(SQLStrings.SelectPatientById, Quoted(device)));
            // Null when no row has the label, which the tests use to detect an absent patient.
            return rows.Count > 0 ? rows[0] : null;
        }

        bool BusyBed(string room, string bed)
        {
            // Room comes before bed, matching the template's placeholder order.
            return Select(string.Format(SQLStrings.SelectPatientByLocation, Quoted(room), Quoted(bed))).Count > 0;
        }

        [Fact]
        public void AdmittedPatientIsReadBackThroughTheColumnNames()
        {
            Assert.Null(Patient(Device));
            // The apostrophe in the name checks that Quoted keeps the insert valid and the stored
            // text unchanged.
            Assert.Equal(1, Admit(Device, "Joana D'Arc", "101", "2"));

            DataRow row = Patient(Device);
            Assert.Equal("Joana D'Arc", row[Strings.PatientNameColumnName].ToString());
            Assert.Equal("101", row[Strings.RoomColumnName].ToString());
            Assert.Equal("2", row[Strings.BedColumnName].ToString());
            Assert.Equal("160", row[Strings.BpmHighLevelAlarmColumnName].ToString());
            Assert.Equal("40", row[Strings.BpmLowLevelAlarmColumnName].ToString());
            Assert.Equal("100", row[Strings.Spo2HighLevelAlarmColumnName].ToString());
            Assert.Equal("85", row[Strings.Spo2LowLevelAlarmColumnName].ToString());
            Assert.Equal("20.0", row[Strings.StHighLevelAlarmColumnName].ToString());
            Assert.Equal("-20.0", row[Strings.StLowLevelAlarmColumnName].ToString());
            // Columns the insert leaves out come back as DBNull, whose ToString is empty.
            Assert.True(string.IsNullOrWhiteSpace(row[Strings.PaniValueColumnName].ToString()));
            Assert.True(string.IsNullOrWhiteSpace(row[Strings.TemperatureDateTimeColumnName].ToString()));
        }

        [Fact]
        public void BusyBedIsFoundAndThePatientMovesToAFreeOne()
        {
            Admit(Device, "Ana", "101", "2");
            Assert.True(BusyBed("101", "2"));
            Assert.False(BusyBed("101", "3"));
            // Swapping room and bed must not match, since each placeholder maps to its own column.
            Assert.False(BusyBed("2", "101"));

            Assert.Equal(1, Execute(string.Format(SQLStrings.UpdatePatientLocation, Quoted("102"), Quoted("3"), Quoted(Device))));
            Assert.False(BusyBed("101", "2"));
            Assert.True(BusyBed("102", "3"));
            Assert.Equal("Ana", Patient(Device)[Strings.PatientNameColumnName].ToString());
        }

        [Fact]
        public void LimitsAndReadingsAreStoredForThatPatientOnly()
        {
            const string other = "00-13-A2-00-40-12-0001";
            Admit(Device, "Ana", "101", "2");
            Admit(other, "Rui", "101", "3");

            // The limits go in unquoted because they hold no quotes; the second patient keeps the
            // values Admit gave it.
            Assert.Equal(1, Execute(string.Format(SQLStrings.UpdateAlarmLevels, "150", "50", "99", "90", "2.5", "-1.5", Quoted(Device))));
            DateTime paniTime = new DateTime(2026, 12, 13, 10, 30, 15);
            DateTime tempTime = new DateTime(2026, 12, 13, 11, 5, 0);
            string pani = string.Format(Strings.PaniValueFormat, "120", "80", "93");
            Assert.Equal(1, Execute(string.Format(SQLStrings.UpdatePaniValue, Quoted(pani), Quoted(Device))));
            // The DateTime is formatted by the current culture and DateTime.Parse below uses the
            // same culture, so the value round-trips to the second.
            Assert.Equal(1, Execute(string.Format(SQLStrings.UpdatePaniDateTime, paniTime, Quoted(Device))));
            Assert.Equal(1, Execute(string.Format(SQLStrings.UpdateTemperatureValue, Quoted("36.9"), Quoted(Device))));
            Assert.Equal(1, Execute(string.Format(SQLStrings.UpdateTemperatureDateTime, tempTime, Quoted(Device))));

            DataRow row = Patient(Device);
            Assert.Equal("150", row[Strings.BpmHighLevelAlarmColumnName].ToString());
            Assert.Equal("50", row[Strings.BpmLowLevelAlarmColumnName].ToString());
            Assert.Equal("99", row[Strings.Spo2HighLevelAlarmColumnName].ToString());
            Assert.Equal("90", row[Strings.Spo2LowLevelAlarmColumnName].ToString());
            Assert.Equal("2.5", row[Strings.StHighLevelAlarmColumnName].ToString());
            Assert.Equal("-1.5", row[Strings.StLowLevelAlarmColumnName].ToString());
            // LoadPatientInfo splits the stored PANI value on spaces and takes parts 0, 2 and 3.
            string[] parts = row[Strings.PaniValueColumnName].ToString().Split(' ');
            // The stored text is systole, slash, diastole, then the average in parentheses, so the
            // parentheses are stripped before comparing.
            Assert.Equal(new[] { "120", "80", "93" }, new[] { parts[0], parts[2], parts[3].Replace("(", string.Empty).Replace(")", string.Empty) });
            Assert.Equal(paniTime, DateTime.Parse(row[Strings.PaniDateTimeColumnName].ToString()));
            Assert.Equal("36.9", row[Strings.TemperatureValueColumnName].ToString());
            Assert.Equal(tempTime, DateTime.Parse(row[Strings.TemperatureDateTimeColumnName].ToString()));

            // Each update filters on the device label, so the other patient must keep its admitted
            // limits and an empty PANI value.
            DataRow untouched = Patient(other);
            Assert.Equal("160", untouched[Strings.BpmHighLevelAlarmColumnName].ToString());
            Assert.True(string.IsNullOrWhiteSpace(untouched[Strings.PaniValueColumnName].ToString()));
        }

        [Fact]
        public void DischargeFreesTheBedAndAnUnknownDeviceChangesNothing()
        {
            Admit(Device, "Ana", "101", "2");
            // An unknown label matches no row, so both statements affect 0 rows instead of
            // failing.
            Assert.Equal(0, Execute(string.Format(SQLStrings.DeletePatient, Quoted("00-13-A2-00-40-12-0001"))));
            Assert.Equal(0, Execute(string.Format(SQLStrings.UpdatePaniValue, Quoted("1 / 2 (3)"), Quoted("00-13-A2-00-40-12-0001"))));

            Assert.Equal(1, Execute(string.Format(SQLStrings.DeletePatient, Quoted(Device))));
            Assert.Null(Patient(Device));
            Assert.False(BusyBed("101", "2"));
        }
    }
}
