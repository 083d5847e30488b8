/*
 * Publishes the control's rendered size through two settable dependency properties, ActWidth and
 * ActHeight, refreshed from ActualWidth and ActualHeight on every size change.
 */
using System.Windows;
using System.Windows.Controls;

namespace MetroLibraryControls
{
    public partial class CanvasAS : UserControl
    {
        /// <summary>
        /// No default is given, so both sizes read 0.0 until the first SizeChanged.
        /// </summary>
        public static readonly DependencyProperty ActWidthProperty =
            DependencyProperty.Register("ActWidth", typeof (double), typeof (CanvasAS), new PropertyMetadata());

        public double ActWidth
        {
            get { return (double) GetValue(ActWidthProperty); }
            set { SetValue(ActWidthProperty, value); }
        }

        public static readonly DependencyProperty ActHeightProperty =
            DependencyProperty.Register("ActHeight", typeof (double), typeof (CanvasAS), new PropertyMetadata());

        public double ActHeight
        {
            get { return (double) GetValue(ActHeightProperty); }
            set { SetValue(ActHeightProperty, value); }
        }

        public CanvasAS()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Copies the size after layout: for example, a 300 by 200 render sets ActWidth to 300
            // and ActHeight to 200.
            ActHeight = ActualHeight;
            ActWidth = ActualWidth;
        }
    }
}
