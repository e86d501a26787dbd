// Stand-in for WPF's System.Windows.Window on Linux: MainWindow keeps only its static fields there, so
// the window is never shown; it carries the Visibility that MainWindow.xaml.cs sets and the
// InitializeComponent that XAML would otherwise generate.
namespace System.Windows
{
    public enum Visibility { Visible = 0, Hidden = 1, Collapsed = 2 }

    public class Window
    {
        public Visibility Visibility { get; set; } = Visibility.Collapsed;

        protected void InitializeComponent() { }
    }
}

// Only so that `using System.Windows.Controls;` (MainWindow.xaml.cs) and `using System.Windows.Documents;`
// (Routes/V1/Payments/BatchStation.cs) name a namespace that exists; nothing from them is used.
namespace System.Windows.Controls { internal static class NamespaceMarker { } }

namespace System.Windows.Documents { internal static class NamespaceMarker { } }
