/*
 * Shows a modal dialog in place of the standard message box and returns which button closed it.
 * Show builds the window, blocks in ShowDialog, then reads ret. The constructor hides all four
 * buttons and reveals only the ones the MessageBoxButton value asks for. Each click handler writes
 * its result into ret before calling Close, so the value is in place when ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;


namespace EventLoggerAndDebug
{
    /// <summary>
    /// Логика взаимодействия для MessageBoxWindow.xaml
    /// </summary>
    public partial class MessageBoxWindow : Window
    {

        public static MessageBoxResult Show(string content, string titolo = "", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Information, MessageBoxResult buttonDefault = MessageBoxResult.OK)
        {

            MessageBoxWindow msgbox = new MessageBoxWindow(content, titolo, buttons);
            msgbox.ShowDialog();
            // This is read only after ShowDialog returns, so the window has closed and any button
            // handler has already stored its result.
            return msgbox.ret;
        }

        /// <summary>
        /// Starts as Cancel, so closing the window without pressing a button, for example from the
        /// title bar, yields Cancel.
        /// </summary>
        public MessageBoxResult ret = MessageBoxResult.Cancel;

        public MessageBoxWindow(string content, string title, MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage Image = MessageBoxImage.Information, MessageBoxResult buttonDefault = MessageBoxResult.OK)
        {
            this.InitializeComponent();
            this.Title = title;
            this.TextBlock1.Text = content;

            // Hidden rather than Collapsed keeps each button's layout space, so the visible
            // buttons stay in their fixed places.
            this.ButtonOk.Visibility = Visibility.Hidden;
            this.ButtonCancel.Visibility = Visibility.Hidden;
            this.ButtonYes.Visibility = Visibility.Hidden;
            this.ButtonNo.Visibility = Visibility.Hidden;


            switch (buttons)
            {
                case MessageBoxButton.OK: this.ButtonOk.Visibility = Visibility.Visible; break;
                case MessageBoxButton.OKCancel: this.ButtonOk.Visibility = Visibility.Visible; this.ButtonCancel.Visibility = Visibility.Visible;  break;
                case MessageBoxButton.YesNo: this.ButtonYes.Visibility = Visibility.Visible; this.ButtonNo.Visibility = Visibility.Visible; break; 
                case MessageBoxButton.YesNoCancel: this.ButtonYes.Visibility = Visibility.Visible; this.ButtonNo.Visibility = Visibility.Visible; this.ButtonCancel.Visibility = Visibility.Visible; break; 
            }

        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
          ret = MessageBoxResult.Cancel ;
          this.Close();

        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            ret = MessageBoxResult.No;
            this.Close();
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            ret = MessageBoxResult.Yes;
            this.Close();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            ret = MessageBoxResult.OK;
            this.Close();
        }





    }
}
