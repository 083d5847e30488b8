/*
 * Edits an IPv4 address both as an IPAddress object and as four bound byte properties, and keeps
 * the two in step through their change callbacks. A change to one byte rebuilds IPAddress from the
 * current address with that byte replaced. A change to IPAddress writes its first four bytes back
 * into Byte0 to Byte3. The two directions call into each other, so setting a byte also passes
 * through the address callback. Text typed into the editor is limited to digits.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for IPAddressEditor.xaml
    /// </summary>
    public partial class IPAddressEditor : UserControl
    {
        public static readonly DependencyProperty IPAddressProperty = DependencyProperty.Register("IPAddress", typeof(IPAddress), typeof(IPAddressEditor), new FrameworkPropertyMetadata(new IPAddress(new byte[] { 192, 168, 0, 1 }), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IPAddressChangedCallback));

        /// <summary>
        /// All four byte properties share Byte0ChangedCallback, which tells them apart by the
        /// property in the event args. The defaults 192, 168, 0, 1 match the IPAddress default.
        /// </summary>
        public static readonly DependencyProperty Byte0Property = DependencyProperty.Register("Byte0", typeof(byte), typeof(IPAddressEditor), new FrameworkPropertyMetadata((byte)192, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Byte0ChangedCallback, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty Byte1Property = DependencyProperty.Register("Byte1", typeof(byte), typeof(IPAddressEditor), new FrameworkPropertyMetadata((byte)168, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Byte0ChangedCallback, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty Byte2Property = DependencyProperty.Register("Byte2", typeof(byte), typeof(IPAddressEditor), new FrameworkPropertyMetadata((byte)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Byte0ChangedCallback, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty Byte3Property = DependencyProperty.Register("Byte3", typeof(byte), typeof(IPAddressEditor), new FrameworkPropertyMetadata((byte)1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Byte0ChangedCallback, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        
        private static void Byte0ChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dpcea)
        {
            byte val = (byte) dpcea.NewValue;
            var editor = (IPAddressEditor) dependencyObject;
            // Starts from the current address bytes, or from the four byte properties when
            // IPAddress is null, so only the changed position differs.
            var addressBytes = editor.IPAddress != null ? editor.IPAddress.GetAddressBytes() : new[] { editor.Byte0, editor.Byte1, editor.Byte2, editor.Byte3 };

            if (dpcea.Property == Byte0Property)
                addressBytes[0] = val;
            if (dpcea.Property == Byte1Property)
                addressBytes[1] = val;
            if (dpcea.Property == Byte2Property)
                addressBytes[2] = val;
            if (dpcea.Property == Byte3Property)
                addressBytes[3] = val;


            editor.IPAddress = new IPAddress(addressBytes);
        }

        public byte Byte0
        {
            get { return (byte)GetValue(Byte0Property); }
            set { SetValue(Byte0Property, value); }
        }

        public byte Byte1
        {
            get { return (byte)GetValue(Byte1Property); }
            set { SetValue(Byte1Property, value); }
        }

        public byte Byte2
        {
            get { return (byte)GetValue(Byte2Property); }
            set { SetValue(Byte2Property, value); }
        }

        public byte Byte3
        {
            get { return (byte)GetValue(Byte3Property); }
            set { SetValue(Byte3Property, value); }
        }

        private static void IPAddressChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dpce)
        {
            IPAddress address = dpce.NewValue != null ? (IPAddress)dpce.NewValue : new IPAddress(new byte[] { 127, 0, 0, 1 });

            var editor = (IPAddressEditor)dependencyObject;
            // Only the first four address bytes are copied into the fields.
            var addressBytes = address.GetAddressBytes();
            editor.Byte0 = addressBytes[0];
            editor.Byte1 = addressBytes[1];
            editor.Byte2 = addressBytes[2];
            editor.Byte3 = addressBytes[3];
        }

        public IPAddress IPAddress
        {
            get { return (IPAddress)GetValue(IPAddressProperty); }
            set { SetValue(IPAddressProperty, value); }
        }


        public IPAddressEditor()
        {
            InitializeComponent();

        }
        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any text that is not a substring of the digit list. For example, "7" is found
            // at index 7 and passes, while "a" gives -1 and is marked handled, so it never reaches
            // the text box.
            e.Handled = "0123456789".IndexOf(e.Text) < 0;
        }


    }
}
