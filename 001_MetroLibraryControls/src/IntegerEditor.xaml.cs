/*
 * Holds an integer Value with Minimum and Maximum bounds as two-way dependency properties, and
 * filters keyboard input to digits. None of the three properties has a change callback or
 * coercion, so setting one does not alter the others.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for IntegerEditor.xaml
    /// </summary>
    public partial class IntegerEditor : UserControl
    {
        /// <summary>
        /// Each bound defaults to 0 and updates its source on every change.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerEditor), new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerEditor), new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(IntegerEditor), new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));

        public int Value
        {
            get { return (int) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Maximum
        {
            get { return (int) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int Minimum
        {
            get { return (int) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public IntegerEditor()
        {
            InitializeComponent();
        }


        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marks non-digit text as handled so the text box never receives it. The minus sign is
            // not in the list, so a negative value cannot be typed.
            e.Handled = "0123456789".IndexOf(e.Text) < 0;
        }

        /// <summary>
        /// Disables Cut and Paste. Pasted text does not go through PreviewTextInput, so it would
        /// bypass the digit filter.
        /// </summary>
        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

    }
}
