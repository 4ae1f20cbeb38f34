/*
 * Holds the shared purchase, register and settings commands, built once in the static constructor;
 * private setters mean only this class assigns them.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using IxveTor.UI;

namespace IxveTor
{
    public static class UICommands
    {
        public static ICommand BuyNowCommand { get; private set; }
        public static ICommand RegisterCommand { get; private set; }
        public static ICommand SettingsCommand { get; private set; }

        static UICommands()
        {
            BuyNowCommand = new RelayCommand(o => Process.Start(RegisterHelper.PurchaseUrl));
            RegisterCommand = new RelayCommand(o => RegisterHelper.ShowRegisterForm(RegisterHelper.LastDaysLeft));
            // ShowDialog opens the settings window modally and blocks until it closes, with the
            // main window as its owner.
            SettingsCommand = new RelayCommand(o => new SettingsDialog { Owner = MainWindow.StaticMainWin }.ShowDialog());
        }
    }
}
