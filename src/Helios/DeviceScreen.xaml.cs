/*
 * Shows one bedside device as a WPF panel. Each received frame goes through DeviceData into the
 * displayed vital signs. A one-second timer runs CheckAlarms, which turns the raw alarm bytes into
 * ranked alarm states, background colours and a queue of messages. BuildConfiguration packs the
 * selected curve, monitoring switches and alarm limits into an outgoing frame, and callers poll
 * read-and-clear flags such as ConfigurationsChanged, ShowCurve and HasLostPackage to decide when
 * to send it. Admission, discharge, location and limits are stored in a database keyed by the
 * formatted device id, and PropertyChanged announces location and curve changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Helios.Resources;
using SpecialItems;

namespace Helios
{
    public partial class DeviceScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Tick counts for the DispatcherTimer intervals set in the constructor: one minute for
        /// dIITimer and one second for alarmsTimer.
        /// </summary>
        private const long OneMinuteTicks = 1 * TimeSpan.TicksPerMinute;
        private const long OneSecondTicks = 1 * TimeSpan.TicksPerSecond;
        
        #region === Public Events ===
        /// <summary>
        /// Raised with PropertiesNames.Location after an admission, a discharge or a saved room/bed
        /// change, and with PropertiesNames.Curve when ReturnToDII resets the curve.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region === Public Variables ===
        /// <summary>
        /// Blood pressure readings are kept as text. LoadPatientInfo splits them out of the stored
        /// PANI value, RestoreDefaultValues empties them, and UpdatePaniValue writes them back
        /// through Strings.PaniValueFormat.
        /// </summary>
        public string Systole { get { return systole; } set { systole = value; } }
        /// <summary>
        /// Getter and Setter of diastole = DIASTOLE
        /// </summary>
        public string Diastole { get { return diastole; } set { diastole = value; } }
        /// <summary>
        /// Getter and Setter of average PANI value = INSTANTANEOUS BLOOD PRESSURE AVERAGE
        /// </summary>
        public string Average { get { return average; } set { average = value; } }
        /// <summary>
        /// Getter and Setter of temperature
        /// </summary>
        public string Temperature { get { return temperature; } set { temperature = value; } }
        /// <summary>
        /// Getter and Setter of temperature datetime
        /// </summary>
        public DateTime TempDateTime { get { return tempDateTime; } set { tempDateTime = value; } }
        /// <summary>
        /// Getter and Setter of pani datetime
        /// </summary>
        public DateTime PaniDateTime { get { return paniDateTime; } set { paniDateTime = value; } }
        /// <summary>
        /// Getter cpu firmware version
        /// </summary>
        public IMVersion CpuVersion { get { return cpuVersion; } }
        /// <summary>
        /// Getter and Setter of active curve: a CurveCode, DII by default
        /// </summary>
        public byte Curve { 
            get { return curve; }
            set {
                // Every assignment marks the configuration for sending, even one that repeats the
                // current curve, so the device is told the selection again.
                this.curve = value;
                this.configsChanged = true;
                // The DII timer runs only while a curve other than DII is selected and ECG is
                // monitored. After one minute, ReturnToDII sets the curve back to DII.
                if (!value.Equals(CurveCode.DII) && Convert.ToBoolean(monitoring & MonitoringFlags.ECG)) dIITimer.Start();
                else dIITimer.Stop();
            }
        }
        /// <summary>
        /// Getter the patient name
        /// </summary>
        public string PatientName { get { return patientName; } }
        /// <summary>
        /// Getter the room
        /// </summary>	
        public string Room { get { return room; } }
        /// <summary>
        /// Getter the bed
        /// </summary>	
        public string Bed { get { return bed; } }
        /// <summary>
        /// Getter the battery level
        /// </summary>
        public byte Battery { get { return battery; } }
        /// <summary>
        /// Getter heart rate	
        /// </summary>
        public int BPM { get { return bpm; } }
        /// <summary>
        /// Getter oximetry
        /// </summary>
        public byte SPO2 { get { return spo2; } }
        /// <summary>
        /// Getter ST value	
        /// </summary>
        public double ST { get { return st; } }
        /// <summary>
        /// Getter the first byte of alarm 
        /// </summary>
        public byte AlarmTypeA { get { return alarmTypeA; } }
        /// <summary>
        /// Getter of alarmTypeA byte to send to the viewer
        /// </summary>
        public byte AlarmTypeAToViewer { 
            get { 
                // Only raw bits 0x02, 0x04 and 0x10 are passed on. Bits 0x01, 0x08, 0x20 and 0x40
                // are then set from the states worked out in CheckAlarms, so monitoring switches and
                // the suppression rules reach the viewer.
                byte value = (byte)(alarmTypeA & 0x16);

                if (leadsOff) value |= AlarmCodes.TypeA.LeadsOff;
                if (bpmRangeAlarm) value |= AlarmCodes.TypeA.BpmOutOfRange;
                if (spo2RangeAlarm) value |= AlarmCodes.ToViewer.Spo2OutOfRange;
                if (stRangeAlarm) value |= AlarmCodes.ToViewer.StOutOfRange;

                // The top bit is forced on, so every alarm byte sent to the viewer is at least
                // 0x80 and never zero; AlarmTypeBToViewer does the same for the second byte.
                value |= 0x80;

                return value;
            } 
        }
        /// <summary>
        /// Getter the second byte of alarm
        /// </summary>
        public byte AlarmTypeB { get { return alarmTypeB; } }
        /// <summary>
        /// Getter the second byte of alarm to send to the viewer
        /// </summary>
        public byte AlarmTypeBToViewer { get { return (byte)(alarmTypeB | 0x80); } }
        /// <summary>
        /// Getter of id
        /// </summary>
        public ulong ID { get { return id; } }
        /// <summary>
        /// Getter of update time
        /// </summary>
        public DateTime UpdateTime { get { return updateTime; } }
        /// <summary>
        /// Getter and Setter of monitoring = 1 if ECG is being monitored; 2 if SPO2 is being monitored; 4 if BPM is being monitored. 
        /// </summary>
        public byte Monitoring { 
            get { return monitoring; } 
            set {
                // Only a real change recomputes opacity and the DII timer and marks the
                // configuration dirty. Assigning the mask that is already set does nothing.
                if (!value.Equals(monitoring))
                {
                    this.monitoring = value;

                    bool bbMonitorECG = Convert.ToBoolean(monitoring & MonitoringFlags.ECG);
                    bool bbMonitorSPO2 = Convert.ToBoolean(monitoring & MonitoringFlags.OXI);
                    bool bbMonitorBPM = Convert.ToBoolean(monitoring & MonitoringFlags.BPM);
                    bool bbMonitorST = Convert.ToBoolean(monitoring & MonitoringFlags.ST);
                    bool bbMonitorSpo2Oximetry = Convert.ToBoolean(monitoring & MonitoringFlags.SPO2);

                    if (bbMonitorECG)
                    {
                        // Turning ECG back on resumes the DII countdown if a non-DII curve is
                        // still selected. The IsEnabled check avoids calling Start on a timer that
                        // is already running.
                        if (!curve.Equals(CurveCode.DII) && !dIITimer.IsEnabled) dIITimer.Start();
                        // ST text returns to full opacity only when the ST flag is also set.
                        // Without ECG it is dimmed below, whatever the ST flag says.
                        if (bbMonitorST) this.tbSt.Opacity = 1;
                    }
                    else
                    {
                        this.tbSt.Opacity = 0.5;
                        if (dIITimer.IsEnabled) dIITimer.Stop();
                    }

                    if (bbMonitorSPO2)
                    {
                        // With oximetry on, the SPO2 text is brought back only if the SPO2 reading
                        // flag is also set; otherwise its opacity is left as it was.
                        if (bbMonitorSpo2Oximetry) this.tbSpo2.Opacity = 1;
                    }
                    else this.tbSpo2.Opacity = 0.5;

                    this.configsChanged = true;
                }
            } 
        }
        /// <summary>
        /// Getter and Setter of the synchronization instant with the viewer
        /// </summary>
        public DateTime SyncTime { 
            get { return syncTime; } 
            set {
                // Setting the sync instant ends the synchronizing state that
                // BuildConfiguration(true) started. Until the first assignment, syncTime stays
                // DateTime.MaxValue.
                this.syncTime = value;
                synchronizing = false;
            } 
        }
        /// <summary>
        /// Getter and Setter of the curve points
        /// </summary>
        public Queue<byte> Points { get { return points; } set { points = value; } }
        /// <summary>
        /// Getter running time average of the update module
        /// </summary>
        public double TimeBetweenUpdates { get { return timeBetweenUpdates; } }
        #endregion
        #region === Private Variables ===
        /// <summary>
        /// Heart rate
        /// </summary>
        private int bpm;
        /// <summary>
        /// Oximetry
        /// </summary>
        private byte spo2;
        /// <summary>
        /// ST value
        /// </summary>
        private double st;
        /// <summary>
        /// First byte of alarm
        /// </summary>
        private byte alarmTypeA;
        /// <summary>
        /// Second byte of alarm
        /// </summary>
        private byte alarmTypeB;
        /// <summary>
        /// Device id
        /// </summary>
        private ulong id;
        /// <summary>
        /// Battery level
        /// </summary>
        private byte battery;
        /// <summary>
        /// Instant of the last received data
        /// </summary>
        private DateTime updateTime;
        /// <summary>
        /// True if the device asked to turn off
        /// </summary>
        private bool askedToTurnOff;
        /// <summary>
        /// Alarm states
        /// </summary>
        private bool bpmRangeAlarm;
        /// <summary>
        /// These states are recomputed once a second by CheckAlarms from alarmTypeA, alarmTypeB and
        /// the monitoring mask. DeviceData and AlarmTypeAToViewer read them, so they can lag the
        /// newest frame by up to one timer tick.
        /// </summary>
        private bool spo2RangeAlarm;
        private bool stRangeAlarm;
        private bool typeATechAlarm;
        private bool typeAPhysAlarm;
        private bool typeBTechAlarm;
        private bool typeBPhysAlarm;
        private bool nurseCalling;
        private bool leadsOff;
        /// <summary>
        /// Cpu firmware version
        /// </summary>
        private IMVersion cpuVersion;
        /// <summary>
        /// True if a package was lost since the last update
        /// </summary>
        private bool hasLostPackage;
        /// <summary>
        /// True if the configurations must be sent to the device
        /// </summary>
        private bool configsChanged;
        /// <summary>
        /// True if room or bed were edited
        /// </summary>
        private bool locationChanged;
        /// <summary>
        /// True if the device is synchronized
        /// </summary>
        private bool synchronized;
        /// <summary>
        /// True while the synchronization is running
        /// </summary>
        private bool synchronizing;
        /// <summary>
        /// Time between the last two updates
        /// </summary>
        private double timeBetweenUpdates;
        /// <summary>
        /// True if the curve was asked to be shown
        /// </summary>
        private bool showCurve;
        /// <summary>
        /// True until the device confirms the configurations
        /// </summary>
        private bool haveToSendConfigs;
        /// <summary>
        /// True if the device is turning off
        /// </summary>
        private bool isTurningOff;
        /// <summary>
        /// True if the pulse modulation sound is enabled
        /// </summary>
        private bool pmsMonitoringEnabled;
        /// <summary>
        /// Selected curve to be visualized
        /// </summary>
        private byte curve = CurveCode.DII;
                /// <summary>
        /// Patient's name
        /// </summary>
        private string patientName = string.Empty;
        /// <summary>
        /// Bed number
        /// </summary>
        private string bed = Strings.InitialValue;
        /// <summary>
        /// Room number
        /// </summary>
        private string room = Strings.InitialValue;
        /// <summary>
        /// Lower and upper alarm levels of the BPM, SPO2 and ST
        /// </summary>
        private AlarmLevels alarmLevels = new AlarmLevels();
        /// <summary>
        /// List of alarms to be displayed
        /// </summary>
        private List<string> alarmMessage = new List<string>();
        /// <summary>
        /// Indication of what should be monitored: 0x01 = ECG, 0x02 = SPO2, 0x04 = BPM, 0x08 = ST and 0x10 = Spo2 oximetry
        /// </summary>
        private byte monitoring = 0x1F;
        /// <summary>
        /// Systole value = INSTANTANEOUS BLOOD PRESSURE
        /// </summary>
        private string systole = string.Empty;
        /// <summary>
        /// Diastole value = DIASTOLE
        /// </summary>
        private string diastole = string.Empty;
        /// <summary>
        /// Average value = INSTANTANEOUS BLOOD PRESSURE AVERAGE
        /// </summary>
        private string average = string.Empty;
        /// <summary>
        /// Temperature on device screen	
        /// </summary>
        private string temperature = string.Empty;
        /// <summary>
        /// Temperature datetime
        /// </summary>
        private DateTime tempDateTime = DateTime.MinValue;
        /// <summary>
        /// Pani datetime
        /// </summary>
        private DateTime paniDateTime = DateTime.MinValue;
        /// <summary>
        /// Synchronization time with the viewer
        /// </summary>
        private DateTime syncTime = DateTime.MaxValue;
        /// <summary>
        /// Points of the selected curve to be plotted in the viewer
        /// </summary>
        private Queue<byte> points = new Queue<byte>(Constants.PointsQueueCapacity);
        /// <summary>
        /// True if the alarm bell sond is enabled in physiological alarms
        /// </summary>
        private bool physSoundAlarmEnabled = true;        
        /// <summary>
        /// True if the alarm bell sond is enabled in technical alarms
        /// </summary>
        private bool techSoundAlarmEnabled = true;
        /// <summary>
        /// Timer to check the alarms 
        /// </summary>
        private DispatcherTimer alarmsTimer = new DispatcherTimer();
        /// <summary>
        /// Timer to return to DII curve
        /// </summary>
        private DispatcherTimer dIITimer = new DispatcherTimer();
        #endregion
        #region === Constructor ===
        /// <summary>
        /// Screen constructor
        /// </summary>
        /// <param name="data"></param>
        public DeviceScreen(byte[] data)
        {
            // Builds the XAML controls. DeviceData, RestoreDefaultValues and LoadPatientInfo all
            // write to these controls, so this call must come first.
            this.InitializeComponent();
            // The id is read high byte first from bytes 4 to 11 of the first frame. For example,
            // bytes 11 22 33 44 55 66 77 88 give 0x1122334455667788.
            this.id = (ulong)data[4] << 56 | 
                    (ulong)data[5] << 48 | 
                    (ulong)data[6] << 40 | 
                    (ulong)data[7] << 32 | 
                    (ulong)data[8] << 24 | 
                    (ulong)data[9] << 16 | 
                    (ulong)data[10] << 8 | 
                    data[11];

            // The first frame is parsed while updateTime is still DateTime.MinValue. The gap
            // therefore exceeds 10 s, and timeBetweenUpdates starts at
            // Constants.CompleteAcquisitionTime. Parsing uses the default monitoring mask 0x1F,
            // with leadsOff and typeBTechAlarm still false.
            this.DeviceData(data);
            // RestoreDefaultValues writes the formatted id into deviceID. LoadPatientInfo then
            // uses that text as the database key, so the two calls must stay in this order.
            this.RestoreDefaultValues();
            // LoadPatientInfo returns true whenever the query ran, whether or not a row was found.
            // The limits are then read back from the entry boxes, which hold either the stored
            // values or the defaults written just before.
            if (this.LoadPatientInfo())
            {
                this.alarmLevels.HighBPM = Convert.ToInt32(bpmMaxEntry.Text);
                this.alarmLevels.LowBPM = Convert.ToInt32(bpmMinEntry.Text);
                this.alarmLevels.HighSPO2 = Convert.ToByte(spo2MaxEntry.Text);
                this.alarmLevels.LowSPO2 = Convert.ToByte(spo2MinEntry.Text);
                this.alarmLevels.HighST = Convert.ToDouble(stMaxEntry.Text);
                this.alarmLevels.LowST = Convert.ToDouble(stMinEntry.Text);

                // configsChanged asks for an immediate send. haveToSendConfigs makes DeviceData
                // raise configsChanged again on every frame until one carries the Ack bit.
                this.configsChanged = true;
                this.haveToSendConfigs = true;
            }

            // CheckAlarms runs every second for as long as the control lives, deriving alarm
            // states and colours from the latest alarm bytes.
            this.alarmsTimer.Interval = new TimeSpan(OneSecondTicks);
            this.alarmsTimer.Tick += new EventHandler(CheckAlarms);
            this.alarmsTimer.Start();

            // dIITimer is configured here but not started. The Curve and Monitoring setters start
            // it when a non-DII curve is selected while ECG is on.
            this.dIITimer.Interval = new TimeSpan(OneMinuteTicks);
            this.dIITimer.Tick += new EventHandler(ReturnToDII);

            // Marks the frame just parsed as the latest reception. IsInactive and HasLostPackage
            // measure elapsed time from this value.
            this.updateTime = DateTime.Now;

            // Clears any room/bed change flag raised while the boxes were filled above, so
            // start-up does not offer to save a location.
            this.locationChanged = false;
        }
        #endregion

        #region === Public Functions ===
        /// <summary>
        /// Monitoring data updating
        /// </summary>
        /// <param name="data"></param>
        public void DeviceData(byte[] data)
        {
            // Frame layout read here: 16 to 18 firmware version, 21 and 22 heart rate (high byte
            // first), 23 SPO2, 24 ST magnitude in tenths, 25 battery, 26 and 27 the two alarm
            // bytes, 28 the curve in the low nibble plus command bits.
            this.cpuVersion.Msb = data[16];
            this.cpuVersion.Lsb = data[17];
            this.cpuVersion.Revision = data[18];

            // Example: data[21] = 0x00 and data[22] = 0x48 give 72.
            this.bpm = data[21] << 8 | data[22];
            this.spo2 = data[23];
            this.battery = data[25];
            // ST arrives as an unsigned magnitude in tenths. For example, 15 gives 1.5 here, and
            // the sign is applied below.
            this.st = data[24] / 10f;
            // With ECG off, only bits 0x08, 0x10, 0x20 and 0x40 of the first alarm byte are kept,
            // so the other bits never reach CheckAlarms. With oximetry off, the second alarm byte
            // is cleared entirely.
            if (Convert.ToBoolean(monitoring & MonitoringFlags.ECG)) this.alarmTypeA = data[26];
            else this.alarmTypeA = (byte)(data[26] & 0x78);
            if (Convert.ToBoolean(monitoring & MonitoringFlags.OXI)) this.alarmTypeB = data[27];
            else this.alarmTypeB = 0x00;
            // A clear SignalBitST makes the reading negative, e.g. 1.5 becomes -1.5. The bit is
            // tested on alarmTypeA after the masking above.
            if ((this.alarmTypeA & AlarmCodes.TypeA.SignalBitST).Equals(0x00)) this.st *= -1.0;

            // The low nibble of byte 28 is the curve the device reports. If it differs from the
            // selected curve, the configuration is marked to be resent.
            if (this.curve != (byte)(data[28] & 0x0F)) this.configsChanged = true;
            this.synchronized = Convert.ToBoolean(data[28] & DeviceCommands.Sync);
            // An unsynchronized device keeps configsChanged raised on every frame, so the caller
            // keeps sending until the Sync bit comes back.
            if (!this.synchronized) this.configsChanged = true;
            // Reflects the latest frame's TurnOff bit. BuildConfiguration clears it when it
            // answers with the TurnOff command.
            this.askedToTurnOff = Convert.ToBoolean(data[28] & DeviceCommands.TurnOff);
            // Without Ack, the configuration is resent while haveToSendConfigs is pending. An Ack
            // clears the pending state, so later frames without Ack no longer force a resend.
            if (!Convert.ToBoolean(data[28] & DeviceCommands.Ack))
            {
                if (this.haveToSendConfigs) this.configsChanged = true;
            }
            else this.haveToSendConfigs = false;

            // Gaps over 10 s (the same threshold IsInactive uses) are replaced by
            // Constants.CompleteAcquisitionTime; shorter gaps are kept as measured, e.g. frames
            // 250 ms apart give 250. This must be computed before updateTime is overwritten.
            if (DateTime.Now.Subtract(this.updateTime).TotalMilliseconds > 10000) this.timeBetweenUpdates = Constants.CompleteAcquisitionTime;
            else this.timeBetweenUpdates = DateTime.Now.Subtract(this.updateTime).TotalMilliseconds;
            this.updateTime = DateTime.Now;
            // A new frame ends any lost-package state, so HasLostPackage can report the next
            // timeout once.
            this.hasLostPackage = false;

            // BPM is shown when BPM is monitored and at least one source is usable: ECG on without
            // leads off, or oximetry on without an SPO2 technical alarm. leadsOff and
            // typeBTechAlarm come from the last CheckAlarms tick.
            if (Convert.ToBoolean(this.monitoring & MonitoringFlags.BPM) && 
                ((!this.leadsOff && Convert.ToBoolean(this.monitoring & MonitoringFlags.ECG)) || 
                ((!this.typeBTechAlarm && Convert.ToBoolean(this.monitoring & MonitoringFlags.OXI))))) 
                this.tbBpm.Text = this.bpm.ToString();
            else
            {
                // A hidden value is also zeroed, so the BPM, ST and SPO2 getters report 0 instead
                // of a reading that is not displayed.
                this.bpm = 0;
                this.tbBpm.Text = "---";
            }
            // ST needs ECG, the ST flag and no leads off. SPO2 below needs oximetry, the SPO2 flag
            // and no SPO2 technical alarm. F1 prints one decimal, e.g. -1.5.
            if (!this.leadsOff && Convert.ToBoolean(this.monitoring & MonitoringFlags.ECG) && Convert.ToBoolean(this.monitoring & MonitoringFlags.ST)) this.tbSt.Text = this.st.ToString("F1");
            else
            {
                this.st = 0;
                this.tbSt.Text = "---";
            }
            if (!this.typeBTechAlarm && Convert.ToBoolean(this.monitoring & MonitoringFlags.OXI) && Convert.ToBoolean(this.monitoring & MonitoringFlags.SPO2)) this.tbSpo2.Text = string.Format("{0}%", this.spo2);
            else
            {
                this.spo2 = 0;
                this.tbSpo2.Text = "---";
            }
            // Battery is always shown, whatever the monitoring mask.
            this.tbBattery.Text = string.Format("{0}%", this.battery);
        }
        /// <summary>
        /// Configurations data to be sent to the device
        /// </summary>
        /// <returns>Data set to be sent to the device</returns>
        public byte[] BuildConfiguration(bool sync)
        {
            // The frame has 34 bytes: the start delimiter, a two-byte length holding 30, the 30
            // bytes from index 3 to 32, and a checksum in the last byte (1 + 2 + 30 + 1 = 34).
            byte[] dataFrame = new byte[34];
            // BitConverter returns the id in machine byte order. On a little-endian machine,
            // tempId[7] is the most significant byte, so bytes 5 to 12 carry the id high byte
            // first, in the same order the constructor read it.
            byte[] tempId = BitConverter.GetBytes(this.id);
            dataFrame[0] = ZigBee.StartDelimiter;
            dataFrame[1] = 0x00;
            dataFrame[2] = 0x1E;
            dataFrame[3] = 0x10;

            dataFrame[4] = 0x00;
            dataFrame[5] = tempId[7];
            dataFrame[6] = tempId[6];
            dataFrame[7] = tempId[5];
            dataFrame[8] = tempId[4];
            dataFrame[9] = tempId[3];
            dataFrame[10] = tempId[2];
            dataFrame[11] = tempId[1];
            dataFrame[12] = tempId[0];

            dataFrame[13] = 0xFF;
            dataFrame[14] = 0xFE;

            dataFrame[15] = 0x00;
            dataFrame[16] = 0x00;

            dataFrame[17] = ZigBee.HeliosDeviceID;
            dataFrame[18] = 0x69;
            dataFrame[19] = 0x6E;
            dataFrame[20] = 0x73;
            dataFrame[21] = 0x00;

            // Byte 22 starts as the curve code, and command bits are ORed into it. DeviceData
            // compares only the low nibble of the device's reply with curve.
            dataFrame[22] = this.curve;
            // A sync request sets synchronizing, which stays true until the SyncTime setter is
            // called.
            if (sync)
            {
                dataFrame[22] |= DeviceCommands.Sync;
                this.synchronizing = true;
            }
            // A pending turn-off request is answered once: the request flag is consumed, and
            // isTurningOff is set for IsTurningOff to report.
            if (this.askedToTurnOff)
            {
                dataFrame[22] |= DeviceCommands.TurnOff;
                this.isTurningOff = true;
                this.askedToTurnOff = false;
            }

            // Byte 23 carries the ECG, oximetry and pulse modulation sound switches plus the
            // lost-package request. A new array starts it at zero.
            bool bbMonitorECG = Convert.ToBoolean(this.monitoring & MonitoringFlags.ECG);
            bool bbMonitorSPO2 = Convert.ToBoolean(this.monitoring & MonitoringFlags.OXI);
            bool bbMonitorBPM = Convert.ToBoolean(this.monitoring & MonitoringFlags.BPM);
            bool bbMonitorST = Convert.ToBoolean(this.monitoring & MonitoringFlags.ST);
            bool bbMonitorSpo2Oximetry = Convert.ToBoolean(this.monitoring & MonitoringFlags.SPO2);
            //last remaining bit: PMS (pulse modulation sound)
            if (bbMonitorECG) dataFrame[23] |= DeviceCommands.EnableEcgMonitoring;
            else dataFrame[23] &= DeviceCommands.DisableEcgMonitoring;
            if (bbMonitorSPO2) dataFrame[23] |= DeviceCommands.EnableOxiMonitoring;
            else dataFrame[23] &= DeviceCommands.DisableOxiMonitoring;
            // Set after HasLostPackage has reported a timeout and no frame has arrived since,
            // asking the device for the missing data.
            if (this.hasLostPackage) dataFrame[23] |= DeviceCommands.AskForLostPackage;
            if (this.pmsMonitoringEnabled) dataFrame[23] |= DeviceCommands.EnablePmsMonitoring;
            else dataFrame[23] &= DeviceCommands.DisablePmsMonitoring;

            // ST limits are sent as positive tenths: LowST -1.5 gives 15 and HighST 2.0 gives 20.
            // When ECG or ST is off, both bytes are 200.
            dataFrame[24] = bbMonitorECG && bbMonitorST ? (byte)(this.alarmLevels.LowST * -10) : (byte)200;
            dataFrame[25] = bbMonitorECG && bbMonitorST ? (byte)(this.alarmLevels.HighST * 10) : (byte)200;

            // BPM limits are split low byte first: HighBPM 180 gives 180 and 0, and 300 gives 44
            // and 1. The fixed 44 and 1 sent when BPM is off decode to 300 by the same layout,
            // with 0 and 0 for the low limit.
            dataFrame[26] = bbMonitorBPM ? (byte)(this.alarmLevels.HighBPM & 0xFF) : (byte)44;
            dataFrame[27] = bbMonitorBPM ? (byte)((this.alarmLevels.HighBPM >> 8) & 0xFF) : (byte)1;
            dataFrame[28] = bbMonitorBPM ? (byte)(this.alarmLevels.LowBPM & 0xFF) : (byte)0;
            dataFrame[29] = bbMonitorBPM ? (byte)((this.alarmLevels.LowBPM >> 8) & 0xFF) : (byte)0;
            // SPO2 limits require both oximetry and the SPO2 flag; otherwise the full
            // AlarmLevels.MinimumSPO2 to MaximumSPO2 range is sent. Byte 32 stays zero, and byte
            // 33 receives the checksum.
            dataFrame[30] = bbMonitorSPO2 && bbMonitorSpo2Oximetry ? this.alarmLevels.LowSPO2 : AlarmLevels.MinimumSPO2;
            dataFrame[31] = bbMonitorSPO2 && bbMonitorSpo2Oximetry ? this.alarmLevels.HighSPO2 : AlarmLevels.MaximumSPO2;

            // From byte 18 on, any byte equal to the start delimiter is sent one higher, so that
            // value never appears there. The value itself changes, e.g. a limit equal to the
            // delimiter arrives one greater. This runs before the checksum, so the checksum covers
            // the adjusted bytes.
            for (int i = 18; i < dataFrame.Length; i++)
            {
                if (dataFrame[i].Equals(ZigBee.StartDelimiter)) dataFrame[i]++;
            }

            // The checksum covers bytes 3 to 33; byte 33 is still zero at this point. It is 0xFF
            // minus the low byte of the sum, e.g. a sum of 0x1234 gives 0xFF - 0x34 = 0xCB. Bytes
            // 3 onward, checksum included, then sum to a low byte of 0xFF.
            int iCheckSum = 0x00;
            for (int i = 3; i < dataFrame.Length; i++)
            {
                iCheckSum += dataFrame[i];
            }
            iCheckSum = 0xFF - (iCheckSum & 0xFF);
            dataFrame[dataFrame.Length - 1] = (byte)iCheckSum;

            return dataFrame;
        }
        /// <summary>
        /// Indicates if the device is synchronized
        /// </summary>
        /// <returns>true if it is synchronized, false otherwise</returns>
        public bool IsSynchronized()
        {
            return this.synchronized;
        }
        /// <summary>
        /// Indicates if the device is on synchronization process
        /// </summary>
        /// <returns>true if the synchronization process is running and false otherwise</returns>
        public bool IsSynchronizing()
        {
            return this.synchronizing;
        }
        /// <summary>
        /// Indicates if the device is on turning off process
        /// </summary>
        /// <returns>true if the device is turning off and false otherwise</returns>
        public bool IsTurningOff()
        {
            return this.isTurningOff;
        }
        /// <summary>
        /// Indicates if the device wants to turn off
        /// </summary>
        /// <returns>true if the device wants to turn off and false otherwise</returns>
        public bool HasAskedToTurnOff()
        {
            return this.askedToTurnOff;
        }
        /// <summary>
        /// Indicates if the device gave a package 10s ago and now no longer responds for the last package
        /// </summary>
        /// <returns>true if the device is inactive and false otherwise</returns>
        public bool IsInactive()
        {
            // 10 s without DeviceData counts as inactive. CheckAlarms then dims the panel and
            // clears synchronized, and both alarm getters report false.
            return DateTime.Now.Subtract(this.updateTime).TotalMilliseconds > 10000;
        }
        /// <summary>
        /// Getter of show curve boolean
        /// </summary>
        /// <returns>boolean to show curve or not</returns>
        public bool ShowCurve()
        {
            // Read-and-clear: a click on showGraphBtn is reported to one caller only, and later
            // calls return false until the next click.
            bool aux = this.showCurve;
            this.showCurve = false;
            return aux;
        }
        /// <summary>
        /// Getter technical alarms
        /// </summary>
        /// <returns>true if a technical alarm is on</returns>
        public bool IsAlarmingTechnical()
        {
            // Covers technical alarms from either alarm byte, but reports nothing while the device
            // is inactive.
            return (this.typeATechAlarm || this.typeBTechAlarm) && !IsInactive();
        }
        /// <summary>
        /// Getter physiological alarms
        /// </summary>
        /// <returns>true if a physiological alarm is on</returns>
        public bool IsAlarmingPhysiological()
        {
            // A nurse call counts as physiological here, matching the red background CheckAlarms
            // uses for it.
            return (this.bpmRangeAlarm || this.typeAPhysAlarm || this.typeBPhysAlarm || this.nurseCalling) && !IsInactive();
        }
        /// <summary>
        /// Checks if the device has lost a package since the last time
        /// </summary>
        /// <returns>true if a package was lost and false otherwise</returns>
        public bool HasLostPackage()
        {
            // Only a synchronized device can lose a package. Once more than
            // Constants.CurveReceptionTimeOut ms pass without a frame, this returns true once and
            // sets hasLostPackage. BuildConfiguration turns that into the AskForLostPackage bit,
            // and DeviceData clears it on the next frame.
            if (this.synchronized)
            {
                if (DateTime.Now.Subtract(this.updateTime).TotalMilliseconds > Constants.CurveReceptionTimeOut && !this.hasLostPackage)
                {
                    this.hasLostPackage = true;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks if the configuration changed
        /// </summary>
        /// <returns>true if there was a configuration change and false otherwise</returns>
        public bool ConfigurationsChanged()
        {
            // Read-and-clear: each batch of changes is reported once. DeviceData, the setters and
            // the handlers raise the flag again whenever something new must be sent.
            bool aux = this.configsChanged;
            this.configsChanged = false;
            return aux;
        }
		/// <summary>
        /// Checks if alarm bell sound is enabled in technical alarms
        /// </summary>
        /// <returns>true if alarm bell sound is enabled. false otherwise</returns>
		public bool IsTechAlarmSoundEnabled()
		{
			// Both sound flags are recomputed in alarmBellSound_Click from the mute overlays; they
			// start enabled.
			return this.techSoundAlarmEnabled;
		}
        /// <summary>
        /// Checks if alarm bell sound is enabled in physiological alarms
        /// </summary>
        /// <returns>true if alarm bell sound is enabled. false otherwise</returns>
		public bool IsPhysAlarmSoundEnabled()
		{
			return this.physSoundAlarmEnabled;
		}
        /// <summary>
        /// Updates the status message in RealTimeAlarms
        /// </summary>
        public void UpdateStatusMessage()
        {
            // Shows the oldest queued message and drops it from the queue. CheckAlarms re-adds any
            // alarm still active on its next tick, so repeated calls cycle through the active
            // alarms. The queue never holds duplicates, so Remove deletes the entry at index 0. An
            // empty queue blanks the text.
            if (alarmMessage.Count > 0)
            {
                tbAlarmMessage.Text = alarmMessage[0];
                alarmMessage.Remove(tbAlarmMessage.Text);
            }
            else tbAlarmMessage.Text = string.Empty;
        }
        #endregion

        #region === Private Functions ===
        /// <summary>
        /// Only delegates, so Enter in the name box (tBox_KeyDown) goes through the same admission
        /// path as the button.
        /// </summary>
        public void admitBtn_Click(object sender, RoutedEventArgs e)
        {
            AdmitPatient();
        }
        /// <summary>
        /// Runs its checks in order: bed free for the typed room and bed, non-blank name, room and
        /// bed changed from Strings.InitialValue, then the insert. Each failure shows its own
        /// message and stores nothing. BusyBed is queried before the name is even looked at.
        /// </summary>
        private void AdmitPatient()
        {
            // if the bed is free => admit normally
            if (!BusyBed())
            {
                // checks if a name was inserted
                if (!string.IsNullOrWhiteSpace(this.tbName.Text))
                {
                    // checks if doctor selected room and bed for the new patient
                    if (!this.tbBed.Text.Equals(Strings.InitialValue) && !this.tbRoom.Text.Equals(Strings.InitialValue))
                    {
                        // admitted to the database
                        if (this.InsertPatient())
                        {
                            // After a successful insert, the name is locked and only discharge is
                            // offered. The stored name, room and bed take the typed values, so
                            // tBox_LostFocus no longer reverts them.
                            this.admitBtn.IsEnabled = false;
                            this.admitBtn.Opacity = 0.5;
                            this.dischargeBtn.IsEnabled = true;
                            this.dischargeBtn.Opacity = 1;
                            this.tbName.IsReadOnly = true;
                            this.tbName.Opacity = 0.5;
                            this.patientName = this.tbName.Text;
                            this.room = tbRoom.Text;
                            this.bed = tbBed.Text;
                            MessageBox.Show(Strings.SuccessfullySavedData, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                            // Listeners receive PropertiesNames.Location only after the new
                            // location has been stored.
                            if (this.PropertyChanged != null)
                                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertiesNames.Location));
                        }
                    }
                    // else 
                    // doctor must select a bed
                    else MessageBox.Show(Strings.NoLocationSetted, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // else
                // doctor must type the patient name
                else MessageBox.Show(Strings.NoNamePatient, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // else
            // doctor must select a free bed
            else MessageBox.Show(Strings.PatientConflict, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Returns the panel to the no-alarm look: black background, white text, and an empty
        /// message queue and text.
        /// </summary>
        private void ClearAlarms()
        {
            this.mainBorder.Background = new SolidColorBrush(Colors.Black);
            this.NoAlarmContrast();
            this.alarmMessage.Clear();
            this.tbAlarmMessage.Text = string.Empty;
        }
        /// <summary>
        /// Colours for dark backgrounds (black, or the red alarm tint): white labels, borders and
        /// bell icons, with coloured vital-sign values. The bell templates are looked up in the
        /// main window's resources, so they must be defined there.
        /// </summary>
        private void NoAlarmContrast()
        {
            this.tbRoom.Foreground = new SolidColorBrush(Colors.White);
            this.tbBed.Foreground = new SolidColorBrush(Colors.White);
            this.tbName.Foreground = new SolidColorBrush(Colors.White);
            this.tbBpm.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 129, 204, 40));
            this.bpmMaxLabel.Foreground = new SolidColorBrush(Colors.White);
            this.bpmMaxEntry.Foreground = new SolidColorBrush(Colors.White);
            this.borderBpmMax.BorderBrush = new SolidColorBrush(Colors.White);
            this.bpmMinLabel.Foreground = new SolidColorBrush(Colors.White);
            this.bpmMinEntry.Foreground = new SolidColorBrush(Colors.White);
            this.borderBpmMin.BorderBrush = new SolidColorBrush(Colors.White);
            this.tbSpo2.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0, 173, 239));
            this.spo2MaxLabel.Foreground = new SolidColorBrush(Colors.White);
            this.spo2MaxEntry.Foreground = new SolidColorBrush(Colors.White);
            this.borderSPO2Max.BorderBrush = new SolidColorBrush(Colors.White);
            this.spo2MinLabel.Foreground = new SolidColorBrush(Colors.White);
            this.spo2MinEntry.Foreground = new SolidColorBrush(Colors.White);
            this.borderSPO2Min.BorderBrush = new SolidColorBrush(Colors.White);
            this.tbSt.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 246, 135, 18));
            this.stMaxLabel.Foreground = new SolidColorBrush(Colors.White);
            this.stMaxEntry.Foreground = new SolidColorBrush(Colors.White);
            this.borderSTMax.BorderBrush = new SolidColorBrush(Colors.White);
            this.stMinLabel.Foreground = new SolidColorBrush(Colors.White);
            this.stMinEntry.Foreground = new SolidColorBrush(Colors.White);
            this.borderSTMin.BorderBrush = new SolidColorBrush(Colors.White);
            this.soundTechBorder.BorderBrush = new SolidColorBrush(Colors.White);
            this.soundTech.Template = (ControlTemplate)App.Current.MainWindow.Resources[TemplatesNames.BellWhite];
            this.soundPhysBorder.BorderBrush = new SolidColorBrush(Colors.White);
            this.soundPhys.Template = (ControlTemplate)App.Current.MainWindow.Resources[TemplatesNames.BellWhite];
            tbBattery.Foreground = new SolidColorBrush(Colors.White);
            tbAlarmMessage.Foreground = new SolidColorBrush(Colors.White);
        }
        /// <summary>
        /// Counterpart for the yellow technical-alarm background: black labels and bells, and
        /// darker shades of the value colours for contrast.
        /// </summary>
        private void TechnicalAlarmContrast()
        {
            this.tbRoom.Foreground = new SolidColorBrush(Colors.Black);
            this.tbBed.Foreground = new SolidColorBrush(Colors.Black);
            this.tbName.Foreground = new SolidColorBrush(Colors.Black);
            this.tbBpm.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 34, 177, 76));
            this.bpmMaxLabel.Foreground = new SolidColorBrush(Colors.Black);
            this.bpmMaxEntry.Foreground = new SolidColorBrush(Colors.Black);
            this.borderBpmMax.BorderBrush = new SolidColorBrush(Colors.Black);
            this.bpmMinLabel.Foreground = new SolidColorBrush(Colors.Black);
            this.bpmMinEntry.Foreground = new SolidColorBrush(Colors.Black);
            this.borderBpmMin.BorderBrush = new SolidColorBrush(Colors.Black);
            this.tbSpo2.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0, 136, 187));
            this.spo2MaxLabel.Foreground = new SolidColorBrush(Colors.Black);
            this.spo2MaxEntry.Foreground = new SolidColorBrush(Colors.Black);
            this.borderSPO2Max.BorderBrush = new SolidColorBrush(Colors.Black);
            this.spo2MinLabel.Foreground = new SolidColorBrush(Colors.Black);
            this.spo2MinEntry.Foreground = new SolidColorBrush(Colors.Black);
            this.borderSPO2Min.BorderBrush = new SolidColorBrush(Colors.Black);
            this.tbSt.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 250, 100, 0));
            this.stMaxLabel.Foreground = new SolidColorBrush(Colors.Black);
            this.stMaxEntry.Foreground = new SolidColorBrush(Colors.Black);
            this.borderSTMax.BorderBrush = new SolidColorBrush(Colors.Black);
            this.stMinLabel.Foreground = new SolidColorBrush(Colors.Black);
            this.stMinEntry.Foreground = new SolidColorBrush(Colors.Black);
            this.borderSTMin.BorderBrush = new SolidColorBrush(Colors.Black);
            this.soundTechBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            this.soundTech.Template = (ControlTemplate)App.Current.MainWindow.Resources[TemplatesNames.BellBlack];
            this.soundPhysBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            this.soundPhys.Template = (ControlTemplate)App.Current.MainWindow.Resources[TemplatesNames.BellBlack];
            tbBattery.Foreground = new SolidColorBrush(Colors.Black);
            tbAlarmMessage.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Resets the panel to an unadmitted device. With id 0x1122334455667788, the hex text gets
        /// dashes inserted at 2, 5, 8, 11, 14 and 17, giving 11-22-33-44-55-66-7788. Removing the
        /// first 15 characters then gives 66-7788 as the default name. The focus handlers use the
        /// same Remove(0, 15) to recognise that default name.
        /// </summary>
        private void RestoreDefaultValues()
        {
            string idToLabel = this.id.ToString("X2");
            for (int i = 2; i < 20; i += 3)
            {
                idToLabel = idToLabel.Insert(i, "-");
            }

            this.deviceID.Text = idToLabel;
            this.patientName = idToLabel.Remove(0, 15);
            tbAlarmMessage.Text = string.Empty;

            this.tbName.Text = this.deviceID.Text.Remove(0, 15);

            // Neither admit nor discharge is offered until the name text changes
            // (tBox_TextChanged) or LoadPatientInfo finds a stored patient.
            this.dischargeBtn.IsEnabled = false;
            this.dischargeBtn.Opacity = 0.5;

            this.admitBtn.IsEnabled = false;
            this.admitBtn.Opacity = 0.5;

            this.tbBed.Text = Strings.InitialValue;
            this.tbRoom.Text = Strings.InitialValue;

            this.tbName.IsReadOnly = false;
            this.tbName.Opacity = 1;

            // Limits are reset in alarmLevels first and then copied into the boxes, so box and
            // model agree. D1 prints an integer with at least one digit; F1 prints the ST limits
            // with one decimal.
            this.alarmLevels.RestoreDefaultValues();

            this.room = Strings.InitialValue;
            this.bed = Strings.InitialValue;

            this.bpmMaxEntry.Text = this.alarmLevels.HighBPM.ToString("D1");
            this.bpmMinEntry.Text = this.alarmLevels.LowBPM.ToString("D1");
            this.spo2MaxEntry.Text = this.alarmLevels.HighSPO2.ToString("D1");
            this.spo2MinEntry.Text = this.alarmLevels.LowSPO2.ToString("D1");
            this.stMaxEntry.Text = this.alarmLevels.HighST.ToString("F1");
            this.stMinEntry.Text = this.alarmLevels.LowST.ToString("F1");

            // Measurements tied to the previous patient are cleared, and their dates go back to
            // DateTime.MinValue.
            this.systole = string.Empty;
            this.diastole = string.Empty;
            this.average = string.Empty;
            this.paniDateTime = DateTime.MinValue;
            this.temperature = string.Empty;
            this.tempDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Validates only the entry that raised the event and, if valid, stores it in alarmLevels.
        /// An out-of-range or crossing value shows a message, writes a corrected value into the box
        /// and returns false without storing it, so alarmLevels keeps its old value until the
        /// corrected text is validated again. Non-numeric text restores that entry's default. Only
        /// success raises configsChanged and haveToSendConfigs; a sender that is none of the six
        /// entries also reaches success.
        /// </summary>
        private bool ValidateAlarmLevelsValues(TextBox sender)
        {
            bool bbError = false;
            int iHighBpm = 0;
            int iLowBpm = 0;
            double dHighST = 0;
            double dLowST = 0;

            if (sender.Equals(this.bpmMinEntry))
            {
                if (int.TryParse(this.bpmMinEntry.Text, out iLowBpm))
                {
                    if (iLowBpm >= AlarmLevels.MinimumBPM)
                    {
                        // The opposite bound is read from the maximum box. For example, min 120
                        // against max 100 sets min to 99 and returns false. The low box is checked
                        // only against MinimumBPM, because the maximum box bounds it from above.
                        if (iLowBpm >= Convert.ToInt32(this.bpmMaxEntry.Text))
                        {
                            MessageBox.Show(Strings.LowMustBeLower, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.bpmMinEntry.Text = (Convert.ToInt32(this.bpmMaxEntry.Text) - 1).ToString("D1");

                            return false;
                        }

                        alarmLevels.LowBPM = Convert.ToInt32(this.bpmMinEntry.Text);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Strings.AlarmLevelsOutOfRange, Strings.BPM, AlarmLevels.MinimumBPM, AlarmLevels.MaximumBPM), Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.bpmMinEntry.Text = AlarmLevels.MinimumBPM.ToString("D1");

                        return false;
                    }
                }
                else
                {
                    bbError = true;
                    this.bpmMinEntry.Text = AlarmLevels.DefaultLowLevelBpm.ToString("D1");
                }
            }
            else if (sender.Equals(this.bpmMaxEntry))
            {
                if (int.TryParse(this.bpmMaxEntry.Text, out iHighBpm))
                {
                    if (iHighBpm <= AlarmLevels.MaximumBPM)
                    {
                        // Mirror of the minimum case: max 50 against min 60 becomes 61.
                        if (iHighBpm <= Convert.ToInt32(this.bpmMinEntry.Text))
                        {
                            MessageBox.Show(Strings.HighMustBeHigher, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.bpmMaxEntry.Text = (Convert.ToInt32(this.bpmMinEntry.Text) + 1).ToString("D1");

                            return false;
                        }

                        alarmLevels.HighBPM = Convert.ToInt32(this.bpmMaxEntry.Text);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Strings.AlarmLevelsOutOfRange, Strings.BPM, AlarmLevels.MinimumBPM, AlarmLevels.MaximumBPM), Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.bpmMaxEntry.Text = AlarmLevels.MaximumBPM.ToString("D1");
                        return false;
                    }
                }
                else
                {
                    bbError = true;
                    this.bpmMaxEntry.Text = AlarmLevels.DefaultHighLevelBpm.ToString("D1");
                }
            }
            else if (sender.Equals(this.spo2MinEntry))
            {
                // SPO2 uses the same integer parse and is stored as a byte once both range checks
                // pass.
                if (int.TryParse(this.spo2MinEntry.Text, out iLowBpm))
                {
                    if (iLowBpm >= AlarmLevels.MinimumSPO2)
                    {
                        if (iLowBpm >= Convert.ToInt32(this.spo2MaxEntry.Text))
                        {
                            MessageBox.Show(Strings.LowMustBeLower, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.spo2MinEntry.Text = (Convert.ToInt32(this.spo2MaxEntry.Text) - 1).ToString("D1");

                            return false;
                        }
                        alarmLevels.LowSPO2 = Convert.ToByte(this.spo2MinEntry.Text);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Strings.AlarmLevelsOutOfRange, Strings.SPO2, AlarmLevels.MinimumSPO2, AlarmLevels.MaximumSPO2), Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.spo2MinEntry.Text = AlarmLevels.MinimumSPO2.ToString("D1");

                        return false;
                    }
                }
                else
                {
                    bbError = true;
                    this.spo2MinEntry.Text = AlarmLevels.DefaultLowLevelSPO2.ToString("D1");
                }
            }
            else if (sender.Equals(this.spo2MaxEntry))
            {
                if (int.TryParse(this.spo2MaxEntry.Text, out iHighBpm))
                {
                    if (iHighBpm <= AlarmLevels.MaximumSPO2)
                    {
                        if (iHighBpm <= Convert.ToInt32(this.spo2MinEntry.Text))
                        {
                            MessageBox.Show(Strings.HighMustBeHigher, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.spo2MaxEntry.Text = (Convert.ToInt32(this.spo2MinEntry.Text) + 1).ToString("D1");

                            return false;
                        }
                        alarmLevels.HighSPO2 = Convert.ToByte(this.spo2MaxEntry.Text);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Strings.AlarmLevelsOutOfRange, Strings.SPO2, AlarmLevels.MinimumSPO2, AlarmLevels.MaximumSPO2), Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.spo2MaxEntry.Text = AlarmLevels.MaximumSPO2.ToString("D1");
                        return false;
                    }
                }
                else
                {
                    bbError = true;
                    this.spo2MaxEntry.Text = AlarmLevels.DefaultHighLevelSPO2.ToString("D1");
                }
            }
            else if (sender.Equals(this.stMinEntry))
            {
                if (double.TryParse(this.stMinEntry.Text, out dLowST))
                {
                    // The low ST limit has its own allowed range, MinimumLowST to MaximumLowST,
                    // separate from the high limit's range.
                    if (dLowST >= AlarmLevels.MinimumLowST && dLowST <= AlarmLevels.MaximumLowST)
                    {
                        if (dLowST >= Convert.ToDouble(this.stMaxEntry.Text))
                        {
                            MessageBox.Show(Strings.LowMustBeLower, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // ST corrections step by 0.1, e.g. a minimum of 2.0 against a maximum
                            // of 1.5 becomes 1.4.
                            this.stMinEntry.Text = (Convert.ToDouble(this.stMaxEntry.Text) - 0.1).ToString("F1");

                            return false;
                        }

                        // The accepted text is rewritten with one decimal (e.g. -2 becomes -2.0),
                        // and the stored limit is parsed back from that text so box and
                        // alarmLevels match.
                        this.stMinEntry.Text = dLowST.ToString("F1");
                        alarmLevels.LowST = Convert.ToDouble(this.stMinEntry.Text);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Strings.AlarmLevelsNegativeStOutOfRange, AlarmLevels.MinimumLowST, AlarmLevels.MaximumLowST), Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.stMinEntry.Text = AlarmLevels.MinimumLowST.ToString("F1");

                        return false;
                    }
                }
                else
                {
                    bbError = true;
                    this.stMinEntry.Text = AlarmLevels.DefaultLowLevelST.ToString("F1");
                }
            }
            else if (sender.Equals(this.stMaxEntry))
            {
                if (double.TryParse(this.stMaxEntry.Text, out dHighST))
                {
                    if (dHighST >= AlarmLevels.MinimumHighST && dHighST <= AlarmLevels.MaximumHighST)
                    {
                        if (dHighST <= Convert.ToDouble(this.stMinEntry.Text))
                        {
                            MessageBox.Show(Strings.HighMustBeHigher, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.stMaxEntry.Text = (Convert.ToDouble(this.stMinEntry.Text) + 0.1).ToString("F1");

                            return false;
                        }

                        this.stMaxEntry.Text = dHighST.ToString("F1");
                        alarmLevels.HighST = Convert.ToDouble(this.stMaxEntry.Text);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Strings.AlarmLevelsPositiveStOutOfRange, AlarmLevels.MinimumHighST, AlarmLevels.MaximumHighST), Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.stMaxEntry.Text = AlarmLevels.MaximumHighST.ToString("F1");

                        return false;
                    }
                }
                else
                {
                    bbError = true;
                    this.stMaxEntry.Text = AlarmLevels.DefaultHighLevelST.ToString("F1");
                }
            }

            // Non-numeric input is reported only after that entry's default has been restored.
            if (bbError)
            {
                MessageBox.Show(Strings.AlarmNoNumeric, Strings.AlarmLevels, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // configsChanged requests a send now; haveToSendConfigs keeps requesting sends until
            // the device acknowledges.
            this.configsChanged = true;
            this.haveToSendConfigs = true;

            return true;
        }

        /// <summary>
        /// Compares the room and bed numbers of this screen to ds
        /// </summary>
        /// <param name="ds">DeviceScreen user control of the secondary device</param>
        /// <returns>true if this screen's room:bed is lower than ds's room:bed, else returns false</returns>
        public bool LowerThan(DeviceScreen ds)
        {
            // Rooms are compared first; beds only when the rooms are equal. A non-numeric value
            // sorts before a numeric one, two numbers compare by value, and two texts compare
            // shorter first, then character by character. Examples: room B comes before room 10; B
            // comes before A1 because it is shorter; AB comes before A1 because B is at least 'A'
            // and 1 is not. Equal room and bed return false.
            string str1 = string.Empty;
            string str2 = string.Empty;
            //compares rooms (first checks if Rooms are strings or integers)
            #region compare rooms
            if (!this.room.Equals(ds.Room))
            {
                int aux;
                if (int.TryParse(this.room, out aux))           //1. Rooms are integers
                {
                    if (int.TryParse(ds.Room, out aux))         //1.1: both are integers
                        return Convert.ToInt16(this.room) < Convert.ToInt16(ds.Room);
                    else                                        //1.2: Rooms are not equal and this.Room is integer and ds.Room is not
                        return false;
                }
                else                                            //2. this.Room isnt an integer
                {
                    if (int.TryParse(ds.Room, out aux))         //2.1: ds.Room is an integer and this.Room is not
                        return true;
                    else                                        //2.2: neither Room is an integer
                    {
                        str1 = this.room;
                        str2 = ds.Room;
                    }
                }
            }
            #endregion
            //compares beds (first checks if Beds are strings or integers)
            #region compare beds
            else
            {
                int aux;
                if (int.TryParse(this.bed, out aux))             //1. Beds are integers
                {
                    if (int.TryParse(ds.Bed, out aux))           //1.1: both are integers
                        return Convert.ToInt16(this.bed) < Convert.ToInt16(ds.Bed);
                    else                                        //1.2: Beds are not equal and this.Bed is integer and ds.Bed is not
                        return false;
                }
                else                                            //2. this.Bed isnt an integer
                {
                    if (int.TryParse(ds.Bed, out aux))           //2.1: ds.Bed is an integer and this.Bed is not
                        return true;
                    else                                        //2.2: neither Bed is an integer
                    {
                        str1 = this.bed;
                        str2 = ds.Bed;
                    }
                }
            }
            #endregion
            //compares strings in ASCII
            byte[] b1 = System.Text.ASCIIEncoding.ASCII.GetBytes(str1);
            // Texts are compared as ASCII bytes. ASCII encoding turns non-ASCII characters into
            // '?' (63), which ranks below 'A'.
            byte[] b2 = System.Text.ASCIIEncoding.ASCII.GetBytes(str2);
            //return true if the lenght of str1 is lower than the length of str2
            if (b1.Length < b2.Length)
                return true;
            if (b1.Length > b2.Length)
                return false;
            //else compare letter by letter
            for (int i = 0; i < b1.Length; i++)
            {
                //characters from 'A' on come before digits and symbols
                if (b1[i] < 65 && b2[i] >= 65)
                    return false;
                else if (b1[i] >= 65 && b2[i] < 65)
                    return true;
                else if (b1[i] < b2[i])
                    return true;
                else if (b1[i] > b2[i])
                    return false;
            }
            //returns false if none of the above conditions are valid
            return false;
        }

        /// <summary>
        /// True while the user is editing room, bed or name, so LoadPatientInfo leaves those boxes
        /// alone.
        /// </summary>
        private bool ChangingPatientInfo()
        {
            return this.tbRoom.IsFocused || this.tbBed.IsFocused || this.tbName.IsFocused;
        }
        /// <summary>
        /// Same idea for the six limit boxes, so a database refresh does not overwrite a value
        /// being typed.
        /// </summary>
        private bool ChangingAlarmLevels()
        {
            return this.bpmMaxEntry.IsFocused || this.bpmMinEntry.IsFocused || this.spo2MaxEntry.IsFocused || this.spo2MinEntry.IsFocused || this.stMaxEntry.IsFocused || this.stMinEntry.IsFocused;
        }

        #region === Database Execute ===
        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL literal
        /// </summary>
        private static string SqlText(string value)
        {
            // A null value becomes an empty string, so every formatted statement receives text.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
        /// <summary>
        /// Reads the row stored under deviceID.Text and fills name, location, limits and the last
        /// PANI and temperature values, skipping blank columns and any box being edited. A found
        /// row also locks the name and offers discharge. Returns true when the query ran, found or
        /// not. Any exception, including a parse error below, is shown in a message box and returns
        /// false.
        /// </summary>
        public bool LoadPatientInfo()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(string.Format(SQLStrings.SelectPatientById, SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();
                        DataSet dataSet = new DataSet();
                        dataAdapter.Fill(dataSet);

                        if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                        {
                            DataRow dataRow = dataSet.Tables[0].Rows[0];

                            if (!ChangingPatientInfo())
                            {
                                // Blank columns leave the current values in place; the boxes are
                                // then refreshed from the fields, even when nothing changed.
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.BedColumnName].ToString())) this.bed = dataRow[Strings.BedColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.RoomColumnName].ToString())) this.room = dataRow[Strings.RoomColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.PatientNameColumnName].ToString())) this.patientName = dataRow[Strings.PatientNameColumnName].ToString();

                                this.tbBed.Text = this.bed;
                                this.tbRoom.Text = this.room;
                                this.tbName.Text = this.patientName;
                            }

                            if (!ChangingAlarmLevels())
                            {
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.BpmHighLevelAlarmColumnName].ToString())) this.bpmMaxEntry.Text = dataRow[Strings.BpmHighLevelAlarmColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.BpmLowLevelAlarmColumnName].ToString())) this.bpmMinEntry.Text = dataRow[Strings.BpmLowLevelAlarmColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.Spo2HighLevelAlarmColumnName].ToString())) this.spo2MaxEntry.Text = dataRow[Strings.Spo2HighLevelAlarmColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.Spo2LowLevelAlarmColumnName].ToString())) this.spo2MinEntry.Text = dataRow[Strings.Spo2LowLevelAlarmColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.StHighLevelAlarmColumnName].ToString())) this.stMaxEntry.Text = dataRow[Strings.StHighLevelAlarmColumnName].ToString();
                                if (!string.IsNullOrWhiteSpace(dataRow[Strings.StLowLevelAlarmColumnName].ToString())) this.stMinEntry.Text = dataRow[Strings.StLowLevelAlarmColumnName].ToString();
                            }

                            // The PANI column is split on spaces: tokens 0, 2 and 3 give systole,
                            // diastole and average, and brackets are stripped from the average.
                            // For example, 120 / 80 (93) yields 120, 80 and 93. Fewer than four
                            // tokens throw, which lands in the catch below.
                            if (!string.IsNullOrWhiteSpace(dataRow[Strings.PaniValueColumnName].ToString()))
                            {
                                this.systole = dataRow[Strings.PaniValueColumnName].ToString().Split(' ')[0];
                                this.diastole = dataRow[Strings.PaniValueColumnName].ToString().Split(' ')[2];
                                this.average = dataRow[Strings.PaniValueColumnName].ToString().Split(' ')[3].Replace("(", string.Empty).Replace(")", string.Empty);
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow[Strings.PaniDateTimeColumnName].ToString()))
                            {
                                // DateTime.Parse reads the stored text with the current culture.
                                this.paniDateTime = DateTime.Parse(dataRow[Strings.PaniDateTimeColumnName].ToString());
                            }

                            if (!string.IsNullOrWhiteSpace(dataRow[Strings.TemperatureValueColumnName].ToString()))
                            {
                                this.temperature = dataRow[Strings.TemperatureValueColumnName].ToString();
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow[Strings.TemperatureDateTimeColumnName].ToString()))
                            {
                                this.tempDateTime = DateTime.Parse(dataRow[Strings.TemperatureDateTimeColumnName].ToString());
                            }

                            // A stored patient means the name can no longer be edited and only
                            // discharge is offered.
                            this.tbName.IsReadOnly = true;
                            this.tbName.Opacity = 0.5;
                            this.admitBtn.IsEnabled = false;
                            this.admitBtn.Opacity = 0.5;
                            this.dischargeBtn.IsEnabled = true;
                            this.dischargeBtn.Opacity = 1;
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        // The finally runs on every path, including the early returns; disposing
                        // the connection at the end of using closes it as well.
                        conn.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Same query as LoadPatientInfo, but only reports whether a row exists. Errors are shown
        /// and give false.
        /// </summary>
        public bool IsInDatabase()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(string.Format(SQLStrings.SelectPatientById, SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();
                        DataSet dataSet = new DataSet();
                        dataAdapter.Fill(dataSet);

                        if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Writes the blood pressure text, formatted through Strings.PaniValueFormat and
        /// quote-escaped, to this device's row. Returns true only if a row changed, so a device not
        /// in the database gives false.
        /// </summary>
        public bool UpdatePaniValue()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(SQLStrings.UpdatePaniValue, SqlText(string.Format(Strings.PaniValueFormat, systole, diastole, average)), SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Like UpdatePaniValue, for the measurement date. The DateTime is formatted into the SQL
        /// text by string.Format rather than passed as a parameter.
        /// </summary>
        public bool UpdatePaniDateTime()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(SQLStrings.UpdatePaniDateTime, paniDateTime, SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Stores the temperature text for this device's row. Returns true only when a row changed.
        /// </summary>
        public bool UpdateTemperatureValue()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(SQLStrings.UpdateTemperatureValue, SqlText(temperature), SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Stores the temperature date, formatted into the SQL text like UpdatePaniDateTime.
        /// </summary>
        public bool UpdateTemperatureDateTime()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(SQLStrings.UpdateTemperatureDateTime, tempDateTime, SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// A bed counts as busy when any row has the typed room and bed, this device's own row
        /// included. Errors are shown and the bed is reported as free.
        /// </summary>
        private bool BusyBed()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(string.Format(SQLStrings.SelectPatientByLocation, SqlText(tbRoom.Text), SqlText(tbBed.Text)), conn))
                {
                    try
                    {
                        conn.Open();
                        DataSet dataSet = new DataSet();
                        dataAdapter.Fill(dataSet);

                        if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts the row from the box texts, with the limits exactly as typed, keyed by
        /// deviceID.Text. Returns true when a row was added.
        /// </summary>
        private bool InsertPatient()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(
                    string.Format(SQLStrings.InsertPatient, 
                                  SqlText(this.deviceID.Text),
                                  SqlText(this.tbName.Text),
                                  SqlText(this.tbRoom.Text),
                                  SqlText(this.tbBed.Text),
                                  SqlText(this.bpmMaxEntry.Text),
                                  SqlText(this.bpmMinEntry.Text),
                                  SqlText(this.spo2MaxEntry.Text),
                                  SqlText(this.spo2MinEntry.Text),
                                  SqlText(this.stMaxEntry.Text),
                                  SqlText(this.stMinEntry.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Removes this device's row. dischargeBtn_Click resets the panel only when a row was
        /// actually deleted.
        /// </summary>
        private bool DeletePatient()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(SQLStrings.DeletePatient, SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the typed room and bed. tBox_LostFocus copies them into room and bed only when
        /// this returns true.
        /// </summary>
        private bool UpdateLocation()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(SQLStrings.UpdatePatientLocation, SqlText(this.tbRoom.Text), SqlText(this.tbBed.Text), SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Stores all six limit boxes as text. It is called after ValidateAlarmLevelsValues accepts
        /// an entry and IsInDatabase finds a row.
        /// </summary>
        private bool UpdateAlarmLevels()
        {
            using (OleDbConnection conn = ClsDados.getInstancia().getConexao())
            {
                using (OleDbCommand cmd = new OleDbCommand(
                    string.Format(SQLStrings.UpdateAlarmLevels, 
                                            SqlText(this.bpmMaxEntry.Text), 
                                            SqlText(this.bpmMinEntry.Text), 
                                            SqlText(this.spo2MaxEntry.Text), 
                                            SqlText(this.spo2MinEntry.Text),
                                            SqlText(this.stMaxEntry.Text),
                                            SqlText(this.stMinEntry.Text),
                                            SqlText(this.deviceID.Text)), conn))
                {
                    try
                    {
                        conn.Open();

                        return cmd.ExecuteNonQuery() > 0;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }
        #endregion
        #endregion
        #region === Handlers ===
        /// <summary>
        /// Only raises the flag; the curve is shown when a caller polls ShowCurve.
        /// </summary>
        private void showGraphBtn_Click(object sender, RoutedEventArgs e)
        {
            this.showCurve = true;
        }

        /// <summary>
        /// Each bell toggles its mute overlay's IsEnabled and visibility. Both sound flags are then
        /// recomputed from the overlays, so an enabled overlay means that alarm class is muted.
        /// </summary>
        private void alarmBellSound_Click(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(this.soundTech))
            {
                this.alarmTechNoSound.IsEnabled = !this.alarmTechNoSound.IsEnabled;
                this.alarmTechNoSound.Visibility = this.alarmTechNoSound.Visibility.Equals(Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
            }
            else if (sender.Equals(this.soundPhys))
            {
                this.alarmPhysNoSound.IsEnabled = !this.alarmPhysNoSound.IsEnabled;
                this.alarmPhysNoSound.Visibility = this.alarmPhysNoSound.Visibility.Equals(Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
            }

            this.techSoundAlarmEnabled = !this.alarmTechNoSound.IsEnabled;
            this.physSoundAlarmEnabled = !this.alarmPhysNoSound.IsEnabled;
        }
        /// <summary>
        /// A click on a value toggles its monitoring bit directly on the field, bypassing the
        /// Monitoring setter's timer and opacity logic. configsChanged is raised on every click,
        /// even one that changes nothing. SPO2 can be toggled only while oximetry is on, and ST
        /// only while ECG is on.
        /// </summary>
        private void tBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.Equals(this.tbBpm))
            {
                if (Convert.ToBoolean(this.monitoring & MonitoringFlags.BPM))
                {
                    this.alarmNoBpm.Visibility = Visibility.Visible;
                    this.alarmNoBpm.IsEnabled = true;
                    // BPMMask is ANDed in to drop the bit that the other branch sets with
                    // MonitoringFlags.BPM; SPO2Mask and STMask play the same role below.
                    this.monitoring &= MonitoringFlags.BPMMask;
                    this.tbBpm.Opacity = 0.5;
                }
                else
                {
                    this.alarmNoBpm.Visibility = Visibility.Hidden;
                    this.alarmNoBpm.IsEnabled = false;
                    this.monitoring |= MonitoringFlags.BPM;
                    this.tbBpm.Opacity = 1;
                }
            }
            else if (sender.Equals(this.tbSpo2))
            {
                if (Convert.ToBoolean(this.monitoring & MonitoringFlags.OXI))
                {
                    if (Convert.ToBoolean(this.monitoring & MonitoringFlags.SPO2))
                    {
                        this.alarmNoSpo2.Visibility = Visibility.Visible;
                        this.alarmNoSpo2.IsEnabled = true;
                        this.monitoring &= MonitoringFlags.SPO2Mask;
                        this.tbSpo2.Opacity = 0.5;
                    }
                    else
                    {
                        this.alarmNoSpo2.Visibility = Visibility.Hidden;
                        this.alarmNoSpo2.IsEnabled = false;
                        this.monitoring |= MonitoringFlags.SPO2;
                        this.tbSpo2.Opacity = 1;
                    }
                }
            }
            else if (sender.Equals(this.tbSt))
            {
                if (Convert.ToBoolean(this.monitoring & MonitoringFlags.ECG))
                {
                    if (Convert.ToBoolean(this.monitoring & MonitoringFlags.ST))
                    {
                        this.alarmNoSt.Visibility = Visibility.Visible;
                        this.alarmNoSt.IsEnabled = true;
                        this.monitoring &= MonitoringFlags.STMask;
                        this.tbSt.Opacity = 0.5;
                    }
                    else
                    {
                        this.alarmNoSt.Visibility = Visibility.Hidden;
                        this.alarmNoSt.IsEnabled = false;
                        this.monitoring |= MonitoringFlags.ST;
                        this.tbSt.Opacity = 1;
                    }
                }
            }
            this.configsChanged = true;
        }
        /// <summary>
        /// Only a successful delete resets the panel and notifies listeners; a failed delete leaves
        /// everything as it was.
        /// </summary>
        private void dischargeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DeletePatient())
            {
                this.RestoreDefaultValues();

                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(PropertiesNames.Location));

                MessageBox.Show(Strings.SuccessfullyOperation, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Toggles pulse modulation sound, which BuildConfiguration sends in byte 23. It starts
        /// off, because pmsMonitoringEnabled defaults to false.
        /// </summary>
        private void pmsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (pmsMonitoringEnabled)
            {
                this.alarmNoPms.Visibility = Visibility.Visible;
                this.pmsMonitoringEnabled = false;
                this.pmsMonitoringBtn.Opacity = 0.5;
                this.pmsMonitoringBtn.Template = (ControlTemplate)App.Current.MainWindow.Resources[TemplatesNames.PmsButtonGray];
            }
            else
            {
                this.alarmNoPms.Visibility = Visibility.Hidden;
                this.pmsMonitoringEnabled = true;
                this.pmsMonitoringBtn.Opacity = 1;
                this.pmsMonitoringBtn.Template = (ControlTemplate)App.Current.MainWindow.Resources[TemplatesNames.PmsButtonRed];
            }

            this.configsChanged = true;
        }
        /// <summary>
        /// Enter, Return and Tab move focus from room to bed to name. On an editable name, Enter
        /// admits the patient; Tab does not. Any other box is validated as an alarm limit and saved
        /// if the patient is stored.
        /// </summary>
        private void tBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter) || e.Key.Equals(Key.Return) || e.Key.Equals(Key.Tab))
            {
                if (sender.Equals(this.tbRoom))
                {
                    this.tbBed.Focus();
                }
                else if (sender.Equals(this.tbBed))
                {
                    this.tbName.Focus();
                }
                else if (sender.Equals(this.tbName) && !this.tbName.IsReadOnly && !e.Key.Equals(Key.Tab))
                {
                    this.AdmitPatient();
                }
                else
                {
                    if (ValidateAlarmLevelsValues((TextBox)sender) && IsInDatabase()) UpdateAlarmLevels();
                }
            }
        }
        /// <summary>
        /// Any room or bed edit marks a pending location change for tBox_LostFocus. A name that
        /// differs from the stored one enables admission.
        /// </summary>
        private void tBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender.Equals(this.tbRoom) || sender.Equals(this.tbBed))
            {
                this.locationChanged = true;
            }
            else if (sender.Equals(this.tbName))
            {
                if (!patientName.Equals(tbName.Text))
                {
                    this.admitBtn.IsEnabled = true;
                    this.admitBtn.Opacity = 1;
                }
            }
        }
        /// <summary>
        /// Clears the placeholder on click; the comparison ignores surrounding spaces.
        /// </summary>
        private void tBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb != null)
            {
                if (tb.Text.Trim().Equals(Strings.InitialValue.Trim())) ((TextBox)sender).Clear();
            }
        }
        /// <summary>
        /// On focus, room and bed lose the placeholder and the name loses the default id-derived
        /// name, so the user types into an empty box.
        /// </summary>
        private void tBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(this.tbRoom) || sender.Equals(this.tbBed))
            {
                if (((TextBox)sender).Text.Equals(Strings.InitialValue))
                    ((TextBox)sender).Text = string.Empty;
            }
            else if (sender.Equals(this.tbName))
            {
                if (this.tbName.Text.Equals(this.deviceID.Text.Remove(0, 15))) 
                    this.tbName.Text = string.Empty;
            }
        }
        /// <summary>
        /// A blank room or bed reverts to the stored value and cancels the pending change; a blank
        /// name gets the default name back. Boxes other than room, bed and name are validated and
        /// saved as alarm limits.
        /// </summary>
        private void tBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(this.tbRoom) && !this.room.Equals(this.tbRoom.Text))
            {
                if (string.IsNullOrWhiteSpace(this.tbRoom.Text))
                {
                    this.tbRoom.Text = this.room;
                    this.locationChanged = false;
                }
            }
            else if (sender.Equals(this.tbBed) && !this.bed.Equals(this.tbBed.Text))
            {
                if (string.IsNullOrWhiteSpace(this.tbBed.Text))
                {
                    this.tbBed.Text = this.bed;
                    this.locationChanged = false;
                }
            }
            else if (sender.Equals(this.tbName))
            {
                if (string.IsNullOrWhiteSpace(this.tbName.Text)) this.tbName.Text = this.deviceID.Text.Remove(0, 15);
            }
            else if (ValidateAlarmLevelsValues((TextBox)sender) && IsInDatabase()) UpdateAlarmLevels();


            // Saving is offered only when focus leaves the room/bed pair; moving from room to bed,
            // or from bed to an editable name, waits. A save then needs a stored patient, a free
            // bed and a Yes answer.
            if (this.locationChanged)
            {
                if ((sender.Equals(this.tbRoom) && !Keyboard.FocusedElement.Equals(this.tbBed)) || 
                    (sender.Equals(this.tbBed) && (!Keyboard.FocusedElement.Equals(this.tbName) || this.tbName.IsReadOnly)))
                {
                    if (this.IsInDatabase())
                    {
                        if (!this.BusyBed())
                        {
                            MessageBoxResult result = MessageBox.Show(Strings.SaveChangesQuestion, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result.Equals(MessageBoxResult.Yes))
                            {
                                // Fields and listeners are updated only after the database
                                // accepted the new location.
                                if (this.UpdateLocation())
                                {
                                    this.room = this.tbRoom.Text;
                                    this.bed = this.tbBed.Text;

                                    if (this.PropertyChanged != null)
                                        this.PropertyChanged(this, new PropertyChangedEventArgs(PropertiesNames.Location));
                                }
                                else
                                {
                                    this.locationChanged = false;
                                    MessageBox.Show(Strings.NotSaved, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }

                            // The pending flag is cleared after any answer. After a No, room and
                            // bed are unchanged, so the boxes are reverted below.
                            this.locationChanged = false;
                        }
                        else
                        {
                            // A busy bed cancels the edit, and the boxes are reverted below.
                            this.locationChanged = false;
                            MessageBox.Show(Strings.PatientConflict, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    else
                    {
                        // An unadmitted device cannot store a location, so the typed room and bed
                        // are discarded below.
                        this.locationChanged = false;
                        MessageBox.Show(Strings.NoPatient, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            // With no pending change, the boxes show the stored room and bed, undoing any unsaved
            // edit.
            if (!this.locationChanged)
            {
                this.tbRoom.Text = this.room;
                this.tbBed.Text = this.bed;
            }
        }
        /// <summary>
        /// Return to DII curve after 60s
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ReturnToDII(object sender, EventArgs e)
        {
            // Goes through the Curve setter, which stops dIITimer because the value is DII and
            // marks the configuration for sending.
            this.Curve = CurveCode.DII;

            if (this.PropertyChanged != null) 
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertiesNames.Curve));
        }
        /// <summary>
        /// Checks the alarms and updates the screen's coulours
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CheckAlarms(object sender, EventArgs e)
        {
            // Alarm states are derived in priority order so a higher alarm hides lower ones. Leads
            // off needs ECG monitored; shock needs leads on; asystole needs no shock; BPM range
            // needs neither shock nor asystole; ST range also needs leads on. SPO2 technical
            // alarms are hidden by any physiological ECG alarm, and the SPO2 range alarm by any
            // SPO2 technical alarm.
            bool bbMonitorECG = Convert.ToBoolean(this.monitoring & MonitoringFlags.ECG);
            bool bbMonitorSpo2 = Convert.ToBoolean(this.monitoring & MonitoringFlags.OXI);
            bool bbMonitorBPM = Convert.ToBoolean(this.monitoring & MonitoringFlags.BPM);
            bool bbMonitorST = Convert.ToBoolean(this.monitoring & MonitoringFlags.ST);
            bool bbMonitorSPO2Oximetry = Convert.ToBoolean(this.monitoring & MonitoringFlags.SPO2);

            // A nurse call is taken from the alarm byte whatever the monitoring mask.
            this.nurseCalling = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.PatientCalling);
            this.leadsOff = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.LeadsOff) && bbMonitorECG;
            bool bbShockIndicated = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.ShockIndicated) && !this.leadsOff && bbMonitorECG;
            bool bbEcgAssystole = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.Asystole) && !this.leadsOff && !bbShockIndicated && bbMonitorECG;
            this.bpmRangeAlarm = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.BpmOutOfRange) && !bbShockIndicated && !bbEcgAssystole && bbMonitorBPM;

            // Computed before typeAPhysAlarm and typeBPhysAlarm are refreshed, so low battery is
            // hidden by physiological alarms from the previous tick.
            bool bbLowBattery = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.LowBattery) && !this.typeAPhysAlarm && !this.typeBPhysAlarm;

            this.stRangeAlarm = Convert.ToBoolean(this.alarmTypeA & AlarmCodes.TypeA.StOutOfRange) && !this.leadsOff && !bbShockIndicated && !bbEcgAssystole && bbMonitorST;
            this.typeATechAlarm = this.leadsOff || bbLowBattery;
            this.typeAPhysAlarm = bbShockIndicated || bbEcgAssystole || this.bpmRangeAlarm || this.stRangeAlarm;

            // Sensor unplugged outranks no finger, and both outrank the remaining five SPO2
            // conditions, which can appear together.
            bool bbSensorUnplugged = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Spo2DisconectedSensor) && !this.typeAPhysAlarm && bbMonitorSpo2;
            bool bbNoFinger = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Spo2NoFinger) && !bbSensorUnplugged && !this.typeAPhysAlarm && bbMonitorSpo2;
            bool bbSearchingFinger = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Spo2LongSearch) && !bbSensorUnplugged && !bbNoFinger && !this.typeAPhysAlarm && bbMonitorSpo2;
            bool bbSearchingPulse = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Spo2SearchingSignal) && !bbSensorUnplugged && !bbNoFinger && !this.typeAPhysAlarm && bbMonitorSpo2;
            bool bbSmallPulse = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Spo2LowSignal) && !bbSensorUnplugged && !bbNoFinger && !this.typeAPhysAlarm && bbMonitorSpo2;
            bool bbLostPulse = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.PulseLoss) && !bbSensorUnplugged && !bbNoFinger && !this.typeAPhysAlarm && bbMonitorSpo2;
            bool bbArtifact = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Artifact) && !bbSensorUnplugged && !bbNoFinger && !this.typeAPhysAlarm && bbMonitorSpo2;
            this.typeBTechAlarm = bbSensorUnplugged || bbNoFinger || bbSearchingFinger || bbSearchingPulse || bbSmallPulse || bbLostPulse || bbArtifact;
            // SPO2 range needs the SPO2 reading flag rather than just oximetry, matching how
            // BuildConfiguration sends its limits.
            this.spo2RangeAlarm = Convert.ToBoolean(this.alarmTypeB & AlarmCodes.TypeB.Spo2OutOfRange) && !this.typeBTechAlarm && bbMonitorSPO2Oximetry;
            this.typeBPhysAlarm = this.spo2RangeAlarm;

            #region === nurseCalling [MESSAGE] ===
            // A nurse call shows its icon and empties the message queue and text, so only the icon
            // remains. The per-alarm messages below are maintained only while no call is active.
            if (this.nurseCalling)
            {
                this.nurseCallingImg.Visibility = Visibility.Visible;
                this.alarmMessage.Clear();
                this.tbAlarmMessage.Text = string.Empty;
            }
            else
            {
                this.nurseCallingImg.Visibility = Visibility.Hidden;
                #region === leadsOff [MESSAGE] ===
                // Leads off is not queued while a BPM or SPO2 range alarm is active.
                if (this.leadsOff && !this.bpmRangeAlarm && !this.spo2RangeAlarm)
                {
                    // Each block adds its message once while its condition holds and removes it
                    // when the condition clears. UpdateStatusMessage and the code below take
                    // messages from the front of the queue.
                    if (!this.alarmMessage.Contains(Strings.EcgLeadsOff)) this.alarmMessage.Add(Strings.EcgLeadsOff);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.EcgLeadsOff)) this.alarmMessage.Remove(Strings.EcgLeadsOff);
                }
                #endregion
                #region === bpmRangeAlarm [MESSAGE] ===
                if (this.bpmRangeAlarm)
                {
                    if (!this.alarmMessage.Contains(Strings.BpmOutOfRange)) this.alarmMessage.Add(Strings.BpmOutOfRange);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.BpmOutOfRange)) this.alarmMessage.Remove(Strings.BpmOutOfRange);
                }
                #endregion
                #region === bbEcgAssystole [MESSAGE] ===
                if (bbEcgAssystole)
                {
                    if (!this.alarmMessage.Contains(Strings.EcgAsystole)) this.alarmMessage.Add(Strings.EcgAsystole);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.EcgAsystole)) this.alarmMessage.Remove(Strings.EcgAsystole);
                }
                #endregion
                #region === bbShockIndicated [MESSAGE] ===
                if (bbShockIndicated)
                {
                    if (!this.alarmMessage.Contains(Strings.EcgShockIndicated)) this.alarmMessage.Add(Strings.EcgShockIndicated);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.EcgShockIndicated)) this.alarmMessage.Remove(Strings.EcgShockIndicated);
                }
                #endregion
                #region === stRangeAlarm [MESSAGE] ===
                if (this.stRangeAlarm)
                {
                    if (!this.alarmMessage.Contains(Strings.StOutOfRange)) this.alarmMessage.Add(Strings.StOutOfRange);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.StOutOfRange)) this.alarmMessage.Remove(Strings.StOutOfRange);
                }
                #endregion
                #region === bbSensorUnplugged [MESSAGE] ===
                if (bbSensorUnplugged)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2SensorUnplugged)) this.alarmMessage.Add(Strings.Spo2SensorUnplugged);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2SensorUnplugged)) this.alarmMessage.Remove(Strings.Spo2SensorUnplugged);
                }
                #endregion
                #region === bbNoFinger [MESSAGE] ===
                if (bbNoFinger)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2NoFingerInSensor)) this.alarmMessage.Add(Strings.Spo2NoFingerInSensor);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2NoFingerInSensor)) this.alarmMessage.Remove(Strings.Spo2NoFingerInSensor);
                }
                #endregion
                #region === bbSearchingFinger [MESSAGE] ===
                if (bbSearchingFinger)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2SearchingTooLong)) this.alarmMessage.Add(Strings.Spo2SearchingTooLong);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2SearchingTooLong)) this.alarmMessage.Remove(Strings.Spo2SearchingTooLong);
                }
                #endregion
                #region === bbSearchingPulse [MESSAGE] ===
                if (bbSearchingPulse)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2SearchingForPulse)) this.alarmMessage.Add(Strings.Spo2SearchingForPulse);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2SearchingForPulse)) this.alarmMessage.Remove(Strings.Spo2SearchingForPulse);
                }
                #endregion
                #region === bbSmallPulse [MESSAGE] ===
                if (bbSmallPulse)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2SmallPulse)) this.alarmMessage.Add(Strings.Spo2SmallPulse);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2SmallPulse)) this.alarmMessage.Remove(Strings.Spo2SmallPulse);
                }
                #endregion
                #region === bbLostPulse [MESSAGE] ===
                if (bbLostPulse)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2LostPulse)) this.alarmMessage.Add(Strings.Spo2LostPulse);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2LostPulse)) this.alarmMessage.Remove(Strings.Spo2LostPulse);
                }
                #endregion
                #region === bbArtifact [MESSAGE] ===
                if (bbArtifact)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2Artifact)) this.alarmMessage.Add(Strings.Spo2Artifact);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2Artifact)) this.alarmMessage.Remove(Strings.Spo2Artifact);
                }
                #endregion
                #region === spo2RangeAlarm [MESSAGE] ===
                if (this.spo2RangeAlarm)
                {
                    if (!this.alarmMessage.Contains(Strings.Spo2OutOfRange)) this.alarmMessage.Add(Strings.Spo2OutOfRange);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.Spo2OutOfRange)) this.alarmMessage.Remove(Strings.Spo2OutOfRange);
                }
                #endregion
                #region === lowBattery [MESSAGE] ===
                if (bbLowBattery)
                {
                    if (!this.alarmMessage.Contains(Strings.LowBattery)) this.alarmMessage.Add(Strings.LowBattery);
                }
                else
                {
                    if (this.alarmMessage.Contains(Strings.LowBattery)) this.alarmMessage.Remove(Strings.LowBattery);
                }
                #endregion
            }
            #endregion

            // On an active device: red tint with white text for physiological alarms or a nurse
            // call, yellow with black text for technical ones, otherwise the plain look. A message
            // is pulled from the queue only when none is already shown.
            if (!IsInactive())
            {
                this.Opacity = 1;
                this.showGraphBtn.IsEnabled = true;
                if (this.typeAPhysAlarm || this.typeBPhysAlarm || this.nurseCalling)
                {
                    // Alpha 0x80 makes the red tint half transparent; the yellow below is opaque.
                    this.mainBorder.Background = new SolidColorBrush(Color.FromArgb(0x80, 237, 28, 38));
                    this.NoAlarmContrast();

                    if (string.IsNullOrEmpty(tbAlarmMessage.Text) && alarmMessage.Count > 0)
                    {
                        tbAlarmMessage.Text = alarmMessage[0];
                        alarmMessage.Remove(tbAlarmMessage.Text);
                    }
                }
                else if (this.typeATechAlarm || this.typeBTechAlarm)
                {
                    this.mainBorder.Background = new SolidColorBrush(Color.FromArgb(0xFF, 237, 199, 28));
                    this.TechnicalAlarmContrast();

                    if (string.IsNullOrEmpty(tbAlarmMessage.Text) && alarmMessage.Count > 0)
                    {
                        tbAlarmMessage.Text = alarmMessage[0];
                        alarmMessage.Remove(tbAlarmMessage.Text);
                    }
                }
                else this.ClearAlarms();
            }
            else
            {
                // An inactive device is dimmed, cannot open its curve, loses synchronized (the
                // next frame sets it again from byte 28) and shows no alarms.
                this.Opacity = 0.5;
                this.showGraphBtn.IsEnabled = false;
                this.synchronized = false;
                this.ClearAlarms();
            }
        }
        #endregion
    }
}
