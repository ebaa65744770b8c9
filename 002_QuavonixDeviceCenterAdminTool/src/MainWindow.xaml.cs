/*
 * Manages the device service's settings in App.ServiceConfiguration: the security key, the service
 * mode and the list of cash drawer descriptions, which is split into originals (IsCopy false) and
 * the copies the user has chosen (IsCopy true). Most actions follow the same path: change the
 * shared configuration, save it with App.UpdateConfig, rebuild the copied-drawer list, then
 * recompute which commands are enabled. Service status comes from a synchronous Ping to the local
 * REST endpoint. After saving, a ReloadConfig call asks the running service to pick up the change.
 * Printers load asynchronously and are bound back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Quavonix.DeviceCentral.Common;
using RestSharp;

namespace Quavonix.DeviceCenterAdminTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Bound to the service named Global.AppName; used only to stop and restart the service
        /// around a security key change.
        /// </summary>
        private readonly ServiceController _serviceController;

        public MainWindow()
        {
            InitializeComponent();

            _serviceController = new ServiceController { ServiceName = Global.AppName };

            TxtSecurityKey.Text = App.ServiceConfiguration.SecurityKey;
            FillPrinters();
            FillCashDrawers();
            
            // Must run before SetAvailabilityOfCommands, which reads
            // LbCopiedCashDrawers.Items.Count to enable Unselect All.
            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();

            SetupVersion();
            // The handler is attached only after the stored mode is applied, so the subscription
            // added here does not fire for this initial value.
            CbMode.SelectedIndex = App.ServiceConfiguration.Mode;
            CbMode.SelectionChanged += CbMode_OnSelectionChanged;
        }

        private void SetupVersion()
        {
            // Single throws unless the assembly carries exactly one informational version
            // attribute.
            var versionAttribute = (AssemblyInformationalVersionAttribute)typeof(MainWindow).Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).Single();
            var version = versionAttribute.InformationalVersion.Replace(" RTM","");
            // Title from the markup acts as the format string, so it needs a {0} placeholder; for
            // example "Admin Tool {0}" with "1.2.0 RTM" becomes "Admin Tool 1.2.0".
            Title = string.Format(Title, version);
        }


        private void FillCashDrawers()
        {
            // Must stay a List, because BtnSelectAllCashDrawers_Click casts ItemsSource back to
            // List<CashDrawerDescription>.
            LbCashDrawers.ItemsSource = App.ServiceConfiguration.CashDrawerDescription.Where(o => !o.IsCopy).OrderBy(o => o.Name).ToList();
            LbCashDrawers.DisplayMemberPath = "Name";
        }


        private void FillSelectedCashDrawers()
        {
            // ToList takes a snapshot, so this is called again after every change to the
            // configuration's drawer list.
            LbCopiedCashDrawers.ItemsSource = App.ServiceConfiguration.CashDrawerDescription.Where(o => o.IsCopy).OrderBy(o => o.Name).ToList();
            LbCopiedCashDrawers.DisplayMemberPath = "Name";
        }

        private void FillPrinters()
        {
            // The continuation runs off the UI thread, so the list boxes are only touched inside
            // Dispatcher.Invoke.
            App.GetPrinters().ContinueWith(printers=>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // IsSmall splits the printers: small ones are listed as receipt printers, the
                    // rest as A4 printers.
                    LbReceiptPrinters.ItemsSource = printers.Result.Where(o => o.IsSmall);
                    LbReceiptPrinters.DisplayMemberPath = "Name";

                    LbA4Printers.ItemsSource = printers.Result.Where(o => !o.IsSmall);
                    LbA4Printers.DisplayMemberPath = "Name";
                }));
            });
        }


        /// <summary>
        /// The as-cast yields null when nothing is selected.
        /// </summary>
        private CashDrawerDescription SelectedCashDrawerDescription => LbCashDrawers.SelectedItem as CashDrawerDescription;

        private CashDrawerDescription SelectedCopiedCashDrawerDescription => LbCopiedCashDrawers.SelectedItem as CashDrawerDescription;

        /// <summary>
        /// The security key as it goes into a REST query.
        /// </summary>
        private static string EscapedSecurityKey => Uri.EscapeDataString(App.ServiceConfiguration.SecurityKey ?? string.Empty);

        private void SetAvailabilityOfCommands()
        {
            // UpdateStatus makes a blocking call with a 3000 ms timeout, so each selection change
            // can pause the window for up to that long while the service is unreachable.
            UpdateStatus();
            BtnSelectCashDrawer.IsEnabled = LbCashDrawers.SelectedItem != null;
            BtnUnselectAllCashDrawers.IsEnabled = LbCopiedCashDrawers.Items.Count > 0;
            MnuEditName.IsEnabled = MnuSetup.IsEnabled = BtnUnselectCashDrawer.IsEnabled = LbCopiedCashDrawers.SelectedItem != null;
            // Test is offered only for copies marked IsPreConfigured, which EditCashDrawer sets
            // after its editor is confirmed.
            MnuTest.IsEnabled = LbCopiedCashDrawers.SelectedItem != null && ((CashDrawerDescription) LbCopiedCashDrawers.SelectedItem).IsPreConfigured;
            MnuTestPrintA4.IsEnabled = LbA4Printers.SelectedItem != null;
            MnuTestPrintReceipt.IsEnabled = LbReceiptPrinters.SelectedItem != null;
        }


        private void UpdateStatus()
        {
            try
            {
                // Every REST call in this window targets the service on localhost at the
                // configured external HTTPS port.
                var client = new RestClient(Global.GetClientRestServiceUrl(App.ServiceConfiguration.ExternalHttpsPort, "localhost"));
                var request = new RestRequest($"Ping?sequrityKey={EscapedSecurityKey}")
                {
                    Timeout = 3000
                };
                var response = client.Execute<Response>(request);
                // Shows Running only when the request completed and the reply reports success. A
                // missing or unreadable body throws here and is also shown as Stopped.
                if (response.ResponseStatus == ResponseStatus.Completed && response.Data.IsSuccessful)
                {
                    TxtServiceStatus.Text = "Running";
                }
                else
                {
                    TxtServiceStatus.Text = "Stopped";
                }
            }
            catch (Exception)
            {
                TxtServiceStatus.Text = "Stopped";
            }
        }

        /// <summary>
        /// Only the security key text box is checked, and only for being empty.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(TxtSecurityKey.Text))
            {
                MessageBox.Show("Field 'SequrityKey' cannot be empty.", Global.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
                TxtSecurityKey.Focus();
                return false;
            }

            return true;
        }

        /// <returns>"true" if there where not errors. </returns>
        private bool UpdateServiceConfig()
        {
            // The service is left untouched if validation fails.
            if (!ValidateData())
                return false;

            var isRunning = false;
            // ServiceController caches Status, so Refresh is needed to read the current state.
            _serviceController.Refresh();
            if (_serviceController.Status == ServiceControllerStatus.Running)
            {
                isRunning = true;
                _serviceController.Stop();
                // If the service does not stop in time, the user is told, the key is not saved and
                // the service is left in whatever state the stop reached.
                try
                {
                    _serviceController.WaitForStatus(ServiceControllerStatus.Stopped, Global.ServiceRunStopTimeout);
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    MessageBox.Show("The service did not stop in time. The security key was not saved.", Global.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            // The port is opened and the key saved while the service is stopped, so that on
            // restart it reads the new key.
            Firewall.OpenPort(App.ServiceConfiguration.ExternalHttpsPort);
            App.ServiceConfiguration.SecurityKey = TxtSecurityKey.Text;
            App.UpdateConfig();

            // The service is restarted only if it was running before. Start does not wait for the
            // Running state.
            if (isRunning)
            {
                _serviceController.Start();
            }


            return true;
        }

        /// <summary>
        /// Adds a copy of the given drawer to the shared configuration without saving it, so the
        /// caller must call App.UpdateConfig. A name clash with an existing copy gets a numbered
        /// suffix.
        /// </summary>
        private static void CopyCashDrawer(CashDrawerDescription cashDrawerDescription)
        {
            var newCashDrawer = cashDrawerDescription.Clone();
            // Marking the clone as a copy moves it from the originals list to the copied list.
            newCashDrawer.IsCopy = true;

            var copiedList = App.ServiceConfiguration.CashDrawerDescription.Where(o => o.IsCopy).ToList();
            // Numbering starts only when the plain name is taken. If "Drawer" was removed but
            // "Drawer (1)" remains, the next copy is named plain "Drawer" again.
            if (copiedList.Any(o => o.Name == newCashDrawer.Name))
            {
                var searchString = $"{newCashDrawer.Name} (";

                var indexes = new Dictionary<int, CashDrawerDescription>();
                foreach (var cd in copiedList.Where(o=>o.Name.StartsWith(searchString) && o.Name.EndsWith(")")))
                {
                    int index;
                    // Takes the text between "Name (" and the closing ")": for "Drawer (12)" the
                    // prefix has 8 characters and the name 11, so Substring(8, 2) gives "12".
                    // Suffixes that do not parse are ignored.
                    if (int.TryParse(cd.Name.Substring(searchString.Length, cd.Name.Length - searchString.Length-1), out index))
                    {
                        indexes.Add(index, cd);
                    }
                }



                // Takes the highest index in use, not the first gap. With copies "Drawer", "Drawer
                // (1)" and "Drawer (3)", the new copy becomes "Drawer (4)".
                var lastWithIndex = indexes.OrderBy(o=>o.Key).LastOrDefault();
                // On an empty dictionary LastOrDefault returns a default pair whose Value is null,
                // so the first numbered copy gets "(1)".
                if (lastWithIndex.Value == null)
                {
                    newCashDrawer.Name = $"{newCashDrawer.Name} (1)";
                }
                else
                {
                    newCashDrawer.Name = $"{newCashDrawer.Name} ({lastWithIndex.Key + 1})";
                }
            }

            App.ServiceConfiguration.CashDrawerDescription.Add(newCashDrawer);
        }


        /// <summary>
        /// Reads the selected copy many times, so it needs a selection; both callers ensure one,
        /// through the null check or through menu enablement.
        /// </summary>
        private void EditCashDrawer()
        {
            // ConfigEditor2 holds a type name. When it is empty, no editor opens and only the list
            // and commands are refreshed.
            if (!string.IsNullOrEmpty(SelectedCopiedCashDrawerDescription.ConfigEditor2))
            {
                // The named type must implement IConfigEditor and also be a Window, given the cast
                // that follows.
                var configEditor = (IConfigEditor)Activator.CreateInstance(Type.GetType(SelectedCopiedCashDrawerDescription.ConfigEditor2));
                configEditor.CashDrawerDescription = SelectedCopiedCashDrawerDescription;
                var editor = (Window) configEditor;
                editor.Owner = this;
                editor.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                editor.ShowDialog();

                // A cancelled or closed editor returns at once, with nothing saved and no refresh.
                if (editor.DialogResult != null && editor.DialogResult.Value)
                {
                    configEditor.CashDrawerDescription.IsPreConfigured = true;
                    App.UpdateConfig();

                    var client = new RestClient(Global.GetClientRestServiceUrl(App.ServiceConfiguration.ExternalHttpsPort, "localhost"));
                    var request = new RestRequest($"ReloadConfig?sequrityKey={EscapedSecurityKey}");
                    
                    try
                    {
                        // The reply is ignored and any exception is only written to the console,
                        // so the saved configuration stands even if the service is not reloaded.
                        client.Execute<bool>(request);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                else
                {
                    return;
                }
            }

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }

        /// <summary>
        /// Exceptions are not caught here. MnuTest_OnClick logs them, and a failure before
        /// App.UpdateConfig leaves IsConfigured unsaved.
        /// </summary>
        private void TestCashDrawer()
        {
            var client = new RestClient(Global.GetClientRestServiceUrl(App.ServiceConfiguration.ExternalHttpsPort, "localhost"));
            var request = new RestRequest($"ReloadConfig?sequrityKey={EscapedSecurityKey}");
            // Reloads first so the service knows the drawer settings just saved before it is asked
            // to open it.
            client.Execute<bool>(request);

            // The drawer name is URL-escaped because it can contain spaces and the "(n)" suffix
            // added by CopyCashDrawer.
            request = new RestRequest($"OpenCashDrawer?sequrityKey={EscapedSecurityKey}&cashDrawerName={Uri.EscapeDataString(SelectedCopiedCashDrawerDescription.Name ?? string.Empty)}");
            var result = client.Execute<Response>(request).Data;
            if (result.IsSuccessful)
            {
                if (MessageBox.Show(string.Format("Open signal was sent to '{0}'. Has your Cash Drawer opened ?", SelectedCopiedCashDrawerDescription.Name), SelectedCopiedCashDrawerDescription.Name, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // IsConfigured records the user's answer about whether the drawer physically
                    // opened.
                    SelectedCopiedCashDrawerDescription.IsConfigured = true;
                }
                else
                {
                    SelectedCopiedCashDrawerDescription.IsConfigured = false;
                }
            }
            else
            {
                SelectedCopiedCashDrawerDescription.IsConfigured = false;
                MessageBox.Show("Cannot open Cash Drawer. Details: " + result.ErrorMessage, Global.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Saved and then reloaded again so that the service also sees the new IsConfigured
            // value.
            App.UpdateConfig();

            request = new RestRequest($"ReloadConfig?sequrityKey={EscapedSecurityKey}");
            client.Execute<Response>(request);

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }




        #region UI Event handlers

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ServiceHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the key box between Edit and Apply. If applying fails, the box stays editable so
        /// the user can retry.
        /// </summary>
        private void BtnEditSecurityKey_Click(object sender, RoutedEventArgs e)
        {
            if (TxtSecurityKey.IsEnabled)
            {
                if (!UpdateServiceConfig()) return;

                TxtSecurityKey.IsEnabled = false;
                BtnEditSecurityKey.Content = "Edit";
            }
            else
            {
                TxtSecurityKey.IsEnabled = true;
                BtnEditSecurityKey.Content = "Apply";
            }
        }

        private void BtnSelectCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            CopyCashDrawer(SelectedCashDrawerDescription);
            App.UpdateConfig();

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }

        private void BtnUnselectCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected copy by reference; the button is enabled only while a copy is
            // selected.
            App.ServiceConfiguration.CashDrawerDescription.Remove((CashDrawerDescription)LbCopiedCashDrawers.SelectedItem);
            App.UpdateConfig();

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }

        private void BtnSelectAllCashDrawers_Click(object sender, RoutedEventArgs e)
        {
            // Copies every original drawer. Running it again adds further numbered copies rather
            // than skipping drawers already chosen.
            foreach (var cd in (List<CashDrawerDescription>)LbCashDrawers.ItemsSource)
            {
                CopyCashDrawer(cd);
            }

            App.UpdateConfig();

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }

        private void BtnUnselectAllCashDrawers_Click(object sender, RoutedEventArgs e)
        {
            // ToList snapshots the copies first, since removing from the list while enumerating it
            // directly would throw.
            foreach (var cd in App.ServiceConfiguration.CashDrawerDescription.Where(o => o.IsCopy).ToList())
            {
                App.ServiceConfiguration.CashDrawerDescription.Remove(cd);
            }

            App.UpdateConfig();

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }

        private void LbCashDrawers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfCommands();
        }

        private void LbSelectedCashDrawers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfCommands();
        }



        private void MnuEditName_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new CashDrawerNameEditor();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            window.CashDrawerDescription = SelectedCopiedCashDrawerDescription;

            window.ShowDialog();
            // Only a true DialogResult counts as confirmed; false or null leaves the configuration
            // unsaved.
            if (window.DialogResult != null && window.DialogResult.Value)
            {
                App.UpdateConfig();
                var uri = Global.GetServiceUrl(App.ServiceConfiguration.ExternalHttpsPort, "localhost");
                var serviceClient = new ServiceClient<IDeviceCentral>(uri);
                // This reload goes through the service client rather than the REST endpoint used
                // elsewhere. The save already happened, so a failed reload is only written to the
                // console.
                try
                {
                    serviceClient.ExecFunction(obj => obj.ReloadConfig(App.ServiceConfiguration.SecurityKey));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                FillSelectedCashDrawers();
            }
        }

        private void MnuSetup_OnClick(object sender, RoutedEventArgs e)
        {
            EditCashDrawer();
        }

        private void MnuTest_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                TestCashDrawer();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void LbCopiedCashDrawers_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on empty space leaves no selection, so nothing is edited.
            if (SelectedCopiedCashDrawerDescription == null) return;
            EditCashDrawer();
        }

        private void LbCashDrawers_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedCashDrawerDescription == null) return;
            // Same as the Select button, guarded against an empty selection.
            CopyCashDrawer(SelectedCashDrawerDescription);
            App.UpdateConfig();

            FillSelectedCashDrawers();
            SetAvailabilityOfCommands();
        }

        private void LbReceiptPrinters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfCommands();
        }

        private void LbA4Printers_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfCommands();
        }

        private void MnuTestPrintA4_OnClick(object sender, RoutedEventArgs e)
        {
            if (LbA4Printers.SelectedItem != null)
            {
                // The test page is sent by printer name.
                Global.PrintTestPage(((PrinterDescription) LbA4Printers.SelectedItem).Name);
            }
        }

        private void MnuTestPrintReceipt_OnClick(object sender, RoutedEventArgs e)
        {
            if (LbReceiptPrinters.SelectedItem != null)
            {
                Global.PrintTestPage(((PrinterDescription)LbReceiptPrinters.SelectedItem).Name);
            }
        }

        private void BtnRestart_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new RestartWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
            window.ShowDialog();
            // Status is polled again only when the restart dialog reports success.
            if (window.DialogResult != null && window.DialogResult.Value)
            {
                UpdateStatus();
            }
        }

        private void BtnRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the blocking ping. FillPrinters returns as soon as it starts
            // loading, so the cursor resets before the printers arrive.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                UpdateStatus();
                FillPrinters();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void CbMode_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips all work while LbModeNote is still null, which can happen if the event fires
            // while the window is still being built.
            if (LbModeNote == null) return;
            if (((ComboBox) sender).SelectedIndex == 0)
            {
                LbModeNote.Text = "Devices that are directly connected to this computer.";
                // Index 0 is the local mode: the service account goes back to LocalSystem with no
                // password, the mode is saved, and printers are listed again under that account.
                App.SetCredentials(@".\LocalSystem", null);
                App.ServiceConfiguration.Mode = 0;
                App.UpdateConfig();
                FillPrinters();
            }
            else
            {
                LbModeNote.Text = "Devices that are directly connected to this computer or devices that are visible in network for your Windows account.";
                // Any other index needs account credentials. Cancelling the dialog sets the index
                // back to 0, which raises this handler again and runs the local branch.
                var window = new CredentialsWindow();
                window.Owner = this;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                window.ShowDialog();

                if (window.DialogResult != null && window.DialogResult.Value)
                {
                    var authResult = App.SetCredentials(window.TbUserName.Text, window.TbPassword.Password);
                    // SetCredentials returns a numeric code where 0 means success. On any other
                    // code the mode falls back to 0 through the same re-entry, so the local
                    // account is restored and saved.
                    if (authResult != 0U)
                    {
                        CbMode.SelectedIndex = 0;
                        var message = string.Empty;

                        // Only codes 15 and 22 have a text; any other failure code shows an empty
                        // message.
                        switch (authResult)
                        {
                            case 15U:
                                message = "The service does not have the correct authentication to run on the system.";
                                break;
                            case 22U:
                                message = "The account under which this service runs is either invalid or lacks the permissions to run the service.";
                                break;
                        }
                        MessageBox.Show(this, message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // Mode 1 is saved only after the credentials were accepted.
                        App.ServiceConfiguration.Mode = 1;
                        App.UpdateConfig();
                        FillPrinters();
                    }
                }
                else
                {
                    CbMode.SelectedIndex = 0;
                }
            }
        }

        private void BtnHelp_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://support.example/hc/en-us/articles/device-center-instructions"));
            e.Handled = true;
        }
        #endregion



    }
}
