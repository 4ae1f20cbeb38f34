/*
 * Fills the register dialog's content: a trial-state label, the stored user name already entered,
 * and a command that checks the entered pair through RegisterHelper.Register and reports the
 * answer in a message box owned by the hosting dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// The register form: days left or trial over, user name and licence code.
    /// </summary>
    public partial class RegisterForm : UserControl
    {
        public AvalonDialog ParentDialog { get; set; }

        public ICommand RegisterCommand { get; private set; }

        public RegisterForm(int daysLeft)
        {
            InitializeComponent();
            // Zero or less shows the trial-over text and Int32.MaxValue hides the label; anything
            // in between shows the count, so 7 gives the localized text followed by 7.
            if (daysLeft <= 0)
                LabelDaysLeft.Content = ResourceStringHelper.GetResourceString("TrialOver");
            else if (daysLeft < Int32.MaxValue)
                LabelDaysLeft.Content = string.Format("{0} {1}", ResourceStringHelper.GetResourceString("TrialDaysLeft"), daysLeft);
            else
                LabelDaysLeft.Visibility = Visibility.Collapsed;
            LabelUserName.Content = ResourceStringHelper.GetResourceString("UserName");
            LabelLicenseCode.Content = ResourceStringHelper.GetResourceString("LicenseCode");
            InputUserName.Text = AppRecSettings.Settings.UserName;

            // The command is enabled only when both boxes still hold text after trimming, so
            // spaces alone keep it disabled.
            RegisterCommand = new RelayCommand(o => Register(),
                o => InputUserName.Text.Trim().Length > 0 && InputLicenseCode.Text.Trim().Length > 0);
        }

        /// <summary>
        /// ParentDialog must be set before this runs, because it supplies the message title and
        /// owner and is closed on success.
        /// </summary>
        private void Register()
        {
            if (RegisterHelper.Register(InputUserName.Text.Trim(), InputLicenseCode.Text.Trim()))
            {
                // On success the main window's buttons are updated first, then the message is
                // shown, then the dialog closes with OK.
                MainWindow.StaticMainWin.UpdateRegisterButtons();
                AvalonDialog.ShowMessage(ResourceStringHelper.GetResourceString("RegisterSuccess"), ParentDialog.Title, MessageBoxButton.OK, ParentDialog);
                ParentDialog.CloseCommand.Execute(MessageBoxResult.OK);
            }
            else
            {
                AvalonDialog.ShowMessage(ResourceStringHelper.GetResourceString("RegisterRefused"), ParentDialog.Title, MessageBoxButton.OK, ParentDialog);
            }
        }
    }
}
