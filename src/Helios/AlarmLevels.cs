/*
 * Holds one set of alarm thresholds for heart rate (BPM), SpO2 and ST, along with the default
 * values and the outer limits for each. A new instance starts at the defaults.
 * RestoreDefaultValues puts all six thresholds back to them. Each setter stores the value it is
 * given unchanged.
 */
namespace Helios
{
    /// <summary>
    /// Representa os níveis de alarme.
    /// </summary>
    public class AlarmLevels
    {
        public const int DefaultHighLevelBpm = 160;
        public const int DefaultLowLevelBpm = 40;
        public const int DefaultHighLevelSPO2 = 100;
        public const int DefaultLowLevelSPO2 = 85;
        /// <summary>
        /// The ST defaults sit at the outer ST limits: the default high value of 20 equals
        /// MaximumHighST, and the default low value of -20 equals MinimumLowST.
        /// </summary>
        public const double DefaultHighLevelST = 20f;
        public const double DefaultLowLevelST = -20f;

        public const int MaximumBPM = 300;
        public const int MinimumBPM = 0;

        public const byte MaximumSPO2 = 100;
        public const byte MinimumSPO2 = 0;

        /// <summary>
        /// The ST high limit may range from 0.1 to 20 and the low limit from -20 to -0.1, so zero
        /// falls outside both ranges.
        /// </summary>
        public const double MaximumHighST = 20f;
        public const double MinimumHighST = 0.1;

        public const double MaximumLowST = -0.1;
        public const double MinimumLowST = -20f;

        public int LowBPM
        {
            get { return this.lowBpm; }
            set { this.lowBpm = value; }
        }

        public int HighBPM
        {
            get { return this.highBpm; }
            set { this.highBpm = value; }
        }

        public byte LowSPO2
        {
            get { return this.lowSpo2; }
            set { this.lowSpo2 = value; }
        }

        public byte HighSPO2
        {
            get { return this.highSpo2; }
            set { this.highSpo2 = value; }
        }

        public double LowST
        {
            get { return this.lowSt; }
            set { this.lowSt = value; }
        }

        public double HighST
        {
            get { return this.highSt; }
            set { this.highSt = value; }
        }

        /// <summary>
        /// Writes the six fields directly from the default constants, the same values the field
        /// initializers set.
        /// </summary>
        public void RestoreDefaultValues()
        {
            this.lowBpm = AlarmLevels.DefaultLowLevelBpm;
            this.highBpm = AlarmLevels.DefaultHighLevelBpm;
            this.lowSpo2 = AlarmLevels.DefaultLowLevelSPO2;
            this.highSpo2 = AlarmLevels.DefaultHighLevelSPO2;
            this.lowSt = AlarmLevels.DefaultLowLevelST;
            this.highSt = AlarmLevels.DefaultHighLevelST;
        }

        private int lowBpm = AlarmLevels.DefaultLowLevelBpm;
        private int highBpm = AlarmLevels.DefaultHighLevelBpm;
        private byte lowSpo2 = AlarmLevels.DefaultLowLevelSPO2;
        private byte highSpo2 = AlarmLevels.DefaultHighLevelSPO2;
        private double lowSt = AlarmLevels.DefaultLowLevelST;
        private double highSt = AlarmLevels.DefaultHighLevelST;
    }
}
