/*
 * Dialog for a user name: OK closes with true only when the name is not blank, and Cancel closes
 * with false.
 */
using System.Windows;

namespace Quavonix.DeviceCenterAdminTool
{
    /// <summary>
    /// Interaction logic for CredentialsWindow.xaml
    /// </summary>
    public partial class CredentialsWindow : Window
    {
        public CredentialsWindow()
        {
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Only the user name is checked, so an empty password passes.
            if (string.IsNullOrWhiteSpace(TbUserName.Text))
            {
                MessageBox.Show("Field 'User name' cannot be empty.", Global.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                TbUserName.Focus();
                return;
            }

            this.DialogResult = true;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
