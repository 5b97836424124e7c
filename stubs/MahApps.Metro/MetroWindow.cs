// Stand-in for MahApps.Metro's MetroWindow, which is not served here: a plain WPF window,
// so that the dialogs' XAML (assembly=MahApps.Metro) compiles.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
