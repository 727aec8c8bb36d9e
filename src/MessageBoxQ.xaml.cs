using System;
using System.Windows;

namespace SDVController
{
    /// <summary>
    /// Asks to go on with a message and offers not to show it again.
    /// ShowDialog gives true for OK and false for Cancel or closing.
    /// </summary>
    public partial class MessageBoxQ : Window
    {
        public MessageBoxQ(String message)
        {
            InitializeComponent();
            messageText.Text = message;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// whether "Do not show this message again" is checked
        /// </summary>
        public bool isChecked()
        {
            return doNotShowAgain.IsChecked == true;
        }
    }
}
