using System.Windows;
using System.Windows.Input;

namespace IxveTor
{
    public static class UICommands
    {
        public static ICommand BuyNowCommand { get; private set; }
        public static ICommand RegisterCommand { get; private set; }
        public static ICommand SettingsCommand { get; private set; }
    }
}
