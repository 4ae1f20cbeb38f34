using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace IxveTor.UI
{
    /// <summary>
    /// Navigates the links of an AvalonWindow: a Uri registered in Commands executes its command,
    /// any other Uri shows the page it names in the window.
    /// </summary>
    public class DefaultLinkNavigator
    {
        public DefaultLinkNavigator()
        {
            Commands = new Dictionary<Uri, ICommand>();
        }

        /// <summary>
        /// The commands of the cmd:// links.
        /// </summary>
        public IDictionary<Uri, ICommand> Commands { get; private set; }

        /// <summary>
        /// Whether the link's command can run; pages can always be shown.
        /// </summary>
        public virtual bool CanNavigate(Uri uri, AvalonWindow window)
        {
            ICommand command;
            if (uri != null && Commands.TryGetValue(uri, out command))
            {
                var routed = command as RoutedCommand;
                return routed != null ? routed.CanExecute(null, window) : command.CanExecute(null);
            }
            return true;
        }

        /// <summary>
        /// Executes the link's command with the window as target, so routed commands reach the
        /// window's CommandBindings, or shows the page in the window.
        /// </summary>
        public virtual void Navigate(Uri uri, AvalonWindow window)
        {
            if (uri == null)
            {
                return;
            }
            ICommand command;
            if (Commands.TryGetValue(uri, out command))
            {
                var routed = command as RoutedCommand;
                if (routed != null)
                {
                    if (routed.CanExecute(null, window))
                    {
                        routed.Execute(null, window);
                    }
                }
                else if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
                return;
            }
            window.ShowPage(uri);
        }
    }
}
