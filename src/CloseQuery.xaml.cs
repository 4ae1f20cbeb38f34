/*
 * Fills the close-choice panel with localized texts and preselects the saved close action; the
 * caller reads the chosen action and the remember flag through the two getters.
 */
using System.Windows.Controls;

using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// Asks what closing the main window does: minimize to the tray or exit, and whether to remember it.
    /// </summary>
    public partial class CloseQuery : UserControl
    {
        public CloseQuery()
        {
            InitializeComponent();

            LabelCloseQuery.Content = ResourceStringHelper.GetResourceString("CloseQuery");
            RadioMinimize.Content = ResourceStringHelper.GetResourceString("MinimizeToTray");
            RadioExit.Content = ResourceStringHelper.GetResourceString("ExitProgram");
            CheckRemember.Content = ResourceStringHelper.GetResourceString("UseLastCloseAction");

            RadioMinimize.IsChecked = AppRecSettings.Settings.MainFormCloseAction == AppCloseAction.MinimizeToTray;
            // Setting Exit to the opposite keeps exactly one radio checked, and any saved action
            // other than MinimizeToTray preselects Exit.
            RadioExit.IsChecked = !RadioMinimize.IsChecked;
        }

        public AppCloseAction MainFormCloseAction
        {
            // An unset (null) check state counts as not checked, so it reads as ExitProgram.
            get { return RadioMinimize.IsChecked == true ? AppCloseAction.MinimizeToTray : AppCloseAction.ExitProgram; }
        }

        public bool UseLastCloseAction
        {
            get { return CheckRemember.IsChecked == true; }
        }
    }
}
