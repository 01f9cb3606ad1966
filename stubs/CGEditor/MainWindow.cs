// Stand-in for CGEditor.MainWindow, the main window of the separate character generator editor.
// BrinoVio only declares a field of this type (StaticClass.CgWindow); it uses no member of it.
using System.Windows;

namespace CGEditor
{
    public class MainWindow : Window
    {
    }
}
