using System.Windows;

namespace Helios
{
    /// <summary>
    /// Lógica interna para App
    /// </summary>
	public partial class App : Application
	{
	}
}
