using System;
using System.Linq;

namespace Helios
{
    /// <summary>
    /// Nested structs only group byte constants; each flag is a single bit, so several alarms
    /// combine with bitwise OR and are tested with AND, and None (zero) means no bit set.
    /// </summary>
    public class AlarmCodes
    {
        /// <summary>
        /// Heart sensor alarm byte; all eight bits are used, from LeadsOff at 0x01 to StOutOfRange
        /// at 0x80.
        /// </summary>
        public struct TypeA
        {
            // b0 - No error
            public const byte None = 0x00;

            // b1 - ERR0 - Touch Sensing Electrodes are off
            public const byte LeadsOff = 0x01;

            // b2 - ERR1 - Electric Electrode Activity (Heart Activity) was not detected
            public const byte Asystole = 0x02;

            // b3 - ERR2 - Shock indicated
            public const byte ShockIndicated = 0x04;

            // b4 - ERR3 - Surpassed Normal Range of BPM (Beat Per Miniute)
            public const byte BpmOutOfRange = 0x08;

            // b5 - ERR4 - Signal from CALL button
            public const byte PatientCalling = 0x10;

            // b6 - ERR5 - Low battery
            public const byte LowBattery = 0x20;

            // b7 - ST - Signal bit for ST
            public const byte SignalBitST = 0x40;

            // b8 - Surpassed Normal Range of ST
            public const byte StOutOfRange = 0x80;
        }

        /// <summary>
        /// Blood-oxygen sensor alarm byte; the same bit positions mean different alarms than in
        /// TypeA, so a value must be read against its sensor's struct.
        /// </summary>
        public struct TypeB
        {
            // b0 - No error
            public const byte None = 0x00;

            // b1 - ERR0 - Read Error - Pulse Loss
            public const byte PulseLoss = 0x01;

            // b2 - ERR1 - Read Error - Artifact
            public const byte Artifact = 0x02;

            // b3 - ERR2 - Low signal
            public const byte Spo2LowSignal = 0x04;

            // b4 - ERR3 - Searching signal
            public const byte Spo2SearchingSignal = 0x08;

            // b5 - Long search for signal
            public const byte Spo2LongSearch = 0x10;

            // b6 - Sensor disconnected
            public const byte Spo2DisconectedSensor = 0x20;

            // b7 - Error read finger absence
            public const byte Spo2NoFinger = 0x40;

            // b8 - SPO2 Surpassed Normal Range
            public const byte Spo2OutOfRange = 0x80;
        }

        /// <summary>
        /// ST and SPO2 range alarms sit at 0x20 and 0x40 here, not 0x80 as in TypeA and TypeB, so a
        /// value moving between the two needs its bits remapped.
        /// </summary>
        public struct ToViewer
        {
            // b6 - ST Surpassed Normal Range
            public const byte StOutOfRange = 0x20;

            // b7 - SPO2 Surpassed Normal Range
            public const byte Spo2OutOfRange = 0x40;
        }
    }
}
