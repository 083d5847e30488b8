/*
 * Shows one of two images according to a boolean alarm flag: true makes ImageA visible and
 * collapses ImageD, and false does the reverse. Two image-source properties feed those same
 * elements: ImageYesStatus goes into ImageA and ImageNoStatus into ImageD, each through its own
 * change callback. All state lives in the dependency properties and the two child image elements.
 * The callbacks write straight to the elements rather than through bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace MetroLibraryControls
{
    public partial class AlarmImage : UserControl
    {
        public static readonly DependencyProperty AlarmProperty =
            DependencyProperty.Register("Alarm", typeof (bool), typeof (AlarmImage),
                                        new PropertyMetadata(false, AlarmChanged));

        /// <summary>
        /// WPF runs this only when Alarm actually changes, so the two visibilities stay as the
        /// elements start out until the first change. After that exactly one image is visible: true
        /// shows ImageA and collapses ImageD, and false does the opposite.
        /// </summary>
        private static void AlarmChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmImage) depObj;
            if ((bool) args.NewValue)
            {
                TheControl.ImageA.Visibility = Visibility.Visible;
                TheControl.ImageD.Visibility = Visibility.Collapsed;
            }
            else
            {
                TheControl.ImageA.Visibility = Visibility.Collapsed;
                TheControl.ImageD.Visibility = Visibility.Visible;
            }
        }

        public bool Alarm
        {
            get { return (bool) GetValue(AlarmProperty); }
            set { SetValue(AlarmProperty, value); }
        }


        /// <summary>
        /// The image shown while Alarm is false.
        /// </summary>
        public static readonly DependencyProperty ImageNoStatusProperty =
            DependencyProperty.Register("ImageNoStatus", typeof (ImageSource), typeof (AlarmImage),
                                        new PropertyMetadata(new BitmapImage(), ImageDChanged));


        private static void ImageDChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmImage) depObj;
            // The new value is cast and copied to the element, so a null ImageSource leaves the
            // element with no picture.
            TheControl.ImageD.Source = (ImageSource) args.NewValue;
        }

        public ImageSource ImageNoStatus
        {
            get { return (ImageSource) GetValue(ImageNoStatusProperty); }
            set { SetValue(ImageNoStatusProperty, value); }
        }

        public ImageSource ImageYesStatus
        {
            get { return (ImageSource) GetValue(ImageYesStatusProperty); }
            set { SetValue(ImageYesStatusProperty, value); }
        }

        /// <summary>
        /// The callback sets the image shown while Alarm is true.
        /// </summary>
        public static readonly DependencyProperty ImageYesStatusProperty =
            DependencyProperty.Register("ImageYesStatus", typeof (ImageSource), typeof (AlarmImage),
                                        new PropertyMetadata(new BitmapImage(), ImageAChanged));

        private static void ImageAChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmImage) depObj;
            // Mirrors ImageDChanged for the alarm image. Both images keep their sources while
            // collapsed, so toggling Alarm only swaps which one is visible.
            TheControl.ImageA.Source = (ImageSource) args.NewValue;
        }

        public AlarmImage()
        {
            InitializeComponent();
        }
    }
}
