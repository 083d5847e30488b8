/*
 * Edits a 16-bit mask as 16 on/off flags. Mask is the two-way value, and whenever it changes its
 * callback rebuilds BoolMask as a new list in which entry i is bit i. The checkbox handlers work
 * the other way, setting or clearing one bit of Mask from the checkbox's Tag. That change in turn
 * rebuilds BoolMask.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for DetectorsMaskEditor.xaml
    /// </summary>
    public partial class DetectorsMaskEditor : UserControl
    {
        /// <summary>
        /// Binds two-way and pushes to the source on every change, so each checkbox toggle reaches
        /// the bound value immediately.
        /// </summary>
        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof (ushort), typeof (DetectorsMaskEditor),
                                        new FrameworkPropertyMetadata(
                                            (ushort) 0,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            PropertyChangedCallback,
                                            null,
                                            true,
                                            UpdateSourceTrigger.PropertyChanged));

        private static void BoolMaskCallback(DependencyObject dependencyObject,
                                             DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
        }

        /// <summary>
        /// This default collection is one shared instance; each editor sets its own in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty BoolMaskProperty =
            DependencyProperty.Register("BoolMask", typeof (ObservableCollection<bool>), typeof (DetectorsMaskEditor),
                                        new FrameworkPropertyMetadata(new ObservableCollection<bool>(new bool[16]),
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      BoolMaskCallback,
                                                                      null,
                                                                      true,
                                                                      UpdateSourceTrigger.PropertyChanged));

        public ObservableCollection<bool> BoolMask
        {
            get { return (ObservableCollection<bool>) GetValue(BoolMaskProperty); }
            set { SetValue(BoolMaskProperty, value); }
        }

        /// <summary>
        /// Falls back to 0 when NewValue is null, then tests each bit: Mask 5 (binary 101) gives
        /// true, false, true followed by thirteen false. The whole collection is replaced rather
        /// than edited, so anything bound to BoolMask receives a new object.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject,
                                                    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var newValue = (ushort) 0;
            if (dependencyPropertyChangedEventArgs.NewValue != null)
                newValue = (ushort) dependencyPropertyChangedEventArgs.NewValue;
            var depObject = (DetectorsMaskEditor) dependencyObject;
            var bMask = new ObservableCollection<bool>();
            for (var i = 0; i < 16; i++)
            {
                bMask.Add((newValue & (1 << i)) > 0);
            }
            depObject.BoolMask = bMask;
        }

        public ushort Mask
        {
            get { return (ushort) GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public DetectorsMaskEditor()
        {
            // Gives each instance its own 16 false entries, matching Mask's default of 0, before
            // the XAML content is built.
            BoolMask = new ObservableCollection<bool>(new bool[16]);
            InitializeComponent();
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Tag must hold a boxed ushort bit value, because any other type makes the unboxing
            // cast throw.
            var cb = (CheckBox) sender;
            // Sets only that bit: Mask 4 with Tag 1 becomes 5.
            Mask |= (ushort) cb.Tag;
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox) sender;
            // The ~ operator works on int, so the result is cast back to ushort: Mask 7 with Tag 2
            // gives 7 & ~2 = 5.
            Mask = (ushort) (Mask & ~(ushort) cb.Tag);
        }
    }
}
