using System.ComponentModel;

namespace IxveTor.UI
{
    /// <summary>
    /// Base class of objects that notify property changes.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertiesChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Raises PropertyChanged from outside, e.g. to refresh texts after the language changed.
        /// </summary>
        public void DoPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
