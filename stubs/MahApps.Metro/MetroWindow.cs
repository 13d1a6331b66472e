// Stand-in for the MahApps.Metro window library, which the NuGet source here does not serve.
// It holds only MetroWindow, as a plain WPF Window, so that MainWindow builds and runs. On a
// machine that has the MahApps.Metro package, the package replaces this project.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Window base class of MainWindow
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
