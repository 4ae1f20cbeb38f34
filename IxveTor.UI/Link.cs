using System;
using System.Collections.ObjectModel;

namespace IxveTor.UI
{
    /// <summary>
    /// A link of a window's menu or title bar. Source is a cmd:// Uri registered in the window's
    /// LinkNavigator, or the class name of a page of the program, e.g. Source="SettingsSystem".
    /// </summary>
    public class Link : NotifyPropertyChanged
    {
        string displayName;
        Uri source;
        bool isChecked;
        bool visible = true;

        /// <summary>
        /// The text shown. It keeps the string key (a text of the current language is turned back
        /// into its key) and shows the key's text, so a changed language re-translates it.
        /// </summary>
        public string DisplayName
        {
            get { return displayName == null ? null : ResourceStringHelper.GetResourceString(displayName); }
            set
            {
                displayName = value == null ? null : ResourceStringHelper.GetResourceKey(value);
                OnPropertyChanged("DisplayName");
            }
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                OnPropertyChanged("Source");
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// The links of the drop-down this link opens.
        /// </summary>
        public ObservableCollection<Link> ChildLinks { get; } = new ObservableCollection<Link>();
    }
}
