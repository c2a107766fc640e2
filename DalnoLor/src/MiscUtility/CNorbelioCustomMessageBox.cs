/*
 * Builds in code a WPF window that stands in for a message box. The wrapped message sits above a
 * right-aligned row holding OK and, for OKCancel, also Cancel. The captions come from ButtonText,
 * which a caller changes before calling Show. Show blocks in ShowDialog and returns the button
 * that closed the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLor.MiscUtility
{
    /// <summary>
    /// A message box whose OK and Cancel buttons carry texts of the caller's choice.
    /// </summary>
    public class CNorbelioCustomMessageBox
    {
        public class ButtonTexts
        {
            public string OK { get; set; } = "OK";
            public string Cancel { get; set; } = "Cancel";
        }

        public ButtonTexts ButtonText { get; } = new ButtonTexts();

        public MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            // The starting value is what closing without a button returns: Cancel for an OKCancel
            // box and OK for any other, e.g. the title-bar close on an OKCancel box gives Cancel.
            MessageBoxResult result = (button == MessageBoxButton.OKCancel) ? MessageBoxResult.Cancel : MessageBoxResult.OK;
            Window dialog = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // A window can be made an owner only once it has been shown, so the main window is
            // used only when it exists and is loaded.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                dialog.Owner = Application.Current.MainWindow;
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // IsDefault makes Enter press OK.
            Button ok = new Button { Content = ButtonText.OK, MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            ok.Click += (sender, args) => { result = MessageBoxResult.OK; dialog.Close(); };
            buttons.Children.Add(ok);
            if (button == MessageBoxButton.OKCancel)
            {
                // IsCancel makes Esc press Cancel; its handler leaves result at Cancel and only
                // closes.
                Button cancel = new Button { Content = ButtonText.Cancel, MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
                cancel.Click += (sender, args) => dialog.Close();
                buttons.Children.Add(cancel);
            }
            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(0, 0, 0, 12) });
            content.Children.Add(buttons);
            dialog.Content = content;
            // ShowDialog blocks until the window closes, so result already holds the clicked
            // button when it is returned.
            dialog.ShowDialog();
            return result;
        }
    }
}
