/*
 * Presents a byte as eight on/off flags. Setting Mask rebuilds BoolMask, an eight-entry list where
 * entry i holds bit i. The checked and unchecked handlers set or clear the bit stored in a
 * checkbox's Tag on Mask, and that change rebuilds BoolMask again through the change callback.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;


namespace MetroLibraryControls
{
    
    /// <summary>
    /// Interaction logic for EnabledMaskEditor.xaml
    /// </summary>
    public partial class EnabledMaskEditor 
    {
        /// <summary>
        /// Registered two-way with PropertyChanged updates, so each bit change reaches a bound
        /// source at once. The default is 0, with all flags off.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof (byte), typeof(EnabledMaskEditor), new FrameworkPropertyMetadata((byte)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty BoolMaskProperty = DependencyProperty.Register("BoolMask", typeof (ObservableCollection<bool>), typeof(EnabledMaskEditor), new FrameworkPropertyMetadata(new ObservableCollection<bool>(new bool[8]), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoolMaskCallback, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));

        private static void BoolMaskCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
        }

        public ObservableCollection<bool> BoolMask
        {
            get { return (ObservableCollection<bool>)GetValue(BoolMaskProperty); }
            set { SetValue(BoolMaskProperty, value); }
        }

        /// <summary>
        /// Builds a new collection instead of editing the old one, so assigning it raises a change
        /// of BoolMask itself. For Mask 5 (binary 101) the list is true, false, true, then five
        /// false entries.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            byte val = 0;
            // A null new value leaves val at 0, which gives eight false entries.
            if (dependencyPropertyChangedEventArgs.NewValue != null)
                val = (byte)dependencyPropertyChangedEventArgs.NewValue;

            EnabledMaskEditor enabledMaskEditor = (EnabledMaskEditor)dependencyObject;
            // make a bool mask from the Mask
            var boolMask = new ObservableCollection<bool>();

            for (int i = 0; i < 8; i++)
            {
                boolMask.Add((val & 1 << i) > 0);
            }
            
            enabledMaskEditor.BoolMask = boolMask;
        }



        public byte Mask
        {
            get { return (byte) GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public EnabledMaskEditor()
        {
            // Each editor gets its own collection; the registered default is shared by all.
            BoolMask = new ObservableCollection<bool>(new bool[8]);
            InitializeComponent();
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox) sender;
            // Sets the checkbox's bit: with Mask 5 and Tag 2, Mask becomes 7.
            Mask |= (byte)checkbox.Tag;
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;
            // Clears the checkbox's bit: Mask 7 with Tag 4 gives 7 & ~4 = 3.
            Mask = (byte)(Mask & ~(byte)checkbox.Tag);
        }

        
    }
}
