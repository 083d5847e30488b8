/*
 * Shows two independent alarm labels, LabelA and LabelB, each switched between visible and
 * collapsed by its own boolean property. Two string properties set the labels' content, and one
 * brush property sets a shared background for both. Every property pushes its new value straight
 * into the labels from a static change callback. The labels therefore reflect only values changed
 * after construction, because this code does not copy the property defaults themselves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MetroLibraryControls
{
    public partial class AlarmText : UserControl
    {
        #region Alarm1

        public static readonly DependencyProperty Alarm1Property =
            DependencyProperty.Register("Alarm1", typeof (bool), typeof (AlarmText), new PropertyMetadata(false, Alarm1Changed));

        /// <summary>
        /// True shows LabelA and false collapses it, so it takes no layout space instead of merely
        /// being hidden. Alarm2 has no effect on this label.
        /// </summary>
        private static void Alarm1Changed(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmText) depObj;
            if ((bool) args.NewValue)
                TheControl.LabelA.Visibility = Visibility.Visible;
            else
                TheControl.LabelA.Visibility = Visibility.Collapsed;
        }

        public bool Alarm1
        {
            get { return (bool) GetValue(Alarm1Property); }
            set { SetValue(Alarm1Property, value); }
        }

        #endregion

        #region Alarm2

        public static readonly DependencyProperty Alarm2Property =
            DependencyProperty.Register("Alarm2", typeof (bool), typeof (AlarmText), new PropertyMetadata(false,
                                                                                                        Alarm2Changed));

        /// <summary>
        /// Applies the same rule as Alarm1Changed to LabelB, so both labels, one of them or neither
        /// can be visible at once.
        /// </summary>
        private static void Alarm2Changed(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmText) depObj;
            if ((bool) args.NewValue)
                TheControl.LabelB.Visibility = Visibility.Visible;
            else
                TheControl.LabelB.Visibility = Visibility.Collapsed;
        }

        public bool Alarm2
        {
            get { return (bool) GetValue(Alarm2Property); }
            set { SetValue(Alarm2Property, value); }
        }

        #endregion

        #region Alarm1Text

        /// <summary>
        /// The default is "Alarm1", but WPF calls Alarm1TextChanged only on a change, so that
        /// default is never passed to LabelA through this code.
        /// </summary>
        public static readonly DependencyProperty Alarm1TextProperty =
            DependencyProperty.Register("Alarm1Text", typeof (string), typeof (AlarmText), new PropertyMetadata("Alarm1",
                                                                                                                Alarm1TextChanged));


        private static void Alarm1TextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmText) depObj;
            // Content takes the object as it is, so a null text leaves the label empty.
            TheControl.LabelA.Content = args.NewValue;
        }

        public string Alarm1Text
        {
            get { return (string) GetValue(Alarm1TextProperty); }
            set { SetValue(Alarm1TextProperty, value); }
        }

        #endregion

        #region Alarm2Text

        public static readonly DependencyProperty Alarm2TextProperty =
            DependencyProperty.Register("Alarm2Text", typeof (string), typeof (AlarmText), new PropertyMetadata("Alarm2",
                                                                                                                Alarm2TextChanged));


        private static void Alarm2TextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var TheControl = (AlarmText) depObj;
            // Performs the same copy as Alarm1TextChanged, targeting LabelB.
            TheControl.LabelB.Content = args.NewValue;
        }

        public string Alarm2Text
        {
            get { return (string) GetValue(Alarm2TextProperty); }
            set { SetValue(Alarm2TextProperty, value); }
        }

        #endregion

        #region AlarmBackground

        /// <summary>
        /// One brush drives both labels' backgrounds. The default transparent brush is not applied
        /// by the callback; only a later change is.
        /// </summary>
        public static readonly DependencyProperty AlarmBackgroundProperty =
            DependencyProperty.Register("AlarmBackground", typeof (SolidColorBrush), typeof (AlarmText),
                                        new PropertyMetadata(new SolidColorBrush(Colors.Transparent), AlarmBackgroundChanged));


        private static void AlarmBackgroundChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var theControl = (AlarmText) depObj;
            // Both labels receive the same brush instance, so a later change made inside that
            // brush shows on both.
            theControl.LabelA.Background = (SolidColorBrush) args.NewValue;
            theControl.LabelB.Background = (SolidColorBrush) args.NewValue;
        }

        public SolidColorBrush AlarmBackground
        {
            get { return (SolidColorBrush) GetValue(AlarmBackgroundProperty); }
            set { SetValue(AlarmBackgroundProperty, value); }
        }

        #endregion

        public AlarmText()
        {
            InitializeComponent();
        }
    }
}
