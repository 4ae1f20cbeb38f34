using System.Windows.Controls;

namespace IxveTor.UI
{
    /// <summary>
    /// The duration editor: a text box for a duration written as [d.]hh:mm:ss. Bind its Text to
    /// the duration text; the source parses and validates it (IDataErrorInfo).
    /// </summary>
    public class DateTimeEdit : TextBox
    {
    }
}
