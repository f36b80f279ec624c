/*
 * Code-behind for three WPF views: a monitoring panel (Graphs), a language picker (LanguageMenu)
 * and a sweeping waveform plot (Plot). Graphs keeps the selected curve code and a monitoring bit
 * mask, and reports changes through PropertyChanged so a host can react. Its checkboxes edit the
 * mask, UpdateMonitoring enables the matching curve buttons, and it moves the curve off any source
 * that was switched off. UpdateGraphic and UpdateTabs push the current curve's scale, colour and
 * name into the embedded Plot, which overwrites a fixed ring of 920 line segments one sample at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Helios.Resources;
using SpecialItems;
using Path = System.Windows.Shapes.Path;

namespace Helios
{
	public partial class Graphs : INotifyPropertyChanged
	{
		#region Fields
		/// <summary>
		/// Starts with the five lowest bits set.
		/// </summary>
		private byte monitoring = 0b11111;  //0b00011111
		private byte curve = CurveCode.DII;
		private ulong showingId;
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		#region Constructors
		public Graphs()
		{
			// specifies that Graphs.xaml is the visual part of this class 
			InitializeComponent();
		}
		#endregion

		#region Setters / Getters
		/// <summary>
		/// The setter raises PropertyChanged only when the value really changes, so assigning the
		/// current code is silent.
		/// </summary>
		public byte Curve
		{
			get => curve; set
			{
				if (!value.Equals(curve))
				{
					curve = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertiesNames.Curve));
				}
			}
		}

		/// <summary>
		/// Unlike Curve, setting this raises no notification and does not refresh the buttons; that
		/// only happens through UpdateMonitoring.
		/// </summary>
		public byte Monitoring
		{
			get => monitoring; set
			{
				monitoring = value;
			}
		}
		
        public ulong ShowingID
        {
           get => showingId;
           set 
		   {
				showingId = value;
		   }
        }
		#endregion

		#region Class methods
		/// <summary>
		/// DateTime.MinValue marks a missing timestamp, and a blank string marks a missing reading;
		/// both are shown as dash placeholders instead of formatted values.
		/// </summary>
		public void UpdateValues(string systole, string diastole, string average, string temperature, DateTime dateTimeTemp,
			DateTime dateTimePani, IMVersion cpuVersion)
		{
			if (dateTimeTemp.Equals(DateTime.MinValue))
			{
				tbTempDateTime.Text = string.Format(Strings.DateTimeFormat, "--/--/--", "--:--");
			}
			else
			{
				tbTempDateTime.Text = string.Format(Strings.DateTimeFormat, dateTimeTemp, dateTimeTemp);
			}

			if (string.IsNullOrWhiteSpace(temperature))
			{
				tbTemperature.Text = string.Format(Strings.TemperatureValueFormat, "--");
			}
			else
			{
				tbTemperature.Text = string.Format(Strings.TemperatureValueFormat, temperature);
			}

			if (dateTimePani.Equals(DateTime.MinValue))
			{
				tbPaniDateTime.Text = string.Format(Strings.DateTimeFormat, "--/--/--", "--:--");
			}
			else
			{
				tbPaniDateTime.Text = string.Format(Strings.DateTimeFormat, dateTimePani, dateTimePani);
			}

			// If any of the three pressure values is blank, all three are shown as placeholders.
			if (string.IsNullOrWhiteSpace(systole) || string.IsNullOrWhiteSpace(diastole) ||
			    string.IsNullOrWhiteSpace(average))
			{
				tbPaniValue.Text = string.Format(Strings.PaniValueFormat, "---", "---", "---");
			}
			else
			{
				tbPaniValue.Text = string.Format(Strings.PaniValueFormat, systole, diastole, average);
			}

			// A revision not divisible by ten uses the beta format with its tens and units split:
			// revision 23 shows as 2 and 3, while revision 20 uses the plain format and shows 20.
			if (cpuVersion.Revision % 10 != 0)
			{
				tbCpuVersion.Text = string.Format(Strings.CpuVersionBeta, cpuVersion.Msb, cpuVersion.Lsb, cpuVersion.Revision / 10, cpuVersion.Revision % 10);
			}
			else
			{
				tbCpuVersion.Text = string.Format(Strings.CpuVersion, cpuVersion.Msb, cpuVersion.Lsb, cpuVersion.Revision);
			}
		}

		public void InsertNewPoint(double point)
		{
			graph.DrawPoint(point);
		}

		/// <summary>
		/// Rescales the plot for the current curve and then wipes it. Five units are taken off the
		/// height, so a trace clamped to the top stays inside the view. For ECG leads at height
		/// 205: adjustment = (200 - 20) / 400 = 0.45, and a sample of 400 maps to 400 * 0.45 + 20 =
		/// 200. For any other curve code the old scale is kept, but the plot is still cleared.
		/// </summary>
		public void UpdateGraphic()
		{
			switch (curve)
			{
				case CurveCode.SPO2:
					graph.UpdateGraphVariables(graph.ActualHeight - 5f, graph.ActualWidth, 120f, 0f);
					break;

				case CurveCode.DI:
				case CurveCode.DII:
				case CurveCode.DIII:
					graph.UpdateGraphVariables(graph.ActualHeight - 5f, graph.ActualWidth, 400f, 20f);
					break;
			}
			graph.Clear();
		}

		/// <summary>
		/// Exactly one tab mask is shown for a known curve, and none for an unknown code, which
		/// also leaves the plot colour and name as they were.
		/// </summary>
		public void UpdateTabs()
		{
			switch (curve)
			{
				case CurveCode.DI:
					maskDIActive.Visibility = Visibility.Visible;
					maskDIIActive.Visibility = Visibility.Hidden;
					maskDIIIActive.Visibility = Visibility.Hidden;
					maskSPO2Active.Visibility = Visibility.Hidden;
					graph.GraphColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,95,194,50)); //GREEN
					graph.GraphName = Strings.DI;
					break;

				case CurveCode.DII:
					maskDIActive.Visibility = Visibility.Hidden;
					maskDIIActive.Visibility = Visibility.Visible;
					maskDIIIActive.Visibility = Visibility.Hidden;
					maskSPO2Active.Visibility = Visibility.Hidden;
					graph.GraphColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,95, 194, 50)); //GREEN
					graph.GraphName = Strings.DII;
					break;

				case CurveCode.DIII:
					maskDIActive.Visibility = Visibility.Hidden;
					maskDIIActive.Visibility = Visibility.Hidden;
					maskDIIIActive.Visibility = Visibility.Visible;
					maskSPO2Active.Visibility = Visibility.Hidden;
					graph.GraphColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,95, 194, 50)); //GREEN
					graph.GraphName = Strings.DIII;
					break;

				case CurveCode.SPO2:
					maskDIActive.Visibility = Visibility.Hidden;
					maskDIIActive.Visibility = Visibility.Hidden;
					maskDIIIActive.Visibility = Visibility.Hidden;
					maskSPO2Active.Visibility = Visibility.Visible;
					graph.GraphColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,0, 173, 239)); //BLUE
					graph.GraphName = Strings.SPO2;
					break;

				default:
					maskDIActive.Visibility = Visibility.Hidden;
					maskDIIActive.Visibility = Visibility.Hidden;
					maskDIIIActive.Visibility = Visibility.Hidden;
					maskSPO2Active.Visibility = Visibility.Hidden;
					break;
			}
		}
		
		/// <summary>
		/// The Monitoring notification is raised before any forced curve change, so listeners see
		/// the mask change first and then a Curve notification from the setter.
		/// </summary>
		private void UpdateMonitoring()
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertiesNames.Monitoring));
			if (!Convert.ToBoolean(monitoring & MonitoringFlags.ECG))
			{
				btnDI.IsEnabled = false;
				btnDI.Opacity = 0.5;
				btnDII.IsEnabled = false;
				btnDII.Opacity = 0.5;
				btnDIII.IsEnabled = false;
				btnDIII.Opacity = 0.5;

				// With ECG off, the curve is moved to SPO2 so the plot never stays on a disabled
				// source.
				if (!curve.Equals(CurveCode.SPO2))
				{
					Curve = CurveCode.SPO2;
				}
			}
			else
			{
				btnDI.IsEnabled = true;
				btnDI.Opacity = 1;
				btnDII.IsEnabled = true;
				btnDII.Opacity = 1;
				btnDIII.IsEnabled = true;
				btnDIII.Opacity = 1;
			}

			if (!Convert.ToBoolean(monitoring & MonitoringFlags.OXI))
			{
				btnSPO2.IsEnabled = false;
				btnSPO2.Opacity = 0.5;

				// With oximetry off, the curve falls back to DII.
				if (curve.Equals(CurveCode.SPO2))
				{
					Curve = CurveCode.DII;
				}
			}
			else
			{
				btnSPO2.IsEnabled = true;
				btnSPO2.Opacity = 1;
			}
		}
		#endregion

		#region Events
		#region Buttons
		/// <summary>
		/// Only the Curve property is changed here; redrawing tabs and the plot is left to whoever
		/// listens for the Curve notification.
		/// </summary>
		private void Button_ChangeDeriv(object sender, RoutedEventArgs e)
		{
			if (sender is Button)
			{
				if (sender.Equals(btnDI))
				{
					Curve = CurveCode.DI;
				}
				else if (sender.Equals(btnDII))
				{
					Curve = CurveCode.DII;
				}
				else if (sender.Equals(btnDIII))
				{
					Curve = CurveCode.DIII;
				}
				else if (sender.Equals(btnSPO2))
				{
					Curve = CurveCode.SPO2;
				}
			}
		
		}
		#endregion

		/// <summary>
		/// Keeps at least one source enabled: unchecking the last checked box re-checks it, shows
		/// an error and leaves the mask unchanged.
		/// </summary>
		private void CheckBox_Toggled(object sender, RoutedEventArgs e)
		{
			if (sender.Equals(cbEcg))
			{
				if (cbEcg.IsChecked.Value)
				{
					// ORing with 9 sets bits 0 and 3; the AND mask in the other branch clears the
					// same two bits.
					monitoring =(byte) (monitoring | 9);
				}
				else
				{
					if (!cbSPO2.IsChecked.Value)
					{
						cbEcg.IsChecked = true;
						MessageBox.Show(Strings.NotAllowedMonitoringDisabled, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						monitoring =(byte) (monitoring & 0b11110110);
					}
				}
			}
			else if (sender.Equals(cbSPO2))
			{
				if (cbSPO2.IsChecked.Value)
				{
					monitoring = (byte)(monitoring | MonitoringFlags.OXI);
				}
				else
				{
					if (!cbEcg.IsChecked.Value)
					{
						cbSPO2.IsChecked = true;
						MessageBox.Show(Strings.NotAllowedMonitoringDisabled, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						monitoring = (byte) (monitoring & MonitoringFlags.OXIMask);
					}
				}
			}

			// Runs after every toggle, including a rejected one, so the buttons always match the
			// mask.
			UpdateMonitoring();
		}

		private void buttonExit_Click(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// On becoming visible the checkboxes are rebuilt from the mask, so they show its state and
		/// not leftover UI state. The Visibility notification is raised on every change, hidden or
		/// shown.
		/// </summary>
		private void graphGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.Visibility.Equals(Visibility.Visible))
			{
				if (Convert.ToBoolean(monitoring & MonitoringFlags.ECG))
				{
					cbEcg.IsChecked = true;
				}
				else
				{
					cbEcg.IsChecked = false;
				}

				if (Convert.ToBoolean(monitoring & MonitoringFlags.OXI))
				{
					cbSPO2.IsChecked = true;
				}
				else
				{
					cbSPO2.IsChecked = false;
				}

				UpdateMonitoring();
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertiesNames.Visibility));
		}
		#endregion
	}

	public partial class LanguageMenu
	{
		public event PropertyChangedEventHandler PropertyChanged;

		#region Constructors
		public LanguageMenu()
		{
			// specifies that LanguageMenu.xaml is the visual part of this class 
			InitializeComponent();
			// A missing or blank setting leaves every option unchecked; any other unknown value
			// falls back to Portuguese.
			var language = ConfigFile.ReadConfig(SpecialItems.ConfigFile.ConfigFileType.ApplicationSettings,"Language");
			if (!string.IsNullOrWhiteSpace(language))
			{
				switch (language.ToUpperInvariant())
				{
					case "EN-US":
						cbEnglish.IsChecked = true;
						break;

					case "ES-ES":
						cbSpanish.IsChecked = true;
						break;

					case "PT-BR":
						cbPortuguese.IsChecked = true;
						break;

					default:
						cbPortuguese.IsChecked = true;
						break;
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// The new language is only written to the settings file; the user is told to restart, and
		/// the current UI text is not changed.
		/// </summary>
		private void Option_Click(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton)
			{
				if (sender.Equals(cbEnglish))
				{
					ConfigFile.ModifyConfig(SpecialItems.ConfigFile.ConfigFileType.ApplicationSettings, "Language", "en-US");
				} else if (sender.Equals(cbSpanish))
				{
					ConfigFile.ModifyConfig(SpecialItems.ConfigFile.ConfigFileType.ApplicationSettings, "Language", "es-ES");
				}
				else if (sender.Equals(cbPortuguese))
				{
					ConfigFile.ModifyConfig(SpecialItems.ConfigFile.ConfigFileType.ApplicationSettings, "Language", "pt-BR");
				}
				MessageBox.Show(Strings.ResetPlease, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
				// Tells the main window to close the menu.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Language"));
			}
		}
		#endregion
	}

	public partial class Plot
	{
		#region Fields
		/// <summary>
		/// These objects form one path with a single figure. Its segments are updated in place and
		/// never replaced.
		/// </summary>
		private PathFigure pathFigure = new PathFigure();
		private PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
		private PathFigureCollection pathFigureCollection = new PathFigureCollection();
		private PathGeometry pathGeometry = new PathGeometry();

		private List<LineSegment> line = new List<LineSegment>();

		private Queue<int> points = new Queue<int>();

		private Thickness thickness = new Thickness(0,0,0,0);

		private double adjustmentY;
		private double offSetY;
		private int index;

		private Path path;
		private double height;
		private double width;

		private Thickness eraseBarMargin = new Thickness(0,0,0,0);
		#endregion

		#region Setters / Getters
		public SolidColorBrush GraphColor
		{
			set
			{
				nameText.Foreground = value;
				path.Stroke = value;
			}
		}
		public string GraphName { set { nameText.Text = value; } }
		#endregion

		#region Constructors
		public Plot()
		{
			InitializeComponent();
			InitializePath(System.Windows.Media.Brushes.Black);
			nameText.Foreground = System.Windows.Media.Brushes.Black;
		}

		public Plot(string curveName, SolidColorBrush graphColor)
		{
			InitializeComponent();
			InitializePath(graphColor);
			nameText.Text = curveName;
			nameText.Foreground = graphColor;
		}
		#endregion

		#region Class methods
		/// <summary>
		/// Scales the sample, caps it at the plot height (there is no lower clamp), and writes it
		/// into the segment at the cursor. The Y value is negated because the path is
		/// bottom-aligned and WPF's Y axis grows downward. The erase bar follows the cursor, which
		/// wraps to 0 after passing width. Before UpdateGraphVariables runs, adjustmentY is 0, so
		/// every sample maps to offSetY.
		/// </summary>
		public void DrawPoint(double point)
		{
			point = point * adjustmentY + offSetY;
			if (point > height)
				point = height;

			line[index].Point = new Point(index, -point);
			eraseBarMargin = new Thickness(index,0,0,0);
			eraseBar.Margin = eraseBarMargin;
			if (index < width)
			{
				index++;
			}
			else
				index = 0;
		}

		/// <summary>
		/// Maps biggestPoint onto the top of the plot and zero onto offSetY, so values span from
		/// offSetY up to height.
		/// </summary>
		public void UpdateGraphVariables(double height, double width, double biggestPoint, double offSetY)
		{
			this.offSetY = offSetY;
			this.height = height;
			this.width = width;
			adjustmentY = (height - offSetY) / biggestPoint;
		}

		/// <summary>
		/// Builds the fixed buffer of 920 segments once; DrawPoint and Clear address them by index
		/// as X coordinates.
		/// </summary>
		private void InitializePath(SolidColorBrush graphColor)
		{
			for (int i = 0; i < 920; i++)
			{
				line.Add(new LineSegment(new Point(i,0), true));
				pathSegmentCollection.Add(line[i]);
			}

			pathFigure.Segments = pathSegmentCollection;
			pathFigureCollection.Add(pathFigure);
			pathGeometry.Figures = pathFigureCollection;
			path = new Path();
			path.VerticalAlignment = VerticalAlignment.Bottom;
			path.Stroke = graphColor;
			path.StrokeThickness = 1;
			path.Data = pathGeometry;
			mainGrid.Children.Add(path);
		}

		/// <summary>
		/// Flattens the first width segments to the baseline at offSetY and resets the cursor, so
		/// the next sample is drawn at the left edge.
		/// </summary>
		public void Clear()
		{
			index = 0;
			while (index < width)
			{
				line[index].Point = new Point(index, -offSetY);
				index++;
			}

			index = 0;
		}
		#endregion
	}
}
