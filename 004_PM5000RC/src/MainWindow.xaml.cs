using System;
using System.Windows;

namespace PM5000RC
{
    /// <summary>
    /// The main window over a HostFormViewModel; closing it disposes the view model, which saves
    /// the settings and disconnects.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ((IDisposable)DataContext).Dispose();
        }
    }
}
