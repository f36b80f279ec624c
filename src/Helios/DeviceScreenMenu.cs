using System.Windows;
using System.Windows.Controls;



namespace Helios
{
    /// <summary>
    /// Lógica de interacción para DeviceScreenMenu.xaml
    /// </summary>
    public partial class DeviceScreenMenu : UserControl
    {
        /// <summary>
        /// Layout and named reading fields come from DeviceScreenMenu.xaml; this class adds no
        /// behaviour.
        /// </summary>
        public DeviceScreenMenu()
        {
            // Must run first, or the named XAML fields stay null.
            InitializeComponent();
        }
    }
}
