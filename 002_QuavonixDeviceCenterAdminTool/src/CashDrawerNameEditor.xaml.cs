/*
 * Dialog that renames a cash drawer. Setting CashDrawerDescription fills the text box. OK writes a
 * non-blank name back into that same object and closes with true. Cancel closes with false and
 * leaves the object unchanged.
 */
using System.Windows;
using Quavonix.DeviceCentral.Common;

namespace Quavonix.DeviceCenterAdminTool
{
    /// <summary>
    /// Interaction logic for CashDrawerNameEditor.xaml
    /// </summary>
    public partial class CashDrawerNameEditor : Window
    {
        private CashDrawerDescription _cashDrawerDescription;

        public CashDrawerNameEditor()
        {
            InitializeComponent();
        }

        public CashDrawerDescription CashDrawerDescription
        {
            get
            {
                return _cashDrawerDescription;
            }
            set
            {
                _cashDrawerDescription = value;
                // The setter reads Name at once, so it must be given a non-null drawer.
                TbName.Text = _cashDrawerDescription.Name;
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TbName.Text))
            {
                MessageBox.Show("Field 'Name' cannot be empty.", Global.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                TbName.Focus();
                return;
            }

            // The text is stored as typed, untrimmed.
            _cashDrawerDescription.Name = TbName.Text;

            this.DialogResult = true;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
