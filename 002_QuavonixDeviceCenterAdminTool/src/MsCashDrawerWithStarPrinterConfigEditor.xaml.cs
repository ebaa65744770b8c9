/*
 * Lets the user pick a small printer for a cash drawer description and, on OK, writes the chosen
 * printer's name into that same description object. The constructor starts loading printers
 * asynchronously and fills the combo box once they arrive. The CashDrawerDescription setter
 * selects the printer whose name matches. If the description was set before the list arrived, the
 * load continuation applies it again.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Quavonix.DeviceCentral.Common;

namespace Quavonix.DeviceCenterAdminTool
{
    /// <summary>
    /// Interaction logic for MsCashDrawerWithStarPrinterConfigEditor.xaml
    /// </summary>
    public partial class MsCashDrawerWithStarPrinterConfigEditor : Window, IConfigEditor
    {
        private CashDrawerDescription _cashDrawerDescription = null;

        public MsCashDrawerWithStarPrinterConfigEditor()
        {
            InitializeComponent();

            CmbPrinters.DisplayMemberPath = "Name";
            App.GetPrinters().ContinueWith((printers) =>
            {
                // ContinueWith runs off the UI thread, so the combo box is only touched through
                // Dispatcher.Invoke.
                this.Dispatcher.Invoke(() =>
                {
                    CmbPrinters.ItemsSource = printers.Result.Where(o => o.IsSmall).ToList();
                    // A description set before the list arrived is matched again now.
                    if (_cashDrawerDescription != null)
                        CashDrawerDescription = _cashDrawerDescription;
                });
            });
        }

        public CashDrawerDescription CashDrawerDescription {
            
            get
            {
                return _cashDrawerDescription;
            }
            set
            {
                _cashDrawerDescription = value;
                // Matches only against items already loaded; if the printer list has not arrived
                // yet, the constructor's continuation matches it once the list is loaded.
                foreach (object o in CmbPrinters.Items)
                {
                    // Matching is by exact name; if nothing matches, the current selection stays
                    // as it was.
                    if (((PrinterDescription)o).Name == _cashDrawerDescription.PrinterName)
                    {
                        CmbPrinters.SelectedItem = o;
                        break;
                    }
                }
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (CmbPrinters.SelectedItem == null)
            {
                MessageBox.Show("Field 'Printer' cannot be empty.", Global.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                CmbPrinters.Focus();
                return;
            }

            // This changes the caller's description in place, while Cancel leaves it unchanged.
            _cashDrawerDescription.PrinterName = ((PrinterDescription)CmbPrinters.SelectedItem).Name;

            this.DialogResult = true;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
