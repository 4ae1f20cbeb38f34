using System;
using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// A commands navigator.
    /// </summary>
    public class CommandsNavigator : DefaultLinkNavigator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandsNavigator"/> class.
        /// </summary>
        public CommandsNavigator()
        {
            // The first three commands come from MainViewModel and the last three from UICommands;
            // reading a UICommands property runs its static constructor first, so those commands
            // exist before they are added.
            Commands.Add(new Uri("cmd://videorec"), MainViewModel.SetVideoRecorderCommand);
            Commands.Add(new Uri("cmd://audiorec"), MainViewModel.SetAudioRecorderCommand);
            Commands.Add(new Uri("cmd://screencap"), MainViewModel.SetScreenCapturerCommand);
            Commands.Add(new Uri("cmd://settings"), UICommands.SettingsCommand);
            Commands.Add(new Uri("cmd://buy"), UICommands.BuyNowCommand);
            Commands.Add(new Uri("cmd://register"), UICommands.RegisterCommand);
        }
    }
}
