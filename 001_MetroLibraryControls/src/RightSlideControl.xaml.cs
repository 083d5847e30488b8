/*
 * Provides a panel whose thumb slides sideways to uncover a second area. The IsOpen property
 * drives a margin animation on ThumbControl, and the two template properties push their values
 * straight into ThumbControl and RightContentControl. Double-clicking the thumb toggles IsOpen,
 * and leaving the grid closes it. Opening moves at once, but closing waits a second before sliding
 * back, so the pointer can leave briefly without the panel snapping shut.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for RightSlideControl.xaml
    /// </summary>
    public partial class RightSlideControl : UserControl
    {

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
                "IsOpen", typeof(Boolean), typeof(RightSlideControl),
                 new PropertyMetadata(false));

        /// <summary>
        /// The open and close animations start only when IsOpen is assigned through this property.
        /// A binding, style or direct SetValue writes the dependency property without passing
        /// through this setter, so no animation starts.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set
            {
                SetValue(IsOpenProperty, value);
                IsOpenChanged();
            }
        }

        /// <summary>
        /// Each call starts a fresh 200 ms ThicknessAnimation on the thumb's Margin. BeginAnimation
        /// replaces whatever animation is running, so opening during the one-second close delay
        /// cancels the pending close and the thumb stays shifted.
        /// </summary>
        private void IsOpenChanged()
        {
            if (IsOpen == false)
            {
                var animation = new ThicknessAnimation();
                animation.To = new Thickness(0, 0, 0, 0);
                animation.BeginTime = TimeSpan.FromMilliseconds(1000);

                animation.Duration = TimeSpan.FromMilliseconds(200);
                this.ThumbControl.BeginAnimation(Thumb.MarginProperty, animation);
            }
            else
            {
                var animation = new ThicknessAnimation();
                // Left -90 and right 90 keep the thumb's width while moving it 90 units to the
                // left. From a zero margin the thumb ends 90 units further left, uncovering the
                // area behind it.
                animation.To = new Thickness(-90, 0, 90, 0);
                animation.Duration = TimeSpan.FromMilliseconds(200);
                this.ThumbControl.BeginAnimation(Thumb.MarginProperty, animation);
            }
        }


        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty RightControlProperty = DependencyProperty.Register(
                "RightControl", typeof(ControlTemplate), typeof(RightSlideControl),
                 new FrameworkPropertyMetadata(new ControlTemplate()
                 {
                     VisualTree = new FrameworkElementFactory(typeof(Label))
                 },
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// The setter stores the template and then applies the stored value to RightContentControl.
        /// The child therefore changes only when the template is set through this property, not
        /// through a binding or SetValue.
        /// </summary>
        public ControlTemplate RightControl
        {
            get { return (ControlTemplate)GetValue(RightControlProperty); }
            set
            {
                SetValue(RightControlProperty, value);
                RightContentControl.Template = RightControl;
            }
        }

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty LeftControlProperty = DependencyProperty.Register(
                "LeftControl", typeof(ControlTemplate), typeof(RightSlideControl),
                 new FrameworkPropertyMetadata(new ControlTemplate()
                 {
                     VisualTree = new FrameworkElementFactory(typeof(Label))
                 },
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ControlTemplate LeftControl
        {
            get { return (ControlTemplate)GetValue(LeftControlProperty); }
            set
            {
                SetValue(LeftControlProperty, value);
                ThumbControl.Template = LeftControl;
            }
        }


        private void onDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {

        }

        public RightSlideControl()
        {
            this.InitializeComponent();
        }

        private void ThumbControl_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsOpen == true)
            {
                IsOpen = false;
            }
            else
            {
                IsOpen = true;
            }
        }

        /// <summary>
        /// Sets IsOpen to false even when the panel is already closed, which restarts the delayed
        /// close animation each time the pointer leaves.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsOpen = false;
        }


    }
}
