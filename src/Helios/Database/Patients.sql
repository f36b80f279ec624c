CREATE TABLE Patients (
    DeviceId TEXT(50) NOT NULL CONSTRAINT PK_Patients PRIMARY KEY,
    PatientName TEXT(100),
    Room TEXT(50),
    Bed TEXT(50),
    BpmHighLevelAlarm TEXT(50),
    BpmLowLevelAlarm TEXT(50),
    Spo2HighLevelAlarm TEXT(50),
    Spo2LowLevelAlarm TEXT(50),
    StHighLevelAlarm TEXT(50),
    StLowLevelAlarm TEXT(50),
    PaniValue TEXT(50),
    PaniDateTime TEXT(50),
    TemperatureValue TEXT(50),
    TemperatureDateTime TEXT(50)
)
