/*
 * Provides a dialog window on top of AvalonWindow in which every button runs the one CloseCommand.
 * That command stores the button's MessageBoxResult parameter, marks the close as coming from a
 * button, and closes the window. OnClosing reads that mark so DisableSystemClose can block any
 * other kind of close, and then clears it. Each button is created on first access and then cached
 * per dialog. ShowMessage builds a dialog with wrapped text, picks its buttons from a
 * MessageBoxButton value, shows it modally and returns the stored result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxveTor.UI
{
    /// <summary>
    /// A dialog window with a row of buttons under its content; each button closes it with its
    /// MessageBoxResult.
    /// </summary>
    public class AvalonDialog : AvalonWindow
    {
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(
            "Buttons", typeof(IEnumerable<Button>), typeof(AvalonDialog), new PropertyMetadata(null));

        /// <summary>
        /// Each field is filled on first access by its property and reused afterwards, so the same
        /// Button object goes into Buttons each time.
        /// </summary>
        Button okButton, cancelButton, closeButton, yesButton, noButton;
        /// <summary>
        /// CloseCommand sets this flag just before Close. OnClosing reads it to tell button closes
        /// apart from the title bar, Alt+F4 or CloseWindowCommand.
        /// </summary>
        bool closingByCommand;

        static AvalonDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AvalonDialog), new FrameworkPropertyMetadata(typeof(AvalonDialog)));
        }

        public AvalonDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            MessageBoxResult = MessageBoxResult.None;
            // CloseCommand has to exist before any button is made, because CreateButton copies
            // this reference into each Button.Command. Building a button first would leave it
            // bound to null.
            CloseCommand = new RelayCommand(o =>
            {
                // A parameter that is null or not a MessageBoxResult gives None. The Close button
                // passes None itself.
                MessageBoxResult = (o is MessageBoxResult) ? (MessageBoxResult)o : MessageBoxResult.None;
                closingByCommand = true;
                Close();
            });
            // The default button set is only Close. Since it is both IsDefault and IsCancel, Enter
            // and Esc both close the dialog with None.
            Buttons = new[] { CloseButton };
        }

        /// <summary>
        /// The buttons under the content.
        /// </summary>
        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        /// <summary>
        /// Closes the dialog; the parameter is the MessageBoxResult to close with.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// The result the dialog was closed with; None when closed by the window's close button.
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; private set; }

        /// <summary>
        /// When true, the dialog closes only through CloseCommand (its buttons).
        /// </summary>
        public bool DisableSystemClose { get; set; }

        /// <summary>
        /// OK answers Enter and Cancel answers Esc. Close (below) answers both.
        /// </summary>
        public Button OkButton
        {
            get { return okButton ?? (okButton = CreateButton("OK", MessageBoxResult.OK, true, false)); }
        }

        public Button CancelButton
        {
            get { return cancelButton ?? (cancelButton = CreateButton("Cancel", MessageBoxResult.Cancel, false, true)); }
        }

        public Button CloseButton
        {
            get { return closeButton ?? (closeButton = CreateButton("Close", MessageBoxResult.None, true, true)); }
        }

        /// <summary>
        /// Yes and No are private and are reached only through ShowMessage.
        /// </summary>
        Button YesButton
        {
            get { return yesButton ?? (yesButton = CreateButton("Yes", MessageBoxResult.Yes, true, false)); }
        }

        Button NoButton
        {
            get { return noButton ?? (noButton = CreateButton("No", MessageBoxResult.No, false, false)); }
        }

        /// <summary>
        /// The text is looked up once, when the button is created; a key with no text shows the key
        /// itself. The left margin of 4 spaces the buttons apart.
        /// </summary>
        Button CreateButton(string key, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            return new Button
            {
                Content = ResourceStringHelper.GetResourceString(key),
                Command = CloseCommand,
                CommandParameter = result,
                IsDefault = isDefault,
                IsCancel = isCancel,
                MinHeight = 21,
                MinWidth = 65,
                Margin = new Thickness(4, 0, 0, 0)
            };
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // When an owner is set, the dialog is centred on the owner instead of on the screen,
            // as the constructor chose.
            if (Owner != null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            base.OnSourceInitialized(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (DisableSystemClose && !closingByCommand)
            {
                e.Cancel = true;
            }
            // The flag is cleared on every close attempt, so a button close that gets cancelled
            // elsewhere does not let a later system close through.
            closingByCommand = false;
            base.OnClosing(e);
        }

        /// <summary>
        /// Shows a modal message box and returns the button the user chose.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title = null, MessageBoxButton button = MessageBoxButton.OK, Window owner = null)
        {
            // With no title given, the main window's title is used, or null when there is no
            // application or main window.
            var dialog = new AvalonDialog
            {
                Title = title ?? Application.Current?.MainWindow?.Title,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(10) },
                Owner = owner
            };
            // MessageBoxButton.OK and any value not listed fall to the default case. In YesNo,
            // neither button is IsCancel, so Esc does not close through a button.
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    dialog.Buttons = new[] { dialog.OkButton, dialog.CancelButton };
                    break;
                case MessageBoxButton.YesNo:
                    dialog.Buttons = new[] { dialog.YesButton, dialog.NoButton };
                    break;
                case MessageBoxButton.YesNoCancel:
                    dialog.Buttons = new[] { dialog.YesButton, dialog.NoButton, dialog.CancelButton };
                    break;
                default:
                    dialog.Buttons = new[] { dialog.OkButton };
                    break;
            }
            dialog.ShowDialog();
            // This is None when the window was closed without a button.
            return dialog.MessageBoxResult;
        }

        /// <summary>
        /// Shows the text of a string key in a message box.
        /// </summary>
        public static MessageBoxResult ShowResourceMessage(string key)
        {
            // A key with no text shows the key itself.
            return ShowMessage(ResourceStringHelper.GetResourceString(key));
        }
    }
}
