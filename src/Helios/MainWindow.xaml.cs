/*
 * Connects to a USB serial coordinator found through WMI and turns the fixed-length radio frames
 * it receives into per-monitor state and a single viewer's state, then sends configuration and
 * display packets back through the same port. Frames are assembled in the DataReceived handler,
 * which updates devices on the UI thread, fills per-bed point queues and follows the viewer's
 * screen, curve and page. Four background threads loop for the window's lifetime: HandleDevices
 * times configuration packets and removes monitors that turn off, HandleViewer streams home-page
 * or room data and curve points to the viewer, FastPlot drains the shown monitor's points into the
 * graph, and SoundAlarm plays alarm sounds and animates the localize button. They all share
 * activeDevices, the viewer object, the two curve-change flags and the point counters, and they
 * marshal UI changes through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO.Ports;
using System.Threading;
using System.Management;
using System.Windows.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Media;
using System.ComponentModel;
using SpecialItems;
using System.Text.RegularExpressions;

namespace Helios
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by the receive handler, which reads it, and by every thread that calls
        /// SendPackage, which writes to it; the constructor opens it only after the worker threads
        /// have started, and the exit button closes it.
        /// </summary>
        SerialPort serialCommPort;
        /// <summary>
        /// The four workers are background threads, so they never need to be joined: each runs an
        /// endless loop and ends with the process.
        /// </summary>
        Thread devicesThread;
        Thread graphicsThread;
        Thread viewerThread;
        Thread beepAlarmsThread;
        /// <summary>
        /// Index of the last byte stored in formatedFrame; 0 means the next start delimiter begins
        /// a frame. It persists across DataReceived calls, so a frame can be split over several
        /// port reads.
        /// </summary>
        int receiveCount = 0;
        /// <summary>
        /// Set when a curve change starts at this station (a graph tab change or the viewer
        /// entering a room from the home page). While it is set, the curve reported by the viewer
        /// is not adopted and HandleViewer does not push the viewer's curve to the bed; it clears
        /// once the viewer reports the same curve.
        /// </summary>
        bool curveChangedByMonitoring = false;
        /// <summary>
        /// Set in DeviceEvent when a curve change on the monitor forces the viewer to DII; like the
        /// other flag it blocks adopting the viewer's curve until the viewer echoes it back.
        /// </summary>
        bool curveChangedByDevice = false;
        /// <summary>
        /// Counts curve points sent in CurvePack by HandleViewer; DataReceived resets it when it
        /// reaches PointsQueueCapacity, clearing the viewer queue if that queue is full.
        /// </summary>
        int pointSentToViewer = 0;
        /// <summary>
        /// Incremented twice per FastPlot pass, whether or not a point was actually dequeued, and
        /// reset by DataReceived once it reaches 780.
        /// </summary>
        int plottedPoints = 0;

        /// <summary>
        /// List positions are the patient numbers the viewer uses. OrderDeviceList replaces this
        /// reference instead of editing it in place, which is why readers copy it before iterating.
        /// </summary>
        List<DeviceScreen> activeDevices = new List<DeviceScreen>(Constants.MaximumDevices);
        /// <summary>
        /// An inactive viewer takes the id of the first viewer frame it receives; after that,
        /// frames from other viewer ids are ignored.
        /// </summary>
        Viewer viewer = new Viewer();
        
        /// <summary>
        /// Frame assembly buffer: index 0 holds the start delimiter and indices 1 to 97 hold the
        /// body. The frame is processed when receiveCount reaches 97, so only indices 0 to 97 are
        /// used.
        /// </summary>
        byte[] formatedFrame = new byte[100];

        public MainWindow()
        {
            // The UI culture is set before InitializeComponent so that the localized resource
            // strings are looked up in the configured language.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigFile.ReadConfig(ConfigFile.ConfigFileType.ApplicationSettings, "Language"));
            InitializeComponent();
            // Graph visibility, monitoring and curve changes go to GraphEvent; a language choice
            // from the menu hides the menu in LangMenuChanged.
            graphGrid.PropertyChanged += new PropertyChangedEventHandler(GraphEvent);
            (langMenu.Child as LanguageMenu).PropertyChanged += new PropertyChangedEventHandler(LangMenuChanged);

            // CommPortName runs a WMI query, and it is called again when the port is created, so
            // the query runs twice on a normal start.
            if (String.IsNullOrWhiteSpace(CommPortName()))
            {
                MessageBox.Show(Helios.Resources.Strings.NotFoundCoordinator, String.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                // Shutdown does not leave the constructor by itself; the else branch is what keeps
                // the threads and the port from being created when no coordinator is found.
                Application.Current.Shutdown();
            }
            else
            {
                // Binds the list box to the current list object; every later replacement of
                // activeDevices rebinds it.
                listboxTarget.ItemsSource = activeDevices;

                // The threads start before the port opens; until frames arrive they loop over an
                // empty device list and an inactive viewer.
                devicesThread = new Thread(HandleDevices);
                devicesThread.IsBackground = true;
                devicesThread.Start();

                viewerThread = new Thread(HandleViewer);
                viewerThread.IsBackground = true;
                viewerThread.Start();

                graphicsThread = new Thread(FastPlot);
                graphicsThread.IsBackground = true;
                graphicsThread.Start();

                beepAlarmsThread = new Thread(SoundAlarm);
                beepAlarmsThread.IsBackground = true;
                beepAlarmsThread.Start();

                // 115200 baud, no parity, 8 data bits, one stop bit. DataReceived is raised on a
                // thread other than the UI thread, so it reaches the UI through the Dispatcher.
                serialCommPort = new SerialPort(CommPortName(), 115200, Parity.None, 8, StopBits.One);
                serialCommPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
                // Any exception thrown by Open is not caught here and leaves the constructor.
                serialCommPort.Open();

                // The version shown in the logo tooltip comes from the file version of the running
                // assembly.
                Assembly thisAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(thisAssembly.Location);
                Canvas logoCanvas = logoImg.Child as Canvas;
                StackPanel tooltip = logoCanvas.ToolTip as StackPanel;

                // The third child of the tooltip panel holds the version text.
                TextBlock version = tooltip.Children[2] as TextBlock;
                if (fileVersion.ProductBuildPart > 0)
                    version.Text = String.Format(Helios.Resources.Strings.VersionRevisionBuild, fileVersion.ProductMajorPart, fileVersion.ProductMinorPart, fileVersion.ProductBuildPart, fileVersion.ProductPrivatePart);
                else
                    version.Text = String.Format(Helios.Resources.Strings.VersionRevision, fileVersion.ProductMajorPart, fileVersion.ProductMinorPart, fileVersion.ProductBuildPart);
            }
        }

        /// <summary>
        /// Returns the COM name of the first working Plug and Play device whose Name contains the
        /// manufacturer text and whose DeviceID contains the board text. It returns an empty string
        /// when none matches, which the constructor treats as no coordinator present.
        /// </summary>
        string CommPortName()
        {
            string port = String.Empty;

            string boardManufacturer = "USB Serial Port";
            string boardName = "PID_6001";

            // ConfigManagerErrorCode = 0 limits the query to devices that Windows reports as
            // working, so a disabled or failed adapter is never picked.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
            using (var allPNPDevices = searcher.Get())
            foreach (var device in allPNPDevices)
            {
                // Either property may be missing or not a string; the as casts then yield null,
                // and the null checks below skip that device.
                string deviceName = device["Name"] as string;
                string deviceIDProperty = device["DeviceID"] as string;

                if (!String.IsNullOrWhiteSpace(deviceName) &&
                    deviceName.Contains(boardManufacturer) &&
                    !String.IsNullOrWhiteSpace(deviceIDProperty) &&
                    deviceIDProperty.Contains(boardName))
                {
                    // Captures "COM" followed by one or two digits from the friendly name, so a
                    // name ending in "(COM7)" gives "COM7". If several matches occur, the last one
                    // is kept.
                    MatchCollection matches = Regex.Matches(deviceName, @"(?<1>COM[0-9]{1,2})", RegexOptions.Singleline);
                    foreach (Match match in matches)
                    {
                        port = match.Groups[1].Value;
                    }
                    // Stops at the first matching device that yields a port name; a matching
                    // device without a COM name lets the search go on.
                    if (!String.IsNullOrWhiteSpace(port))
                        break;
                }
            }
            return port;
        }

        /// <summary>
        /// Each incoming byte is appended to formatedFrame. A start delimiter only resets assembly
        /// when receiveCount is 0; any other byte is stored at the next index. At 97 stored bytes
        /// the frame is processed and assembly restarts. Byte 15 decides whether the frame comes
        /// from a monitor or from the viewer.
        /// </summary>
        void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (sender is SerialPort)
            {
                SerialPort sp = (SerialPort)sender;
                // The buffer is sized to the bytes available at this moment; bytes that arrive
                // later raise the event again.
                byte[] rxData = new byte[sp.BytesToRead];
                sp.Read(rxData, 0, rxData.Length);

                for (int i = 0; i < rxData.Length; i++)
                {
                    // A delimiter byte seen in the middle of a frame is stored as data, because
                    // this branch needs receiveCount to be 0.
                    if (rxData[i] == ZigBee.StartDelimiter && receiveCount == 0)
                        formatedFrame[0] = ZigBee.StartDelimiter;
                    else
                    {
                        receiveCount++;
                        formatedFrame[receiveCount] = rxData[i];
                    }

                    // The counter is reset before processing, so the byte after this frame starts
                    // a new one. The frame is then used only if index 0 still holds the delimiter.
                    if (receiveCount >= 97)
                    {
                        receiveCount = 0;
                        if (formatedFrame[0] == ZigBee.StartDelimiter)
                        {
                            // Bytes 4 to 11 form the 64-bit sender id in big-endian order; byte 4
                            // is the most significant. For example, seven zero bytes followed by
                            // 0x05 give id 5.
                            ulong id =
                                ((ulong)formatedFrame[4]) << 56 |
                                ((ulong)formatedFrame[5]) << 48 |
                                ((ulong)formatedFrame[6]) << 40 |
                                ((ulong)formatedFrame[7]) << 32 |
                                ((ulong)formatedFrame[8]) << 24 |
                                ((ulong)formatedFrame[9]) << 16 |
                                ((ulong)formatedFrame[10]) << 8 |
                                formatedFrame[11];

                            // Monitor frames update the device list, the graph queue and the
                            // viewer queue; viewer frames drive the viewer's screen, curve and
                            // page state.
                            if (formatedFrame[15] == ZigBee.HeliosDeviceID)
                            {
                                // Invoke blocks until DecodeData has run on the UI thread, so a
                                // device it just added is already in activeDevices when it is
                                // looked up next.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    DecodeData(formatedFrame, id);
                                }));

                                // The lookup is null when the list was full or the new device
                                // asked to turn off, and then the frame's curve samples are
                                // dropped.
                                DeviceScreen ds1 = FindDeviceById(id);

                                if (ds1 != null)
                                {
                                    // Only the bed shown in the graph keeps curve samples; any
                                    // other bed's queue is emptied so stale points are not plotted
                                    // when it is opened.
                                    if (ds1.ID == graphGrid.ShowingID)
                                    {
                                        // Once FastPlot has plotted 780 points, the counter
                                        // restarts, and the queue is dropped only if it has also
                                        // reached capacity.
                                        if (plottedPoints >= 780)
                                        {
                                            if (ds1.Points.Count >= Constants.PointsQueueCapacity)
                                                ds1.Points.Clear();

                                            plottedPoints = 0;
                                        }

                                        // Copies PointsPerFrame samples starting at byte 29 into a
                                        // bounded FIFO, dropping the oldest sample whenever the
                                        // queue is at capacity.
                                        for (int i2 = 0; i2 < Constants.PointsPerFrame; i2++)
                                        {
                                            if (ds1.Points.Count == Constants.PointsQueueCapacity)
                                                ds1.Points.Dequeue();
                                            ds1.Points.Enqueue(formatedFrame[i2 + 29]);
                                        }
                                    }
                                    else if (ds1.Points.Count > 0)
                                        ds1.Points.Clear();

                                    // When the viewer is in a room on a waveform bed (a nonzero
                                    // BedId and neither PANI nor TEMP), it receives the matching
                                    // bed's samples. Otherwise its queue and backup points are
                                    // zeroed on every monitor frame.
                                    if (!viewer.IsInactive())
                                    {
                                        if (!viewer.BedId.Equals(0) && (viewer.Curve != CurveCode.PANI && viewer.Curve != CurveCode.TEMP))
                                        {
                                            if (viewer.BedId.Equals(ds1.ID))
                                            {
                                                // After a full queue's worth of points has gone to
                                                // the viewer, the send counter restarts. A full
                                                // queue is cleared only after the spin on
                                                // IsBuildingPackage ends, so the queue is not
                                                // emptied while a package is being built from it.
                                                if (pointSentToViewer >= Constants.PointsQueueCapacity)
                                                {
                                                    if (viewer.Points.Count >= Constants.PointsQueueCapacity)
                                                    {
                                                        while (viewer.IsBuildingPackage()) { }
                                                        viewer.Points.Clear();
                                                    }
                                                    pointSentToViewer = 0;
                                                }

                                                for (int i2 = 0; i2 < Constants.PointsPerFrame; i2++)
                                                {
                                                    if (viewer.Points.Count == Constants.PointsQueueCapacity)
                                                        viewer.Points.Dequeue();
                                                    viewer.Points.Enqueue(formatedFrame[i2 + 29]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (viewer.Points.Count > 0)
                                                viewer.Points.Clear();

                                            pointSentToViewer = 0;
                                            // Only the first PointsPerFrame entries of BkpPoints
                                            // are zeroed here, whereas GraphEvent and HandleViewer
                                            // zero the whole array.
                                            for (int i2 = 0; i2 < Constants.PointsPerFrame; i2++)
                                            {
                                                viewer.BkpPoints[i2] = 0;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (formatedFrame[15] == ZigBee.HeliosViewerID)
                            {
                                // Whichever viewer speaks first while the viewer is inactive
                                // becomes the viewer this window tracks.
                                if (viewer.IsInactive())
                                    viewer.ID = id;

                                if (id.Equals(viewer.ID))
                                {
                                    // Byte 16 is the viewer's screen code; the work below runs
                                    // only when the screen changes.
                                    if (!formatedFrame[16].Equals(viewer.Screen))
                                    {
                                        // Patient info is reloaded on the UI thread for the
                                        // patient the viewer was on, guarded by a range check
                                        // because the index can be -1 or past the list.
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (viewer.PatientNumber >= 0 && activeDevices.Count > viewer.PatientNumber)
                                                activeDevices[viewer.PatientNumber].LoadPatientInfo();
                                        }));

                                        // Entering a room from the home page counts as a local
                                        // curve change, so the bed's own curve is pushed to the
                                        // viewer below. Going back to the home page clears the
                                        // viewer curve.
                                        if(formatedFrame[16] == ScreenCodes.Room && viewer.Screen == ScreenCodes.HomePage)
                                            curveChangedByMonitoring = true;
                                        else if(formatedFrame[16] == ScreenCodes.HomePage && viewer.Screen == ScreenCodes.Room)
                                            viewer.Curve = CurveCode.NONE;

                                        viewer.Screen = formatedFrame[16];
                                    }

                                    if (viewer.Screen.Equals(ScreenCodes.Room))
                                    {
                                        // In a room, byte 17 is the viewer's curve. A match
                                        // completes any pending change and clears both flags. A
                                        // mismatch is adopted only when no change is pending.
                                        if(viewer.Curve.Equals(formatedFrame[17]))
                                        {
                                            curveChangedByDevice = false;
                                            curveChangedByMonitoring = false;
                                        }
                                        else if(!curveChangedByMonitoring && !curveChangedByDevice)
                                            viewer.Curve = formatedFrame[17];

                                        // The in-page slot comes from byte 24 on the measurement
                                        // screens and from byte 18 otherwise. It is 1-based, and
                                        // there are eight slots per page. Example: Page 1 and slot
                                        // 3 give 2 + 8 = 10.
                                        if (viewer.Curve == CurveCode.PANI || viewer.Curve == CurveCode.TEMP)
                                            viewer.PatientNumber = ((formatedFrame[24] - 1) + (viewer.Page * 8));
                                        else
                                            viewer.PatientNumber = ((formatedFrame[18] - 1) + (viewer.Page * 8));
                                        
                                        // A slot byte of 0 on page 0 gives -1, which is clamped to
                                        // the first patient.
                                        if (viewer.PatientNumber < 0)
                                            viewer.PatientNumber = 0;

                                        if (viewer.PatientNumber < activeDevices.Count)
                                        {
                                            // Looks up the list entry by its own id, which yields
                                            // the same device from a fresh snapshot of the list.
                                            DeviceScreen ds = FindDeviceById(activeDevices[viewer.PatientNumber].ID);

                                            if (ds != null)
                                            {
                                                viewer.BedId = ds.ID;

                                                // For a local change the viewer takes the bed's
                                                // curve instead of the one it reported.
                                                if (curveChangedByMonitoring)
                                                    viewer.Curve = ds.Curve;

                                                // Byte 25 set to 0 means the viewer only asks for
                                                // the last measurement, which is resent unchanged.
                                                // Any nonzero value means bytes 18 to 23 carry a new
                                                // reading, which is stored, persisted and echoed
                                                // back. In this case the patient slot came from byte
                                                // 24, so these bytes are free for values.
                                                if (viewer.Curve == CurveCode.PANI)
                                                {
                                                    if (formatedFrame[25] == 0)
                                                        SendPackage(viewer.LastPaniMeasure(ds, false));
                                                    else
                                                    {
                                                        this.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            SendPackage(viewer.LastPaniMeasure(ds, true));

                                                            ds.PaniDateTime = DateTime.Now;
                                                            // Each value is a little-endian 16-bit number with
                                                            // the high byte second: bytes 0x78 and 0x00 give
                                                            // 120.
                                                            ds.Systole = (((formatedFrame[19] << 8) + formatedFrame[18]).ToString());
                                                            ds.Diastole = (((formatedFrame[21] << 8) + formatedFrame[20]).ToString());
                                                            ds.Average = (((formatedFrame[23] << 8) + formatedFrame[22]).ToString());

                                                            // Only beds that are already stored in the database
                                                            // get the new reading and its time written.
                                                            if (ds.IsInDatabase())
                                                            {
                                                                ds.UpdatePaniValue();
                                                                ds.UpdatePaniDateTime();
                                                            }
                                                        }));
                                                    }
                                                }
                                                else if (viewer.Curve.Equals(CurveCode.TEMP))
                                                {
                                                    if (formatedFrame[25] == 0)
                                                        SendPackage(viewer.LastTemperatureMeasure(ds, false));
                                                    else
                                                    {
                                                        this.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            SendPackage(viewer.LastTemperatureMeasure(ds, true));

                                                            ds.TempDateTime = DateTime.Now;
                                                            // The raw value is in tenths: bytes 0x6D and 0x01
                                                            // give 365, which shows as 36.5 using the current
                                                            // culture's decimal separator.
                                                            ds.Temperature = ((((formatedFrame[19] << 8) + formatedFrame[18]) / 10.0).ToString());

                                                            if (ds.IsInDatabase())
                                                            {
                                                                ds.UpdateTemperatureValue();
                                                                ds.UpdateTemperatureDateTime();
                                                            }
                                                        }));
                                                    }
                                                }

                                                // Only the value 1 refreshes the graph, and only
                                                // when the graph shows the bed whose reading just
                                                // changed.
                                                if (formatedFrame[25] == 1)
                                                {
                                                    if (viewer.BedId.Equals(graphGrid.ShowingID))
                                                    {
                                                        this.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            graphGrid.UpdateValues(ds.Systole, ds.Diastole, ds.Average, ds.Temperature, ds.TempDateTime, ds.PaniDateTime, ds.CpuVersion);
                                                        }));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outside a room, byte 17 is a 1-based page number, stored
                                        // here 0-based: page 2 becomes 1, which offsets later
                                        // patient numbers by 8.
                                        viewer.Page = (byte)(formatedFrame[17] - 1);

                                        if (!viewer.BedId.Equals(0))
                                        {
                                            if (!graphGrid.ShowingID.Equals(viewer.BedId))
                                            {
                                                DeviceScreen ds = FindDeviceById(viewer.BedId);

                                                // Leaving the room page resets the previously viewed
                                                // bed to DII when bit 0 of its monitoring flags
                                                // is set and the graph is not showing that bed.
                                                if ((ds != null) && Convert.ToBoolean(ds.Monitoring & MonitoringFlags.ECG))
                                                    ds.Curve = CurveCode.DII;
                                            }
                                        }

                                        // A BedId of 0 means no bed is selected; DataReceived,
                                        // DeviceEvent and HandleViewer all test for it.
                                        viewer.BedId = 0;
                                    }

                                    // Update runs after every frame from the tracked viewer,
                                    // whether or not anything changed.
                                    viewer.Update();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. An unknown id becomes a new DeviceScreen built from the frame,
        /// but only while there is room and the device is not asking to turn off. A known device
        /// takes the frame data, and its values are copied to the viewer when the viewer is on the
        /// home page or in the room of this bed.
        /// </summary>
        void DecodeData(byte[] data, ulong id)
        {
            DeviceScreen ds = FindDeviceById(id);

            if (ds == null)
            {
                // Once MaximumDevices are listed, frames from further new monitors are ignored
                // until one of them is removed.
                if (activeDevices.Count < Constants.MaximumDevices)
                {
                    ds = new DeviceScreen(data);
                    if (!ds.HasAskedToTurnOff())
                    {
                        // The event is subscribed before the device is placed in the list, so
                        // location and curve changes raised after insertion reach DeviceEvent.
                        ds.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DeviceEvent);

                        OrderDeviceList(ds);
                    }
                }
            }
            else
            {
                ds.DeviceData(data);

                if (viewer != null)
                {
                    if (!viewer.IsInactive())
                    {
                        // On the home page the viewer fields are overwritten by each device in
                        // turn; in a room they come only from the viewed bed.
                        if (viewer.Screen == ScreenCodes.HomePage || (viewer.Screen == ScreenCodes.Room && viewer.BedId.Equals(ds.ID)))
                        {
                            viewer.PatientName = ds.PatientName;
                            viewer.PatientRoom = ds.Room;
                            viewer.PatientBed = ds.Bed;
                            viewer.MonitorBattery = ds.Battery;
                            viewer.PatientBPM = ds.BPM;
                            viewer.PatientSPO2 = ds.SPO2;
                            viewer.PatientST = ds.ST;
                            viewer.AlarmTypeA = ds.AlarmTypeAToViewer;
                            viewer.AlarmTypeB = ds.AlarmTypeBToViewer;                            
                            viewer.Monitoring = ds.Monitoring;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over a copy of the list, so a concurrent removal or replacement by another
        /// thread does not break the enumeration. It returns the first device with the id, or null.
        /// </summary>
        DeviceScreen FindDeviceById(ulong id)
        {
            foreach (DeviceScreen dsm in new List<DeviceScreen>(activeDevices))
            {
                if (dsm.ID.Equals(id))
                    return dsm;
            }
            return null;
        }

        /// <summary>
        /// Builds a new ordered list instead of editing the shared one. A device in the database
        /// goes before the first other device that is not in the database, or before the first
        /// device it is LowerThan; otherwise it goes to the end. Example: for [A in db, B not in
        /// db], an in-db device not lower than A gives [A, ds, B].
        /// </summary>
        void OrderDeviceList(DeviceScreen ds)
        {
            if (activeDevices.Count > 0)
            {
                List<DeviceScreen> temp = new List<DeviceScreen>(activeDevices);

                // Removing the device first lets a relocated device be placed again as if new.
                if (temp.Contains(ds))
                    temp.Remove(ds);

                // Iterates the old list but inserts into the copy; IndexOf on the copy is valid
                // because the matched device is never the one that was removed.
                foreach (DeviceScreen device in activeDevices)
                {
                    if (!device.Equals(ds) && ds.IsInDatabase())
                    {
                        if (!device.IsInDatabase() || ds.LowerThan(device))
                        {
                            temp.Insert(temp.IndexOf(device), ds);
                            break;
                        }
                    }
                }

                // Devices not in the database, and devices that sort after every other one, end up
                // appended here.
                if (!temp.Contains(ds))
                    temp.Add(ds);

                // The swap waits until the viewer is not building a package, then publishes the
                // new list with one reference assignment, so threads holding the old reference
                // still see a complete list.
                while (viewer.IsBuildingPackage()) { }
                activeDevices = temp;
            }
            else
                activeDevices.Add(ds);

            // Touches the list box directly, so it has to run on the UI thread.
            listboxTarget.ItemsSource = activeDevices;
            listboxTarget.Items.Refresh();
        }

        /// <summary>
        /// Writes only while the port is open; a builder that returns null sends nothing.
        /// </summary>
        void SendPackage(byte[] package)
        {
            if (serialCommPort.IsOpen)
            {
                if (package != null)
                    serialCommPort.Write(package, 0, package.Length);
            }
        }

        void DeviceEvent(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A location change re-sorts the list, then refinds the viewer's bed so
                // PatientNumber follows it to its new index; IndexOf gives -1 if the bed is gone.
                case PropertiesNames.Location:
                {
                    DeviceScreen ds1 = (DeviceScreen)sender;

                    if (ds1 != null)
                    {
                        OrderDeviceList(ds1);

                        if (!viewer.BedId.Equals(0))
                        {
                            DeviceScreen ds2 = FindDeviceById(viewer.BedId);
                            viewer.PatientNumber = activeDevices.IndexOf(ds2);
                        }
                    }
                    break;
                }
                case PropertiesNames.Curve:
                {
                    // A curve change on the monitor now in the visible graph puts the graph back
                    // on DII.
                    if (graphGrid.ShowingID.Equals(((DeviceScreen)sender).ID) && graphGrid.Visibility.Equals(Visibility.Visible))
                    {
                        if (!graphGrid.Curve.Equals(CurveCode.DII))
                            graphGrid.Curve = CurveCode.DII;
                    }

                    if (!viewer.IsInactive())
                    {
                        // A curve change made at the monitor moves the viewer to DII unless it
                        // is on a measurement screen, and flags the change as coming from the
                        // device.
                        if (viewer.BedId.Equals(((DeviceScreen)sender).ID) && !viewer.Curve.Equals(CurveCode.DII) && !viewer.Curve.Equals(CurveCode.PANI) && !viewer.Curve.Equals(CurveCode.TEMP))
                        {
                            viewer.Curve = CurveCode.DII;
                            curveChangedByDevice = true;
                        }
                    }
                    break;
                }

            }
        }

        /// <summary>
        /// The device is looked up from ShowingID before the switch, so on hide it is still the bed
        /// that was being shown. Visibility loads or tears down the graph, Monitoring copies the
        /// graph's ECG and OXI bits onto the device, and Curve pushes the graph's curve to the
        /// device and, if it shows the same bed, to the viewer.
        /// </summary>
        void GraphEvent(object sender, PropertyChangedEventArgs e)
        {
            DeviceScreen ds = FindDeviceById(graphGrid.ShowingID);
            switch (e.PropertyName)
            {
                case PropertiesNames.Visibility:
                {
                    if (graphGrid.Visibility.Equals(Visibility.Visible))
                    {
                        if (ds != null)
                        {
                            graphGrid.Curve = ds.Curve;
                            graphGrid.GraphTitle.Text = String.Format("{0} {1}", Helios.Resources.Strings.CurveVisualization, ds.PatientName);
                            // This handler already runs on the UI thread, and Invoke from that
                            // thread executes the action at once.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                graphGrid.UpdateValues(ds.Systole, ds.Diastole, ds.Average, ds.Temperature, ds.TempDateTime, ds.PaniDateTime, ds.CpuVersion);
                            }));
                        }
                        graphGrid.UpdateTabs();
                        graphGrid.UpdateGraphic();
                    }
                    else if (graphGrid.Visibility.Equals(Visibility.Hidden))
                    {
                        // When the viewer is watching the same bed, its points are kept so the
                        // viewer stream is not interrupted.
                        if (!graphGrid.ShowingID.Equals(viewer.BedId))
                        {
                            if (ds != null)
                            {
                                if (ds.Points.Count > 0)
                                    ds.Points.Clear();

                                if (!(graphGrid.Monitoring & MonitoringFlags.ECG).Equals(0) && !ds.Curve.Equals(CurveCode.DII))
                                    graphGrid.Curve = CurveCode.DII;
                            }
                        }
                        // A ShowingID of 0 makes FastPlot idle and lets HandleDevices open the
                        // graph for the next device asking to show a curve.
                        graphGrid.ShowingID = 0;
                    }

                    break;
                }
                case PropertiesNames.Monitoring:
                {
                    if (ds != null)
                    {
                        // Each flag is set on the device with OR when the graph has it, and
                        // cleared with the matching mask when the graph does not.
                        if (Convert.ToBoolean(graphGrid.Monitoring & MonitoringFlags.ECG))
                            ds.Monitoring |= MonitoringFlags.ECG;
                        else
                            ds.Monitoring &= MonitoringFlags.ECGMask;

                        if (Convert.ToBoolean(graphGrid.Monitoring & MonitoringFlags.OXI))
                            ds.Monitoring |= MonitoringFlags.OXI;
                        else
                            ds.Monitoring &= MonitoringFlags.OXIMask;
                    }
                    break;
                }
                case PropertiesNames.Curve:
                {
                    // A change forced by the monitor is not pushed back. The flag is cleared here
                    // only when no viewer is active, because otherwise the viewer's echo clears
                    // it.
                    if (!curveChangedByDevice)
                    {
                        if (ds != null)
                        {
                            if (!ds.Curve.Equals(((Graphs)sender).Curve))
                                ds.Curve = ((Graphs)sender).Curve;

                            // Samples of the old curve are dropped so the graph does not mix the
                            // two waveforms.
                            if (ds.Points.Count > 0)
                                ds.Points.Clear();

                            if (!viewer.IsInactive())
                            {
                                if (viewer.BedId.Equals(graphGrid.ShowingID))
                                {
                                    if (!viewer.Curve.Equals(CurveCode.PANI) && !viewer.Curve.Equals(CurveCode.TEMP))
                                    {
                                        if (!ds.Curve.Equals(viewer.Curve))
                                        {
                                            // The viewer follows the graph only on a waveform
                                            // screen. Its points and backup are zeroed, and the
                                            // change is marked local so the viewer's stale report
                                            // is not adopted before it echoes the new curve.
                                            viewer.Curve = ds.Curve;
                                            viewer.Points.Clear();
                                            for (int i = 0; i < viewer.BkpPoints.Length; i++)
                                            {
                                                viewer.BkpPoints[i] = 0;
                                            }
                                            curveChangedByMonitoring = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if(viewer.IsInactive())
                        curveChangedByDevice = false;
                    
                    // Tabs and plot are refreshed in both branches, even when the change came from
                    // the monitor.
                    graphGrid.UpdateTabs();
                    graphGrid.UpdateGraphic();

                    break;
                }
            }
            
        }

        //Generic method to animate the buttons opacity on mouse enter event
        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Button)sender).Opacity = 0.5;
        }

        //Generic method to animate the buttons opacity on mouse leave event
        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Button)sender).Opacity = 1;
        }

        //Method to shut down the dispatcher - it runs before the application closes
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Dispatcher.InvokeShutdown();
            GC.Collect();
        }

        //Method to hide the language menu and set the proper buttons status
        private void LangMenuChanged(object sender, PropertyChangedEventArgs e)
        {
            langMenu.Visibility = Visibility.Hidden;
            buttonLanguage.Visibility = Visibility.Visible;
        }

        //Method to select the proper buttons image on click
        private void button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.Equals(buttonExit))
                buttonExit.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.ExitDarkRedButton];
            else if (sender.Equals(buttonLanguage))
                buttonLanguage.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LanguageDarkGrayButton];
            else if (sender.Equals(buttonMinimize))
                buttonMinimize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.MinimizeDarkGrayButton];
            else if (sender.Equals(buttonLocalize))
            {
                // The template reflects the calling state at the moment of the press, and Localize
                // then asks for the opposite state.
                if (!viewer.IsInactive())
                {
                    if (viewer.IsCalling())
                        buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeDarkRedButton];
                    else
                        buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeDarkGrayButton];

                    viewer.Localize(!viewer.IsCalling());
                }
                else
                    MessageBox.Show(Helios.Resources.Strings.NotFoundViewer, String.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        //Method to select the proper buttons image on clicked
        private void button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender.Equals(buttonExit))
            {
                buttonExit.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.ExitRedButton];
                // The port is closed before shutdown so the receive handler stops raising events
                // during teardown.
                serialCommPort.Close();
                Application.Current.Shutdown();
            }
            else if (sender.Equals(buttonLanguage))
            {
                buttonLanguage.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LanguageGrayButton];

                if (langMenu.Visibility.Equals(Visibility.Hidden))
                    langMenu.Visibility = Visibility.Visible;
                else
                    langMenu.Visibility = Visibility.Hidden;
            }
            else if (sender.Equals(buttonMinimize))
            {
                buttonMinimize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.MinimizeGrayButton];
                WindowState = WindowState.Minimized;
            }
            else if (sender.Equals(buttonLocalize))
            {
                // While a call is active the button is left on the orange call image, which
                // SoundAlarm then animates.
                if (viewer.IsCalling())
                    buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeOrangeButtonRedTarget3];
                else
                    buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeGrayButton];
            }
        }

        /// <summary>
        /// Each pass works on a copy of the list. Devices that have been turning off for at least
        /// TimeToTurnOff are removed on the UI thread; the others that are active are timed for
        /// synchronization and configuration packets, and a device asking to show its curve opens
        /// the graph while it is hidden. The loop has no sleep.
        /// </summary>
        private void HandleDevices()
        {
            // These locals persist across passes: lastRangeMax is the first device's update time
            // at the last recalculation, syncRangeMin is the start of the next sync slot,
            // syncRangeMax is the end of the cycle and updateRangeMin is where the configuration
            // window ends.
            DateTime lastRangeMax = DateTime.MinValue;
            DateTime syncRangeMin = new DateTime();
            DateTime syncRangeMax = new DateTime();
            DateTime updateRangeMin = new DateTime();

            while (true)
            {
                if (activeDevices.Count > 0)
                {
                    List<DeviceScreen> copyActive = new List<DeviceScreen>(activeDevices);

                    List<DeviceScreen> newActive = new List<DeviceScreen>();

                    foreach (DeviceScreen dev in copyActive)
                    {
                        if (dev != null)
                        {
                            if (dev.IsTurningOff())
                            {
                                if (DateTime.Now.Subtract(dev.UpdateTime).TotalMilliseconds >= Constants.TimeToTurnOff)
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        int oldIndex = activeDevices.IndexOf(dev);

                                        activeDevices.Remove(dev);

                                        // Removing a device ahead of the viewer's patient shifts
                                        // that index down so the viewer stays on the same bed:
                                        // removing index 1 while the patient is 3 makes it 2.
                                        if (oldIndex < viewer.PatientNumber)
                                            viewer.PatientNumber--;

                                        listboxTarget.ItemsSource = activeDevices;
                                        listboxTarget.Items.Refresh();
                                    }));
                                    // A removed device is not added to the active list for this
                                    // pass.
                                    continue;
                                }
                            }

                            if (!dev.IsInactive())
                                newActive.Add(dev);
                        }
                    }

                    if (newActive.Count > 0)
                    {
                        // The timing is recalculated only when the first device reports an update
                        // newer than the last one seen, so once per update cycle of that device.
                        if (newActive.First().UpdateTime.Subtract(lastRangeMax).TotalMilliseconds > 0)
                        {
                            foreach (DeviceScreen dev in newActive)
                            {
                                // At most one unsynchronized device gets a sync time per
                                // recalculation. The first device syncs now; a device at position
                                // n gets syncRangeMin plus (n - 2) slots, so position 2 gets
                                // syncRangeMin and position 3 one slot later. syncRangeMin here
                                // still holds the value from the previous cycle.
                                if (!dev.IsSynchronized())
                                {
                                    if (dev.Equals(newActive.First()))
                                        dev.SyncTime = DateTime.Now;
                                    else
                                    {
                                        int nDevPos = (newActive.IndexOf(dev));
                                        dev.SyncTime = syncRangeMin.AddMilliseconds((nDevPos - 2) * Constants.TimeBetweenTwoDevices);
                                    }
                                    break;
                                }
                            }

                            // One slot before the first device's next expected update.
                            syncRangeMin = newActive.First().UpdateTime.AddMilliseconds(newActive.First().TimeBetweenUpdates - Constants.TimeBetweenTwoDevices);
                            lastRangeMax = newActive.First().UpdateTime;

                            // The end of the cycle is when the last device is next expected.
                            syncRangeMax = newActive.Last().UpdateTime.AddMilliseconds(newActive.Last().TimeBetweenUpdates);

                            // With a single device the window spans two of its periods instead of
                            // one, so there is room for configuration.
                            if (newActive.Count.Equals(1))
                                updateRangeMin = newActive.First().UpdateTime.AddMilliseconds(newActive.First().TimeBetweenUpdates * 2);
                            else
                                updateRangeMin = newActive.First().UpdateTime.AddMilliseconds(newActive.First().TimeBetweenUpdates);
                        }

                        foreach (DeviceScreen ds in newActive)
                        {
                            if (!ds.IsInactive())
                            {
                                if (!ds.IsSynchronized() && !ds.IsSynchronizing())
                                {
                                    // A sync configuration goes out only within one slot after the
                                    // device's sync time, and on each pass that falls inside that
                                    // slot.
                                    if (DateTime.Now >= ds.SyncTime)
                                    {
                                        if (DateTime.Now < ds.SyncTime.AddMilliseconds(Constants.TimeBetweenTwoDevices))
                                            SendPackage(ds.BuildConfiguration(true));
                                    }
                                }
                                // Ordinary configuration is sent only after the cycle ends and
                                // before updateRangeMin, and only when a package was lost, the
                                // settings changed or the device asked to turn off.
                                if (DateTime.Now > syncRangeMax && DateTime.Now < updateRangeMin)
                                {
                                    if (ds.HasLostPackage() || ds.ConfigurationsChanged() || ds.HasAskedToTurnOff())
                                        SendPackage(ds.BuildConfiguration(false));
                                }

                                // Once the graph is visible for one device, later devices asking
                                // to show a curve wait until it is hidden again.
                                if (ds.ShowCurve() && graphGrid.Visibility.Equals(Visibility.Hidden))
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        graphGrid.Monitoring = ds.Monitoring;
                                        graphGrid.ShowingID = ds.ID;
                                        graphGrid.Visibility = Visibility.Visible;
                                    }));
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// On the home page it sends a text pack, waits 300 ms, then sends a numbers pack. In a
        /// room it waits one update period of the current patient, reconciles the viewer's curve
        /// with the bed, sends room info and, when a frame's worth of points is queued, a curve
        /// pack. It does nothing while the viewer is inactive or no devices are listed.
        /// </summary>
        private void HandleViewer()
        {
            while (true)
            {
                if (!viewer.IsInactive())
                {
                    if (viewer.Screen.Equals(ScreenCodes.HomePage))
                    {
                        SendPackage(viewer.HomePageTextPack(activeDevices));
                        Thread.Sleep(300);
                        SendPackage(viewer.HomePageNumbersPack(new List<DeviceScreen>(activeDevices)));
                        Thread.Sleep(20);
                    }
                    else if (activeDevices.Count > 0)
                    {
                        // The list reference and patient number are read once, so the range check
                        // and the indexing use the same values.
                        List<DeviceScreen> devices = activeDevices;
                        int patientNumber = viewer.PatientNumber;
                        DeviceScreen current = (patientNumber >= 0 && patientNumber < devices.Count) ? devices[patientNumber] : null;

                        if (current != null && !current.IsInactive())
                        {
                            if (viewer.Screen.Equals(ScreenCodes.Room))
                            {
                                // The room stream is paced by the patient's own update period.
                                Thread.Sleep((int)current.TimeBetweenUpdates);

                                DeviceScreen ds = FindDeviceById(viewer.BedId);
                                if (ds != null)
                                {
                                    if (!curveChangedByMonitoring && !curveChangedByDevice)
                                    {
                                        if (!viewer.Curve.Equals(CurveCode.PANI) && !viewer.Curve.Equals(CurveCode.TEMP))
                                        {
                                            if (!ds.Curve.Equals(viewer.Curve))
                                            {
                                                // When the graph shows this bed, the curve is
                                                // changed through the graph, otherwise directly on
                                                // the device. BeginInvoke does not wait, so the
                                                // change lands after this pass continues.
                                                if (graphGrid.ShowingID.Equals(viewer.BedId))
                                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        graphGrid.Curve = viewer.Curve;
                                                    }));
                                                else
                                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        ds.Curve = viewer.Curve;
                                                    }));
                                                    
                                                // Points queued for the old curve are discarded so
                                                // the viewer starts the new curve clean.
                                                viewer.Points.Clear();
                                                for (int i = 0; i < viewer.BkpPoints.Length; i++)
                                                {
                                                    viewer.BkpPoints[i] = 0;
                                                }
                                            }
                                        }
                                    }

                                    // Tells the viewer whether any other bed has a physiological
                                    // alarm, so it can signal it while showing this bed.
                                    bool otherPhysAlarmOn = false;
                                    foreach (DeviceScreen ds1 in new List<DeviceScreen>(activeDevices))
                                    {
                                        if (!ds1.Equals(ds) && ds1.IsAlarmingPhysiological())
                                            otherPhysAlarmOn = true;
                                    }

                                    // The last argument is true while a curve change from either
                                    // side is still waiting for the viewer's echo.
                                    SendPackage(viewer.RoomInfoPack(ds, otherPhysAlarmOn, curveChangedByMonitoring || curveChangedByDevice));
                                    
                                    Thread.Sleep(20);
                                    
                                    // A curve pack is sent only when at least one frame of points
                                    // is queued; the send counter then advances by one frame and
                                    // is compared with capacity in DataReceived.
                                    if (viewer.Points.Count >= Constants.PointsPerFrame)
                                    {
                                        SendPackage(viewer.CurvePack(ds));
                                        pointSentToViewer += Constants.PointsPerFrame;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a device is shown, two points per pass move from its queue to the graph on the UI
        /// thread. SPO2 samples are plotted as 10 plus the sample, and every other curve as 255
        /// minus the sample (40 becomes 215). The pause then shrinks as the backlog grows.
        /// </summary>
        private void FastPlot()
        {
            while (true)
            {
                if (graphGrid.ShowingID > 0)
                {
                    DeviceScreen ds = FindDeviceById(graphGrid.ShowingID);

                    if (ds != null)
                    {
                        if (!ds.IsInactive())
                        {
                            for(int i = 0; i < 2; i++)
                            {
                                if (ds.Curve.Equals(CurveCode.SPO2))
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (ds.Points.Count > 0)
                                            graphGrid.InsertNewPoint(10 + ds.Points.Dequeue());
                                    }));
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (ds.Points.Count > 0)
                                            graphGrid.InsertNewPoint(255 - ds.Points.Dequeue());
                                    }));
                                }
                                
                                // Counted even when the queue was empty and nothing was drawn.
                                plottedPoints++;
                            }

                            // With a backlog of two full frames nPackages is 3, so the pause is a
                            // third of the empty-queue pause, less half a millisecond, and
                            // plotting speeds up until it catches up.
                            int nPackages = (ds.Points.Count / Constants.PointsPerFrame) + 1;
                            TimeSpan timeForPackage = new TimeSpan((Constants.CompleteAcquisitionTime / (nPackages * Constants.PointsPerFrame)) * 2 * TimeSpan.TicksPerMillisecond - (TimeSpan.TicksPerMillisecond / 2));
                            Thread.Sleep(timeForPackage);
                        }
                        else
                        {
                            // The message box blocks this thread until it is dismissed. Hiding the
                            // graph then makes GraphEvent set ShowingID to 0, so the loop idles.
                            MessageBox.Show(Helios.Resources.Strings.UnpluggedMonitor, String.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                graphGrid.Visibility = Visibility.Hidden;
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loops once per second. Every third pass it collects alarm states, refreshes status
        /// messages on the UI thread and starts or stops looping sounds only when the state
        /// changes, with physiological alarms taking precedence over technical ones. On every pass
        /// while the viewer is calling it steps the localize button through three target images.
        /// </summary>
        private void SoundAlarm()
        {
            SoundPlayer techPlayer = new SoundPlayer(Helios.Resources.Audio.TechnicalAlarm);
            SoundPlayer physPlayer = new SoundPlayer(Helios.Resources.Audio.PhysiologicalAlarm);
            bool physPlaying = false;
            bool techPlaying = false;
            int targetState = 1;

            // Starting at 2 makes the first alarm check run on the second pass; after that it runs
            // every third pass, about every three seconds.
            int soundCount = 2;
            while (true)
            {
                List<DeviceScreen> copyActive = new List<DeviceScreen>(activeDevices);

                soundCount--;
                if (soundCount == 0)
                {
                    bool physAlarm = false;
                    bool techAlarm = false;
                    soundCount = 3;

                    foreach (DeviceScreen ds in copyActive)
                    {
                        // Alarms are ORed over all devices; an alarm counts only if its sound is
                        // enabled on that device.
                        physAlarm |= (ds.IsAlarmingPhysiological() && ds.IsPhysAlarmSoundEnabled());
                        techAlarm |= (ds.IsAlarmingTechnical() && ds.IsTechAlarmSoundEnabled());

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ds.UpdateStatusMessage();
                        }));
                    }

                    // A physiological alarm stops the technical sound and keeps its own loop
                    // running; a technical sound can start only when no physiological alarm is
                    // present.
                    if (physAlarm)
                    {
                        if (!physPlaying)
                        {
                            physPlaying = true;
                            techPlaying = false;
                            techPlayer.Stop();
                            physPlayer.PlayLooping();
                        }
                    }
                    else
                    {
                        if (physPlaying)
                        {
                            physPlaying = false;
                            physPlayer.Stop();
                        }

                        if (techAlarm)
                        {
                            if (!techPlaying)
                            {
                                techPlaying = true;
                                physPlaying = false;
                                physPlayer.Stop();
                                techPlayer.PlayLooping();
                            }
                        }
                        else if (techPlaying)
                        {
                            techPlaying = false;
                            techPlayer.Stop();
                        }
                    }
                }

                if (viewer.IsCalling())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!viewer.IsInactive())
                        {
                            // The animation pauses while the left button is held so the pressed
                            // template is not overwritten.
                            if (!Mouse.LeftButton.Equals(MouseButtonState.Pressed))
                            {
                                switch (targetState)
                                {
                                    // The states cycle 1, 2, 3 and show Target1, Target2 and
                                    // Target3 in turn; any other value falls to the default case
                                    // and restarts at 1.
                                    case 1:
                                        {
                                            targetState = 2;
                                            buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeOrangeButtonRedTarget1];
                                            break;
                                        }
                                    case 2:
                                        {
                                            targetState = 3;
                                            buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeOrangeButtonRedTarget2];
                                            break;
                                        }
                                    default:
                                        {
                                            targetState = 1;
                                            buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeOrangeButtonRedTarget3];
                                            break;
                                        }
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(Helios.Resources.Strings.NotFoundViewer, String.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                            // A lost viewer ends the call: 0 sends the next call's first frame to
                            // the default case, so it starts on Target3.
                            targetState = 0;
                            buttonLocalize.Template = (ControlTemplate)Application.Current.MainWindow.Resources[TemplatesNames.LocalizeGrayButton];
                            viewer.Localize(false);
                        }
                    }));
                }
                else
                    targetState = 0;
                
                Thread.Sleep(1000);
            }
        }
    }
}
