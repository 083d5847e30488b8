/*
 * Implements an image button that flips its IsCheck flag on each mouse press and mirrors its
 * ImageSource property into the Image element inside it. The image copy happens in a
 * property-changed callback, so it follows bindings and styles as well as direct assignment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for TrueButton.xaml
    /// </summary>
    public partial class TrueButton : UserControl
    {
        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsCheckProperty = DependencyProperty.Register(
                "IsCheck", typeof(Boolean), typeof(TrueButton),
                 new PropertyMetadata(false, new PropertyChangedCallback(Checking)));

        public bool IsCheck
        {
            get { return (bool)GetValue(IsCheckProperty); }
            set
            {
                SetValue(IsCheckProperty, value);
            }
        }

        private static void Checking(DependencyObject depObj, DependencyPropertyChangedEventArgs args) {
        }


        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
                "ImageSource", typeof(ImageSource), typeof(TrueButton),
                 new PropertyMetadata(new BitmapImage(), new PropertyChangedCallback(ImageChanged)));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Runs only when the value changes. The default empty BitmapImage, shared by every
        /// TrueButton, is therefore never copied to the Image element, which keeps whatever source
        /// the markup gave it until ImageSource is set.
        /// </summary>
        private static void ImageChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            TrueButton mainObj = depObj as TrueButton;
            mainObj.Image.Source = (ImageSource)args.NewValue;
        }
        public TrueButton()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Toggles IsCheck on the element named TrueButtonControl rather than on this, reading its
        /// current value to pick the new one: false becomes true, and true becomes false.
        /// </summary>
        private void TrueButtonControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(TrueButtonControl.IsCheck == false)
            {
                TrueButtonControl.IsCheck = true;
            }
            else
            {
                TrueButtonControl.IsCheck = false;
            }
        }


    }
}
