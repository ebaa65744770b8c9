/*
 * Dialog that restarts the Windows service named Global.AppName. OK stops the service if it is
 * running, starts it again and closes with true. Any failure is shown in a message box and closes
 * the dialog with false.
 */
using System;
using System.ServiceProcess;
using System.Windows;

namespace Quavonix.DeviceCenterAdminTool
{
    /// <summary>
    /// Interaction logic for RestartWindow.xaml
    /// </summary>
    public partial class RestartWindow : Window
    {
        public RestartWindow()
        {
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var serviceController = new ServiceController(Global.AppName))
                {
                    // Only a running service is stopped; from any other status, Start is called
                    // directly.
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, Global.ServiceRunStopTimeout);
                    }

                    serviceController.Start();
                    // Each wait gives up after Global.ServiceRunStopTimeout by throwing, and the
                    // catch below turns that into an error message.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, Global.ServiceRunStopTimeout);
                }

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Global.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                this.DialogResult = false;
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
