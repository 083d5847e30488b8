/*
 * Builds a sliding panel with a Border named ThumbControl. A single click slides it 90 units left
 * to uncover content behind it, and it slides back a second after the pointer leaves the grid.
 * IsOpen drives the margin animation through its CLR setter, and a detail button shows or hides
 * BottomContentControl. Image, command and three template properties are exposed as dependency
 * properties, but nothing in this code-behind reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for SlideContentControl.xaml
    /// </summary>
    public partial class SlideContentControl : UserControl
    {


        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
                "IsOpen", typeof(Boolean), typeof(SlideContentControl),
                 new PropertyMetadata(false));

        /// <summary>
        /// The animation is started from this setter only. Assigning IsOpen through a binding or
        /// SetValue changes the value without moving the thumb.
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
        /// Closing waits 1000 ms and then takes 200 ms to return the margin to zero, while opening
        /// starts at once and takes 200 ms. Because BeginAnimation replaces a running animation on
        /// the same property, a click to reopen during the delay cancels the pending close.
        /// </summary>
        private void IsOpenChanged()
        {
            if (IsOpen == false)
            {
                var animation = new ThicknessAnimation();
                animation.To = new Thickness(0, 0, 0, 0);
                animation.BeginTime = TimeSpan.FromMilliseconds(1000);

                animation.Duration = TimeSpan.FromMilliseconds(200);
                // Border.MarginProperty is the Margin property inherited from FrameworkElement, so
                // this animates the same Margin that a plain Margin setting would.
                this.ThumbControl.BeginAnimation(Border.MarginProperty, animation);
            }
            else
            {
                var animation = new ThicknessAnimation();
                // Example: a thumb with zero margin ends at left -90 and right 90, sitting 90
                // units further left with its width unchanged.
                animation.To = new Thickness(-90, 0, 90, 0);
                animation.Duration = TimeSpan.FromMilliseconds(200);
                this.ThumbControl.BeginAnimation(Border.MarginProperty, animation);
            }
        }

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ButtonImage1Property = DependencyProperty.Register(
                "ButtonImage1", typeof(ImageSource), typeof(SlideContentControl),
                 new PropertyMetadata(null));


        public ImageSource ButtonImage1
        {
            get { return (ImageSource)GetValue(ButtonImage1Property); }
            set { SetValue(ButtonImage1Property, value); }
        }
        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ButtonCommand1Property = DependencyProperty.Register(
                "ButtonCommand1", typeof(RoutedCommand), typeof(SlideContentControl),
                 new PropertyMetadata(null));


        /// <summary>
        /// The property is typed as RoutedCommand, so only routed commands can be assigned here,
        /// not an arbitrary ICommand.
        /// </summary>
        public RoutedCommand ButtonCommand1
        {
            get { return (RoutedCommand)GetValue(ButtonCommand1Property); }
            set { SetValue(ButtonCommand1Property, value); }
        }

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ButtonImage2Property = DependencyProperty.Register(
                "ButtonImage2", typeof(ImageSource), typeof(SlideContentControl),
                 new PropertyMetadata(null));


        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty RightControlProperty = DependencyProperty.Register(
                "RightControl", typeof(ControlTemplate), typeof(SlideContentControl),
                 new FrameworkPropertyMetadata(new ControlTemplate()
                 {
                     VisualTree = new FrameworkElementFactory(typeof(Label))
                 },
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// The default for each template property is a single ControlTemplate with a Label root. It
        /// is created once in the registration metadata and shared by every instance that has not
        /// set its own.
        /// </summary>
        public ControlTemplate RightControl
        {
            get { return (ControlTemplate)GetValue(RightControlProperty); }
            set { SetValue(RightControlProperty, value); }
        }



        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty BottomControlProperty = DependencyProperty.Register(
                "BottomControl", typeof(ControlTemplate), typeof(SlideContentControl),
                 new FrameworkPropertyMetadata(new ControlTemplate()
                 {
                     VisualTree = new FrameworkElementFactory(typeof(Label))
                 },
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public ControlTemplate BottomControl
        {
            get { return (ControlTemplate)GetValue(BottomControlProperty); }
            set
            {
                SetValue(BottomControlProperty, value);
            }
        }



        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty LeftControlProperty = DependencyProperty.Register(
                "LeftControl", typeof(ControlTemplate), typeof(SlideContentControl),
                 new FrameworkPropertyMetadata(new ControlTemplate()
                 {
                     VisualTree = new FrameworkElementFactory(typeof(Label))
                 },
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// Unlike RightSlideControl, this setter and the other template setters here only record
        /// the value. They do not assign a template to any child element.
        /// </summary>
        public ControlTemplate LeftControl
        {
            get { return (ControlTemplate)GetValue(LeftControlProperty); }
            set
            {
                SetValue(LeftControlProperty, value);
            }
        }


        private void onDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {

        }

        public SlideContentControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A single mouse click toggles IsOpen, and going through the property runs the slide
        /// animation.
        /// </summary>
        private void ThumbControl_OnMouseClick(object sender, MouseButtonEventArgs e)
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
        /// Leaving the grid always sets IsOpen to false. This schedules the delayed close even when
        /// the panel is already closed.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsOpen = false;
        }

        /// <summary>
        /// Only Collapsed counts as hidden here. A Visible panel collapses, and a Hidden one is
        /// switched to Collapsed rather than shown, so it needs a second click to appear.
        /// </summary>
        private void ButtonDetail_OnClick(object sender, RoutedEventArgs e)
        {
            if(this.BottomContentControl.Visibility == Visibility.Collapsed)
            {
                this.BottomContentControl.Visibility = Visibility.Visible;
            }
            else
            {
                this.BottomContentControl.Visibility = Visibility.Collapsed;
            }
        }
    }
}
