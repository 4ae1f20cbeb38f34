/*
 * The licence: IsRegistered becomes true only when the licence endpoint of the web server accepts
 * a user name and licence code, either the pair stored in the settings (checked at start) or one
 * entered in the register form. There is no local key check.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IxveTor.UI;

namespace IxveTor
{
    public static class RegisterHelper
    {
        public static bool IsRegistered { get; private set; }

        public static string UserName { get; private set; }

        public static string PurchaseUrl
        {
            get { return AppSettings.ServerUrl + "buy.html"; }
        }

        /// <summary>
        /// Days left shown by the last register form; the Register link shows the form with them again.
        /// </summary>
        public static int LastDaysLeft { get; private set; } = Int32.MaxValue;

        /// <summary>
        /// Called at start: a stored user name and licence code count only if the server accepts them.
        /// </summary>
        public static void CheckRegistration()
        {
            var user = AppRecSettings.Settings.UserName;
            var code = AppRecSettings.Settings.LicenseCode;
            if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(code) && CheckLicense(user, code))
            {
                UserName = user;
                IsRegistered = true;
            }
        }

        /// <summary>
        /// Registers with the entered pair; on acceptance saves it and reports the registration.
        /// </summary>
        public static bool Register(string user, string code)
        {
            if (!CheckLicense(user, code))
                return false;
            UserName = user;
            IsRegistered = true;
            AppRecSettings.Settings.UserName = user;
            AppRecSettings.Settings.LicenseCode = code;
            SettingsManager.SaveSettings();
            LogHelper.UserRegister(user, code);
            return true;
        }

        private static bool CheckLicense(string user, string code)
        {
            try
            {
                var answer = LogHelper.CallServer("license", new Dictionary<string, string>
                {
                    { "user", user },
                    { "code", code },
                    { "mac", DeviceHelper.GetMacAddress() },
                });
                DebugHelper.WriteLine("License check: {0} {1}", (string)answer.result, (string)answer.message);
                return (string)answer.result == "ok";
            }
            catch (Exception ex)
            {
                DebugHelper.WriteLine("License check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Shows the register form. With no days left (0) closing it unregistered ends the program;
        /// Int32.MaxValue means no trial limit.
        /// </summary>
        public static void ShowRegisterForm(int daysLeft)
        {
            LastDaysLeft = daysLeft;
            var frm = new RegisterForm(daysLeft);
            var dialog = new AvalonDialog
            {
                Title = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("Register"),
                Content = frm,
                Owner = MainWindow.StaticMainWin
            };
            frm.ParentDialog = dialog;
            var btnRegister = new Button() { Content = ResourceStringHelper.GetResourceString("Register"), Command = frm.RegisterCommand, IsDefault = true, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0) };
            var btnBuy = new Button() { Content = ResourceStringHelper.GetResourceString("Buy"), Command = UICommands.BuyNowCommand, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0) };
            var btnContinue = new Button() { Content = ResourceStringHelper.GetResourceString("Continue"), Command = dialog.CloseCommand, CommandParameter = MessageBoxResult.Cancel, IsCancel = true, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0) };
            dialog.Buttons = daysLeft > 0 ? new Button[] { btnRegister, btnBuy, btnContinue } : new Button[] { btnRegister, btnBuy };
            dialog.ShowDialog();
            if (daysLeft <= 0 && !IsRegistered)
            {
                MainWindow.StaticMainWin.MIExit_Click(null, null);
            }
        }
    }
}
