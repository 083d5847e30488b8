/*
 * Wraps a DoubleUpDown numeric box (DUD) with bindable Minimum, Maximum, Value, Step and Accuracy
 * properties, all two-way and pushing to the source on every change. Accuracy is the only one with
 * code here: its callback turns the digit count into the box's display format. Keyboard input is
 * filtered to digits and a single decimal separator. Cut and paste are blocked so that text cannot
 * arrive by another route.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Key = System.Windows.Input.Key;

namespace MetroLibraryControls
{
    /// <summary>
    /// Interaction logic for DoubleEditor.xaml
    /// </summary>
    public partial class DoubleEditor : UserControl
    {
        /// <summary>
        /// Minimum and Maximum both default to 0.0 and have no callback or coercion here, so this
        /// class does not clamp Value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof (double), typeof (DoubleEditor),
                                        new FrameworkPropertyMetadata(
                                            0.0,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            null,
                                            null,
                                            true,
                                            UpdateSourceTrigger.PropertyChanged));

        public double Minimum
        {
            get { return (double) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof (double), typeof (DoubleEditor),
                                        new FrameworkPropertyMetadata(
                                            0.0,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            null,
                                            null,
                                            true,
                                            UpdateSourceTrigger.PropertyChanged));

        public double Maximum
        {
            get { return (double) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof (double), typeof (DoubleEditor),
                                        new FrameworkPropertyMetadata(
                                            0.0,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            null, null,
                                            true,
                                            UpdateSourceTrigger.PropertyChanged));

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Step defaults to 1.0 and, like the other numeric properties, has no callback here.
        /// </summary>
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof (double), typeof (DoubleEditor),
                                        new FrameworkPropertyMetadata(
                                            1.0,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            null, null,
                                            true,
                                            UpdateSourceTrigger.PropertyChanged));


        public double Step
        {
            get { return (double) GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public static readonly DependencyProperty AccuracyProperty =
            DependencyProperty.Register("Accuracy", typeof (int), typeof (DoubleEditor),
                                        new FrameworkPropertyMetadata(
                                            2,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            PropertyChangedCallback,
                                            null,
                                            true,
                                            UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Builds a standard .NET numeric format: Accuracy 3 gives "N3", which shows 1234.5 as
        /// 1,234.500 in an English culture. This runs only on a change, so this code does not push
        /// the default of 2 to DUD.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject,
                                                    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var depObject = (DoubleEditor) dependencyObject;
            var newAccuracy = (int) dependencyPropertyChangedEventArgs.NewValue;
            depObject.DUD.FormatString = String.Format("N{0}", newAccuracy);
        }

        public int Accuracy
        {
            get { return (int) GetValue(AccuracyProperty); }
            set { SetValue(AccuracyProperty, value); }
        }

        public DoubleEditor()
        {
            InitializeComponent();
        }

        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = (DoubleUpDown) sender;

            // Once the text holds either '.' or ',', a further separator of either kind is
            // rejected, so 1.5 cannot gain a second one. The check ignores where the caret is.
            if (tb.Text.Any(x => x == '.') || tb.Text.Any(x => x == ','))
            {
                if (e.Text == "." || e.Text == ",")
                {
                    e.Handled = true;
                    return;
                }
            }
            // Setting Handled cancels the input, so anything not found in the allowed string is
            // blocked, including a minus sign, and negative numbers cannot be typed. IndexOf
            // searches for a substring, so a multi-character input passes only if it appears as a
            // run there: "12" passes and "21" does not.
            e.Handled = ("0123456789.,".IndexOf(e.Text) < 0);
        }

        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking both commands unavailable and handled stops them at this control, so cut or
            // pasted text cannot skip the per-character filter. Copy is left alone.
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }
    }
}
