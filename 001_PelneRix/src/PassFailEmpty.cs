using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelneRix
{
    /// <summary>
    /// Shows a pass/fail result (Value; Fail in red, Blank as nothing). Its screen handles a press
    /// by calling Select and storing what was chosen.
    /// </summary>
    public class PassFailEmpty : Label
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(PFE), typeof(PassFailEmpty), new PropertyMetadata(PFE.Blank, OnValueChanged));

        public PFE Value
        {
            get { return (PFE)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PassFailEmpty control = (PassFailEmpty)d;
            PFE value = (PFE)e.NewValue;
            control.Content = value == PFE.Pass ? Properties.Resources.Pass : value == PFE.Fail ? Properties.Resources.Fail : "";
            control.SetCurrentValue(ForegroundProperty, value == PFE.Fail ? Brushes.Red : Brushes.Black);
        }

        /// <summary>
        /// Asks for a result: Pass, Fail or Clear (which gives Blank). Closing the window without
        /// a choice gives Empty.
        /// </summary>
        public static PFE Select()
        {
            PFE result = PFE.Empty;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            Window window = new Window
            {
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            string[] texts = { Properties.Resources.Pass, Properties.Resources.Fail, Properties.Resources.PassFailEmpty_Clear };
            PFE[] choices = { PFE.Pass, PFE.Fail, PFE.Blank };
            for (int i = 0; i < choices.Length; i++)
            {
                PFE choice = choices[i];
                Button button = new Button { Content = texts[i], MinWidth = 200, MinHeight = 60, FontSize = 30, Margin = new Thickness(5) };
                button.Click += (s, e) =>
                {
                    result = choice;
                    window.DialogResult = true;
                };
                panel.Children.Add(button);
            }
            window.ShowDialog();
            return result;
        }
    }
}
