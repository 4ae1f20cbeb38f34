/*
 * Builds the About page in code as a padded vertical stack of three text lines, with labels taken
 * from the resource strings of the current language.
 */
using System.Windows;
using System.Windows.Controls;

using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// The About page of the settings dialog: program name, version and the registered user.
    /// </summary>
    public class SettingsAbout : UserControl
    {
        public SettingsAbout()
        {
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "PrireVel Screen Recorder", FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = ResourceStringHelper.GetResourceString("Version") + ": " + AppSettings.CurrentAppVersion });
            // The text is fixed when the page is built, because RegisterHelper is read only at
            // that moment.
            panel.Children.Add(new TextBlock
            {
                Text = RegisterHelper.IsRegistered
                    ? ResourceStringHelper.GetResourceString("RegisteredTo") + ": " + RegisterHelper.UserName
                    : ResourceStringHelper.GetResourceString("Unregistered")
            });
            Content = panel;
        }
    }
}
