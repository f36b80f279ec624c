/*
 * Builds fixed 100-byte frames that tell one remote display what to show. The frames cover a page
 * of the patient list, the selected patient's details and curve, and the latest blood-pressure and
 * temperature readings. Each builder copies the same 17-byte header, writes a frame code at byte
 * 17 and payload from byte 18, and bumps any payload byte equal to ZigBee.StartDelimiter up by
 * one. It then writes a checksum into the last byte. The header is rebuilt whenever the id
 * changes. Page, screen, curve, the point queue and the setter-fed patient fields are kept between
 * calls and read by the builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Management;
using SpecialItems;

namespace Helios
{
    /// <summary>
    /// Representa um servidor de monitoração.
    /// </summary>
    public class Viewer
    {
        /// <summary>
        /// Divisor used to split an integer into a low byte (value minus quotient times 256) and a
        /// high byte (the quotient).
        /// </summary>
        private const int TWO_BYTES = 256;
        /// <summary>
        /// Number of patient slots per list page; page N covers list indexes N*8 to N*8+7.
        /// </summary>
        private const int DEVICES_IN_PAGE = 8;
        /// <summary>
        /// Milliseconds without an Update call after which IsInactive reports true.
        /// </summary>
        private const double INACTIVE_TIME = 10000;
        /// <summary>
        /// Paired by position with CORRECT_UNACCENTUATED: both hold 46 characters, and the
        /// character at index i is replaced by the one at the same index in the other string.
        /// </summary>
        private const string CORRECT_ACCENTUATED = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
        private const string CORRECT_UNACCENTUATED = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

        private ulong id;
        private byte page;
        /// <summary>
        /// Compared with ScreenCodes.Room in CurvePack to decide whether fresh points are taken
        /// from the queue.
        /// </summary>
        private byte screen = ScreenCodes.HomePage;
        /// <summary>
        /// Curve samples consumed by CurvePack, one per frame byte, PointsPerFrame at a time.
        /// </summary>
        private Queue<byte> points = new Queue<byte>(Constants.PointsQueueCapacity);
        /// <summary>
        /// Last frame of curve bytes; CurvePack resends it unchanged when the viewer is not on the
        /// Room screen.
        /// </summary>
        private byte[] bkpPoints = new byte[Constants.PointsPerFrame];
        /// <summary>
        /// Starts at DateTime.MinValue, so a new viewer counts as inactive until Update is first
        /// called.
        /// </summary>
        private DateTime updateTime = DateTime.MinValue;

        #region Header do pacote para o Viewer
        /// <summary>
        /// 6 + 8 + 2 + 1 = 17 bytes, filled by BuildHeader and copied into bytes 0 to 16 of every
        /// frame; bytes 5 to 12 carry the id.
        /// </summary>
        private byte[] header = new byte[6 + 8 + 2 + 1];
        #endregion

        #region Quadro de informações do monitorado
        private ulong bedId;
        private int patientNumber;

        #region Dados do paciente
        private string patientName = String.Empty;
        private string patientRoom = String.Empty;
        private string patientBed = String.Empty;
        #endregion

        /// <summary>
        /// Set through Localize and sent as bit 6 of byte 98 in the home-numbers and room-info
        /// frames.
        /// </summary>
        private bool calling;
        /// <summary>
        /// True only while a frame builder runs between its id checks and its return; read through
        /// IsBuildingPackage.
        /// </summary>
        private bool buildingPack;

        #region Dados do monitor
        private byte monitorBattery;
        #endregion

        #region Dados da monitoração
        private int patientBpm;
        private byte patientSpo2;
        private double patientSt;
        private byte alarmTypeA;
        private byte alarmTypeB;
        private byte monitoring;
        private byte curve;
        #endregion

        #endregion

        /// <summary>
        /// Leaves the header all zero and the id 0, so every builder returns null until ID is
        /// assigned, which also builds the header.
        /// </summary>
        public Viewer()
        {
            this.id = 0x00;
            this.page = 0;
            this.screen = ScreenCodes.HomePage;
            this.curve = CurveCode.NONE;
        }

        public Viewer(ulong id)
        {
            this.id = id;
            this.page = 0;
            this.screen = ScreenCodes.HomePage;
            this.curve = CurveCode.NONE;

            // The header depends on the id, so it must be built before any frame is produced.
            this.BuildHeader();
        }

        public Viewer(ulong id, byte page)
        {
            this.id = id;
            this.page = page;
            this.screen = ScreenCodes.HomePage;
            this.curve = CurveCode.NONE;

            this.BuildHeader();
        }

        public Viewer(ulong id, byte page, byte screen)
        {
            this.id = id;
            this.page = page;
            this.screen = screen;
            this.curve = CurveCode.NONE;

            this.BuildHeader();
        }

        #region Métodos públicos comuns
        public ulong ID
        {
            set 
            {
                // Assigning the id rebuilds the header so later frames carry the new id.
                this.id = value;
                this.BuildHeader();
            }
            get { return this.id; }
        }

        public byte Page
        {
            set { this.page = value; }
            get { return this.page; }
        }

        public byte Screen
        {
            set { this.screen = value; }
            get { return this.screen; }
        }
       
        public Queue<byte> Points
        {
            set { this.points = value; }
            get { return this.points; }
        }

        public byte[] BkpPoints
        {
            set { this.bkpPoints = value; }
            get { return this.bkpPoints; }
        }

        public void Update()
        {
            this.updateTime = DateTime.Now;
        }

        public bool IsInactive()
        {
            // With updateTime still MinValue the elapsed time is huge, so this is true before the
            // first Update.
            return DateTime.Now.Subtract(this.updateTime).TotalMilliseconds > INACTIVE_TIME;
        }

        #endregion

        #region Métodos e atributos de dados para o display
        /// <summary>
        /// BedID da cama
        /// </summary>
        public ulong BedId
        {
            set { this.bedId = value; }
            get { return this.bedId; }
        }

        public int PatientNumber
        {
            set { this.patientNumber = value; }
            get { return this.patientNumber; }
        }

        public string PatientName
        {
            set { this.patientName = value; }
        }

        public string PatientRoom
        {
            set { this.patientRoom = value; }
        }

        public string PatientBed
        {
            set { this.patientBed = value; }
        }

        /// <summary>
        /// Status da bateria do monitor em porcentagem.
        /// </summary>
        public byte MonitorBattery
        {
            set { this.monitorBattery = value; }
        }

        public int PatientBPM
        {
            set { this.patientBpm = value; }
        }

        public byte PatientSPO2
        {
            set { this.patientSpo2 = value; }
        }

        public double PatientST
        {
            set { this.patientSt = value; }
        }

        /// <summary>
        /// Define o Byte1 das os alarmes técnicos e fisiológicos.
        /// Bits:
        /// B7 - Equipment or Patient Event(low battery)
        /// B6 - Disconnected Lead Alarm(None)
        /// B5 - Noise Alarm(Not manage)
        /// B4 - (physiological, no-critical) HR < ap_th_obj.nLimLowYellow
        /// B3 - (physiological, critical) HR >= ap_th_obj.nLimLowRed
        /// B2 - (physiological, no-critical) HR > ap_th_obj.nLimHighYellow
        /// B1 - (physiological, critical) HR >= ap_th_obj.nLimHighRed
        /// B0 - Standstill in alarm log mode, unacknowledged
        /// </summary>
        public byte AlarmTypeA
        {
            set { this.alarmTypeA = value; }
        }

        /// <summary>
        /// Define o Byte2 das os alarmes fisiológicos.
        /// Bits:
        /// B7 - None
        /// B6 - None
        /// B5 - None
        /// B4 - (physiological, no-critical) SpO2 < ap_th_obj_.nLimLowYellow
        /// B3 - (physiological, critical) SpO2 >= ap_th_obj_.nLimLowRed
        /// B2 - (physiological, no-critical) SpO2 > ap_th_obj_.nLimHighYellow
        /// B1 - (physiological, critical) SpO2 >= ap_th_obj_.nLimHighRed
        /// B0 - None
        /// </summary>
        public byte AlarmTypeB
        {
            set { this.alarmTypeB = value; }
        }

        /// <summary>
        /// Define o status da monitoração.
        /// Bits (bits 7 até 2 "don't care"):
        /// B1 : 0 = standstill; 1 = earmarked for discharge.
        /// B0 : 0 = acquiring data; 1 = no transmission.
        /// </summary>
        public byte Monitoring
        {
            set { this.monitoring = value; }
        }

        /// <summary>
        /// Define o status da curva.
        /// Bits (bits 7 e 6 padrao "10"):
        /// b5 - Curva 12 pontos per second
        /// b4 - Curva 60 pontos per second
        /// b3 - Curva 120 pontos per second
        /// b2 - Curva 300 pontos per second
        /// b1 - Automatic Zero(Nao usa - sempre 0)
        /// b0 - Defibrilation(Nao usa - sempre 0)
        /// </summary>
        public byte Curve
        {
            set { this.curve = value; }
            get { return this.curve;  } 
        }

        #endregion

        public void Localize(bool call)
        {
            this.calling = call;
        }

        public bool IsCalling()
        {
            return this.calling;
        }

        public bool IsBuildingPackage()
        {
            return this.buildingPack;
        }

        #region Métodos de construção de pacotes para o ViewerCCD
        /// <summary>
        /// Pacote de dados da última medição da PANI.
        /// </summary>
        public byte[] LastPaniMeasure(DeviceScreen device, bool ackNewMeasure)
        {
            // An id of 0 means no target; the builder returns null and leaves buildingPack
            // untouched.
            if (this.id.Equals(0x00))
                return null;

            this.buildingPack = true;
            int sumPack = 0;
            int aux = 0;

            // New array, so every byte not written below stays zero; the last byte is reserved for
            // the checksum.
            byte[] analysisPack = new byte[100];
            for (int i = 0; i < this.header.Length; i++)
                analysisPack[i] = this.header[i];

            analysisPack[17] = FrameCodes.PaniAnswer;
            aux = Int32.Parse(device.PaniDateTime.ToString("dd"));
            analysisPack[18] = (byte)aux;
            aux = Int32.Parse(device.PaniDateTime.ToString("MM"));
            analysisPack[19] = (byte)aux;

            // The year goes low byte first: quotient by 256 into byte 21, remainder into byte 20.
            aux = Int32.Parse(device.PaniDateTime.ToString("yyyy")) / TWO_BYTES;
            analysisPack[21] = (byte)aux;
            aux = Int32.Parse(device.PaniDateTime.ToString("yyyy")) - (aux * TWO_BYTES);
            analysisPack[20] = (byte)aux;

            aux = Int32.Parse(device.PaniDateTime.ToString("HH"));
            analysisPack[22] = (byte)aux;

            analysisPack[23] = (byte)Int32.Parse(device.PaniDateTime.ToString("mm"));

            // Blank or whitespace values leave their two bytes zero; other non-numeric text makes
            // Int32.Parse throw FormatException. Example: systole "300" gives 300/256 = 1 into
            // byte 25 and 300 - 256 = 44 into byte 24.
            if (!String.IsNullOrWhiteSpace(device.Systole))
            {
                aux = Int32.Parse(device.Systole) / TWO_BYTES;
                analysisPack[25] = (byte)aux;
                aux = Int32.Parse(device.Systole) - (aux * TWO_BYTES);
                analysisPack[24] = (byte)aux;
            }

            if (!String.IsNullOrWhiteSpace(device.Diastole))
            {
                aux = Int32.Parse(device.Diastole) / TWO_BYTES;
                analysisPack[27] = (byte)aux;
                aux = Int32.Parse(device.Diastole) - (aux * TWO_BYTES);
                analysisPack[26] = (byte)aux;
            }

            if (!String.IsNullOrWhiteSpace(device.Average))
            {
                aux = Int32.Parse(device.Average) / TWO_BYTES;
                analysisPack[29] = (byte)aux;
                aux = Int32.Parse(device.Average) - (aux * TWO_BYTES);
                analysisPack[28] = (byte)aux;
            }

            // Byte 30 is 1 when the caller flags the reading as new, otherwise 0.
            analysisPack[30] = (ackNewMeasure == true) ? (byte)1 : (byte)0;

            //Ajustes do tipo Byte stuffing.
            for (int i = 18; i < analysisPack.Length; i++)
                if (analysisPack[i].Equals(ZigBee.StartDelimiter))
                    analysisPack[i]++;

            //Ajustes de cálculo do checksum.
            for (int i = 3; i < analysisPack.Length; i++)
                sumPack += analysisPack[i];
            // The sum runs from byte 3 to the end, after stuffing, so it covers the bytes as sent;
            // the last byte is still zero at this point. Only the low 8 bits are kept and
            // subtracted from 0xFF: a sum of 0x1234 gives 0xFF - 0x34 = 0xCB.
            sumPack = 0xFF - (sumPack & 0x00FF);
            analysisPack[analysisPack.Length - 1] = (byte)sumPack;

            // Cleared only on the normal return path; an exception thrown earlier leaves the flag
            // set.
            this.buildingPack = false;

            return analysisPack;
        }

        /// <summary>
        /// Pacote de dados da última medição do TEMP.
        /// </summary>
        public byte[] LastTemperatureMeasure(DeviceScreen device, bool ackNewMeasure)
        {
            // Same layout as the blood-pressure frame through byte 23, but with TempAnswer as the
            // frame code and one value field.
            if (this.id.Equals(0x00))
                return null;

            this.buildingPack = true;
            int sumPack = 0;
            double aux = 0;

            byte[] analysisPack = new byte[100];
            for (int i = 0; i < this.header.Length; i++)
                analysisPack[i] = this.header[i];

            // sumPack is reused here as scratch for the date fields before it serves as the
            // checksum sum.
            analysisPack[17] = FrameCodes.TempAnswer;

            sumPack = Int32.Parse(device.TempDateTime.ToString("dd"));
            analysisPack[18] = (byte)sumPack;
            sumPack = Int32.Parse(device.TempDateTime.ToString("MM"));
            analysisPack[19] = (byte)sumPack;

            sumPack = Int32.Parse(device.TempDateTime.ToString("yyyy")) / TWO_BYTES;
            analysisPack[21] = (byte)sumPack;
            sumPack = Int32.Parse(device.TempDateTime.ToString("yyyy")) - (sumPack * TWO_BYTES);
            analysisPack[20] = (byte)sumPack;

            sumPack = Int32.Parse(device.TempDateTime.ToString("HH"));
            analysisPack[22] = (byte)sumPack;

            analysisPack[23] = (byte)Int32.Parse(device.TempDateTime.ToString("mm"));

            if (!String.IsNullOrWhiteSpace(device.Temperature))
            {
                // The temperature is sent as tenths in two bytes. Example: 36.5 becomes 365;
                // floor(365/256) = 1 goes to byte 25 and 365 - 256 = 109 to byte 24.
                aux = (Double.Parse(device.Temperature) * 10) / TWO_BYTES;
                analysisPack[25] = (byte)Math.Floor(aux);
                aux = (Double.Parse(device.Temperature) * 10) - ((int)Math.Floor(aux) * TWO_BYTES);
                analysisPack[24] = (byte)aux;
            }

            // The new-reading flag sits at byte 26 here, not at byte 30 as in the blood-pressure
            // frame.
            analysisPack[26] = (ackNewMeasure == true) ? (byte)1 : (byte)0;

            //Ajustes do tipo Byte stuffing.
            for (int i = 18; i < analysisPack.Length; i++)
                if (analysisPack[i].Equals(ZigBee.StartDelimiter))
                    analysisPack[i]++;

            //Ajustes de cálculo do checksum.
            sumPack = 0;
            // sumPack still held the hour value, so it is reset to zero just before this loop;
            // otherwise the checksum would be offset by that hour.
            for (int i = 3; i < analysisPack.Length; i++)
                sumPack += analysisPack[i];
            sumPack = 0xFF - (sumPack & 0x00FF);
            analysisPack[analysisPack.Length - 1] = (byte)sumPack;

            this.buildingPack = false;

            return analysisPack;
        }

        /// <summary>
        /// Pacote de dados de textos de uma determinada página da tela de Home do CCD.
        /// </summary>
        public byte[] HomePageTextPack(List<DeviceScreen> deviceScreenList)
        {
            // Fills room and bed text for the eight slots of the current page; slots past the list
            // end or with an inactive device stay zero.
            if (this.id.Equals(0x00))
                return null;

            this.buildingPack = true;
            byte[] analysisPack = new byte[100];

            for (int i = 0; i < this.header.Length; i++)
                analysisPack[i] = this.header[i];

            analysisPack[17] = FrameCodes.PatientsListText;

            // The page selects a window of the shared list. Example: page 1 scans list indexes 8
            // to 15.
            int frmPacket = this.page * DEVICES_IN_PAGE;
            for (int frm = frmPacket; frm < (frmPacket + DEVICES_IN_PAGE); frm++)
            {
                if ((frm < deviceScreenList.Count) && (!deviceScreenList[frm].IsInactive()))
                {

                    // ASCII encoding turns any non-ASCII character into '?'; unlike the patient
                    // name, room and bed are not passed through RemoveAccent.
                    byte[] room = Encoding.ASCII.GetBytes(deviceScreenList[frm].Room);
                    byte[] bed = Encoding.ASCII.GetBytes(deviceScreenList[frm].Bed);

                    int numField = 0;
                    // Maps the list index to its slot position on the page: 18 + 8 * (index mod
                    // 8), listed for indexes 0 to 23. Example: index 10 gives 34, so room goes to
                    // bytes 34 to 37 and bed to 38 to 41.
                    switch (frm)
                    {
                        case 0x00:
                        case 0x08:
                        case 0x10:
                            numField = 18;
                            break;

                        case 0x01:
                        case 0x09:
                        case 0x11:
                            numField = 26;
                            break;

                        case 0x02:
                        case 0x0A:
                        case 0x12:
                            numField = 34;
                            break;

                        case 0x03:
                        case 0x0B:
                        case 0x13:
                            numField = 42;
                            break;

                        case 0x04:
                        case 0x0C:
                        case 0x14:
                            numField = 50;
                            break;

                        case 0x05:
                        case 0x0D:
                        case 0x15:
                            numField = 58;
                            break;

                        case 0x06:
                        case 0x0E:
                        case 0x16:
                            numField = 66;
                            break;

                        case 0x07:
                        case 0x0F:
                        case 0x17:
                            numField = 74;
                            break;
                    }

                    //Room
                    for (int i = numField; i < (numField + 4); i++)
                        if ((i - numField) < room.Length)
                            analysisPack[i] = room[i - numField];
                        else
                            analysisPack[i] = 0x00;

                    //Bed
                    for (int i = (numField + 4); i < (numField + 8); i++)
                        if ((i - (numField + 4)) < bed.Length)
                            analysisPack[i] = bed[i - (numField + 4)];
                        else
                            analysisPack[i] = 0x00;
                }
            }

            //Ajustes do tipo Byte stuffing.
            for (int i = 18; i < analysisPack.Length; i++)
                if (analysisPack[i].Equals(ZigBee.StartDelimiter))
                    analysisPack[i]++;

            //Ajustes de cálculo do checksum.
            int sumPack = 0;
            for (int i = 3; i < analysisPack.Length; i++)
                sumPack += analysisPack[i];
            sumPack = 0xFF - (sumPack & 0x00FF);
            analysisPack[analysisPack.Length - 1] = (byte)sumPack;

            this.buildingPack = false;

            return analysisPack;
        }

        /// <summary>
        /// Pacote de dados de números de uma determinada página da tela de Home.
        /// </summary>
        public byte[] HomePageNumbersPack(List<DeviceScreen> deviceScreenList)
        {
            // Sends numeric readings for the eight slots of the current page, plus page and alert
            // flags.
            if (this.id.Equals(0x00))
                return null;

            this.buildingPack = true;
            byte[] analysisPack = new byte[100];

            //Todo byte do pacote de Home deve iniciar zerado.
            for (int i = 0; i < this.header.Length; i++)
                analysisPack[i] = this.header[i];
            // The array is already zero, but this loop resets everything from byte 17 on before
            // the fields are written.
            for (int i = 17; i < analysisPack.Length; i++)
                analysisPack[i] = 0x00;

            analysisPack[17] = FrameCodes.PatientsListNumber;

            int frmPacket = this.page * DEVICES_IN_PAGE;
            for (int frm = 0; frm < DEVICES_IN_PAGE; frm++)
            {
                // Uses index <= Count - 1, so an empty list yields -1 and no slot is filled; each
                // slot's presence flag at 66 + slot is 1 only when filled.
                if (((frm + frmPacket) <= (deviceScreenList.Count - 1)) && (!deviceScreenList[frm + frmPacket].IsInactive()))
                {
                    // BPM goes low byte first. Example: 300 = 0x012C gives 0x2C at 18 + 2*slot and
                    // 0x01 at the next byte. SpO2, battery and the two alarm bytes follow in their
                    // own fixed ranges.
                    analysisPack[18 + (2 * frm)] = (byte)deviceScreenList[frm + frmPacket].BPM;
                    analysisPack[18 + (2 * frm) + 1] = (byte)(deviceScreenList[frm + frmPacket].BPM >> 8);
                    analysisPack[34 + frm] = deviceScreenList[frm + frmPacket].SPO2;
                    analysisPack[42 + frm] = deviceScreenList[frm + frmPacket].Battery;
                    analysisPack[50 + (2 * frm)] = deviceScreenList[frm + frmPacket].AlarmTypeAToViewer;
                    analysisPack[51 + (2 * frm)] = deviceScreenList[frm + frmPacket].AlarmTypeBToViewer;
                    analysisPack[66 + frm] = 0x01;
                }
                else
                    analysisPack[66 + frm] = 0x00;
            }

            // The page number is sent 1-based: page 0 is sent as 1.
            analysisPack[74] = (byte)(this.page + 1);

            // Scans the whole list, not only the current page. Bit 0 of byte 98 marks a
            // physiological alarm at indexes 0 to 7, and bit 1 marks one at 8 to 15; alarms at
            // higher indexes set no bit.
            foreach (DeviceScreen deviceScreen in deviceScreenList)
            {
                if (deviceScreen.IsAlarmingPhysiological())
                {
                    // IndexOf returns the first matching position, which is the slot the bit is
                    // chosen by.
                    int index = deviceScreenList.IndexOf(deviceScreen);
                    if (index < Viewer.DEVICES_IN_PAGE)
                        analysisPack[98] |= 0x01;
                    else if (index < (Viewer.DEVICES_IN_PAGE * 2))
                        analysisPack[98] |= 0x02;
                }
            }

            if (this.calling)
                analysisPack[98] |= 0x40;
            
            // Bit 7 of byte 98 is set in every home-numbers frame.
            analysisPack[98] |= 0x80;

            //Ajustes do tipo Byte stuffing.
            for (int i = 18; i < analysisPack.Length; i++)
                if (analysisPack[i].Equals(ZigBee.StartDelimiter))
                    analysisPack[i]++;

            //Ajustes de cálculo do checksum.
            int sumPack = 0;
            for (int i = 3; i < analysisPack.Length; i++)
                sumPack += analysisPack[i];
            sumPack = 0xFF - (sumPack & 0x00FF);
            analysisPack[analysisPack.Length - 1] = (byte)sumPack;

            this.buildingPack = false;

            return analysisPack;
        }

        /// <summary>
        /// Pacote de dados de texto do nome completo do paciente selecionado.
        /// </summary>
        public byte[] RoomInfoPack(DeviceScreen ds, bool otherAlarming, bool manualChangedCurve)
        {
            // Also needs a selected bed: bedId 0 returns null. The text and numbers come from the
            // setter-fed fields, not from the DeviceScreen argument.
            if (this.id.Equals(0x00))
                return null;
            if (this.bedId.Equals(0x00))
                return null;

            this.buildingPack = true;
            byte[] analysisPack = new byte[100];

            for (int i = 0; i < this.header.Length; i++)
                analysisPack[i] = this.header[i];

            analysisPack[17] = FrameCodes.SinglePatientText;

            // Accents are replaced first so ASCII encoding keeps the base letters. The name fills
            // 32 bytes (18 to 49), room and bed 4 bytes each, and is cut or space-padded to fit.
            // Bytes 58 to 85 stay zero.
            byte[] patientName_bytes = Encoding.ASCII.GetBytes(RemoveAccent(this.patientName));
            byte[] patientRoom_bytes = Encoding.ASCII.GetBytes(this.patientRoom);
            byte[] patientBed_bytes = Encoding.ASCII.GetBytes(this.patientBed);

            //Name
            for (int i = 18; i < 50; i++)
                if ((i - 18) < patientName_bytes.Length)
                    analysisPack[i] = patientName_bytes[i - 18];
                else
                    analysisPack[i] = 0x20;

            //Room
            for (int i = 50; i < 54; i++)
                if ((i - 50) < patientRoom_bytes.Length)
                    analysisPack[i] = patientRoom_bytes[i - 50];
                else
                    analysisPack[i] = 0x20;

            //Bed
            for (int i = 54; i < 58; i++)
                if ((i - 54) < patientBed_bytes.Length)
                    analysisPack[i] = patientBed_bytes[i - 54];
                else
                    analysisPack[i] = 0x20;

            analysisPack[86] = (byte)(patientBpm & 0xFF);
            analysisPack[87] = (byte)(patientBpm >> 8);

            analysisPack[88] = patientSpo2;

            // ST goes as a magnitude in tenths plus a sign byte. Example: -1.25 becomes -12.5,
            // then 12.5; the byte cast drops the fraction, so byte 89 is 12 and byte 90 is 0. Byte
            // 90 is 1 for zero or positive values.
            double aux = patientSt * 10;
            if (aux < 0) aux *= -1;

            analysisPack[89] = (byte)aux;
            analysisPack[90] = (patientSt >= 0) ? (byte)0x01 : (byte)0x00;

            analysisPack[91] = alarmTypeA;
            analysisPack[92] = alarmTypeB;
            analysisPack[93] = monitorBattery;

            // Only bits 0 and 1 of monitoring are kept and moved to bits 2 and 3, with bit 7
            // always set. Example: 0x03 gives 0x0C | 0x80 = 0x8C.
            analysisPack[94] = (byte)((this.monitoring & 0x03) << 2);
            analysisPack[94] |= 0x80;

            analysisPack[95] = curve;
            analysisPack[96] = (manualChangedCurve == true) ? (byte)0x01 : (byte)0x00;

            // Converts the patient's list position into a 1-based slot on the current page.
            // Example: patientNumber 10 on page 1 gives 10 + 1 - 8 = 3.
            analysisPack[97] = (byte)(this.patientNumber + 1 - (this.page * DEVICES_IN_PAGE));

            // Bit 0 means another patient is alarming, bit 6 means the viewer is being called, and
            // bit 7 is always set.
            analysisPack[98] = (otherAlarming == true) ? (byte)0x01 : (byte)0x00;
            analysisPack[98] |= (byte)((this.calling == true) ? 0x40 : 0x00);
            analysisPack[98] |= 0x80;

            //Ajustes do tipo Byte stuffing.
            for (int i = 18; i < analysisPack.Length; i++)
                if (analysisPack[i].Equals(ZigBee.StartDelimiter))
                    analysisPack[i]++;

            //Ajustes de cálculo do checksum.
            int sumPack = 0;
            for (int i = 3; i < analysisPack.Length; i++)
                sumPack += analysisPack[i];
            sumPack = 0xFF - (sumPack & 0x00FF);
            analysisPack[analysisPack.Length - 1] = (byte)sumPack;

            this.buildingPack = false;

            return analysisPack;
        }

        /// <summary>
        /// Pacote de dados de curvas do paciente selecionado.
        /// </summary>
        public byte[] CurvePack(DeviceScreen ds)
        {
            // Needs both an id and a selected bed, like the room-info frame.
            if (this.id.Equals(0x00))
                return null;
            if (this.bedId.Equals(0x00))
                return null;

            this.buildingPack = true;
            byte[] analysisPack = new byte[100];

            for (int i = 0; i < this.header.Length; i++)
                analysisPack[i] = this.header[i];

            analysisPack[17] = FrameCodes.SinglePatientNumber;

            for (int i = 0; i < Constants.PointsPerFrame; i++)
            {
                // Only on the Room screen are new points taken. PANI or TEMP curves, or an empty
                // queue, give zero bytes; otherwise each point is dequeued and consumed. On other
                // screens the previous bkpPoints are resent.
                if (this.screen.Equals(ScreenCodes.Room))
                {
                    if ((this.curve.Equals(CurveCode.PANI)) || (this.curve.Equals(CurveCode.TEMP)) || (this.points.Count <= 0))
                        this.bkpPoints[i] = 0x00;
                    else
                        this.bkpPoints[i] = this.points.Dequeue();
                }

                // Curve bytes start at byte 24; bytes 18 to 23 stay zero.
                analysisPack[i + 24] = this.bkpPoints[i];
            }

            // Written after the point loop, so byte 92 is zero even when a point lands there.
            analysisPack[92] = 0x00;

            //Ajustes do tipo Byte stuffing.
            for (int i = 18; i < analysisPack.Length; i++)
                if (analysisPack[i].Equals(ZigBee.StartDelimiter))
                    analysisPack[i]++;

            //Ajustes de cálculo do checksum.
            int sumPack = 0;
            for (int i = 3; i < analysisPack.Length; i++)
                sumPack += analysisPack[i];
            sumPack = 0xFF - (sumPack & 0x00FF);
            analysisPack[analysisPack.Length - 1] = (byte)sumPack;

            this.buildingPack = false;

            return analysisPack;
        }
        #endregion
        #region Métodos privados

        /// <summary>
        /// Rebuilds bytes 0 to 16 from constants and the current id; every frame builder copies
        /// this array.
        /// </summary>
        private void BuildHeader()
        {
            this.header[0x00] = ZigBee.StartDelimiter;
            this.header[0x01] = 0x00;
            this.header[0x02] = 0x60;
            this.header[0x03] = 0x10;
            this.header[0x04] = 0x00;

            // BitConverter returns the id in host byte order; copying it in reverse puts the most
            // significant byte first on a little-endian host. Example: 0x0102030405060708 fills
            // bytes 5 to 12 with 01 02 03 04 05 06 07 08.
            byte[] id = BitConverter.GetBytes(this.id);

            this.header[0x05] = id[0x07];
            this.header[0x06] = id[0x06];
            this.header[0x07] = id[0x05];
            this.header[0x08] = id[0x04];
            this.header[0x09] = id[0x03];
            this.header[0x0A] = id[0x02];
            this.header[0x0B] = id[0x01];
            this.header[0x0C] = id[0x00];

            this.header[0x0D] = 0xFF;
            this.header[0x0E] = 0xFE;
            this.header[0x0F] = 0x00;
            this.header[0x10] = 0x00;
        }

        /// <summary>
        /// Método que remove acentos de uma string.
        /// </summary>
        private static string RemoveAccent(string text)
        {
            // Each pass replaces every occurrence of one accented character with its unaccented
            // partner. Characters outside the list pass through unchanged.
            for (int i = 0; i < CORRECT_ACCENTUATED.Length; i++)
                text = text.Replace(CORRECT_ACCENTUATED[i].ToString(), CORRECT_UNACCENTUATED[i].ToString());

            return text;
        }
        #endregion
    }
}
