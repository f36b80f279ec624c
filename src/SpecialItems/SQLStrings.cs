namespace SpecialItems
{
    /// <summary>
    /// SQL templates for the patients table (see Database/Patients.sql in Helios). Each one is
    /// filled with string.Format in the order its caller passes the values, and every value sits
    /// inside a quoted literal, so text values must have their quotes doubled first.
    /// </summary>
    public static class SQLStrings
    {
        /// <summary>
        /// {0} device label
        /// </summary>
        public const string SelectPatientById = "SELECT * FROM Patients WHERE DeviceId = '{0}'";

        /// <summary>
        /// {0} room, {1} bed
        /// </summary>
        public const string SelectPatientByLocation = "SELECT * FROM Patients WHERE Room = '{0}' AND Bed = '{1}'";

        /// <summary>
        /// {0} device label, {1} name, {2} room, {3} bed, then the BPM, SpO2 and ST limits, each
        /// high before low, {4} to {9}
        /// </summary>
        public const string InsertPatient = "INSERT INTO Patients (DeviceId, PatientName, Room, Bed, BpmHighLevelAlarm, BpmLowLevelAlarm, Spo2HighLevelAlarm, Spo2LowLevelAlarm, StHighLevelAlarm, StLowLevelAlarm) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}')";

        /// <summary>
        /// {0} device label
        /// </summary>
        public const string DeletePatient = "DELETE FROM Patients WHERE DeviceId = '{0}'";

        /// <summary>
        /// {0} room, {1} bed, {2} device label
        /// </summary>
        public const string UpdatePatientLocation = "UPDATE Patients SET Room = '{0}', Bed = '{1}' WHERE DeviceId = '{2}'";

        /// <summary>
        /// The BPM, SpO2 and ST limits, each high before low, {0} to {5}; {6} device label
        /// </summary>
        public const string UpdateAlarmLevels = "UPDATE Patients SET BpmHighLevelAlarm = '{0}', BpmLowLevelAlarm = '{1}', Spo2HighLevelAlarm = '{2}', Spo2LowLevelAlarm = '{3}', StHighLevelAlarm = '{4}', StLowLevelAlarm = '{5}' WHERE DeviceId = '{6}'";

        /// <summary>
        /// {0} value as "systole / diastole (average)", {1} device label
        /// </summary>
        public const string UpdatePaniValue = "UPDATE Patients SET PaniValue = '{0}' WHERE DeviceId = '{1}'";

        /// <summary>
        /// {0} time of the reading, {1} device label
        /// </summary>
        public const string UpdatePaniDateTime = "UPDATE Patients SET PaniDateTime = '{0}' WHERE DeviceId = '{1}'";

        /// <summary>
        /// {0} temperature, {1} device label
        /// </summary>
        public const string UpdateTemperatureValue = "UPDATE Patients SET TemperatureValue = '{0}' WHERE DeviceId = '{1}'";

        /// <summary>
        /// {0} time of the reading, {1} device label
        /// </summary>
        public const string UpdateTemperatureDateTime = "UPDATE Patients SET TemperatureDateTime = '{0}' WHERE DeviceId = '{1}'";
    }
}
