using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IxveTor.UI
{
    /// <summary>
    /// A window that draws its own title row (title, menu links, title links and the caption
    /// buttons) and the page of the selected page link above its content.
    /// </summary>
    public class AvalonWindow : Window
    {
        /// <summary>
        /// The command of the link buttons and menu items of the template; its parameter is the Link.
        /// </summary>
        public static readonly RoutedCommand NavigateLinkCommand = new RoutedCommand("NavigateLink", typeof(AvalonWindow));

        static readonly DependencyPropertyKey PageContentPropertyKey = DependencyProperty.RegisterReadOnly(
            "PageContent", typeof(object), typeof(AvalonWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty PageContentProperty = PageContentPropertyKey.DependencyProperty;

        readonly Dictionary<Uri, object> pages = new Dictionary<Uri, object>();

        static AvalonWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AvalonWindow), new FrameworkPropertyMetadata(typeof(AvalonWindow)));
            CommandManager.RegisterClassCommandBinding(typeof(AvalonWindow), new CommandBinding(NavigateLinkCommand, OnNavigateLink, OnCanNavigateLink));
            // the caption buttons of the template
            CommandManager.RegisterClassCommandBinding(typeof(AvalonWindow), new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow((Window)s)));
            CommandManager.RegisterClassCommandBinding(typeof(AvalonWindow), new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) => SystemCommands.MaximizeWindow((Window)s)));
            CommandManager.RegisterClassCommandBinding(typeof(AvalonWindow), new CommandBinding(SystemCommands.RestoreWindowCommand, (s, e) => SystemCommands.RestoreWindow((Window)s)));
            CommandManager.RegisterClassCommandBinding(typeof(AvalonWindow), new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => SystemCommands.CloseWindow((Window)s)));
        }

        public AvalonWindow()
        {
            LinkNavigator = new DefaultLinkNavigator();
        }

        public DefaultLinkNavigator LinkNavigator { get; set; }

        /// <summary>
        /// The links on the right of the top bar; only the Visible ones show.
        /// </summary>
        public ObservableCollection<Link> TitleLinks { get; } = new ObservableCollection<Link>();

        /// <summary>
        /// The menu links; a link with ChildLinks opens them as a drop-down.
        /// </summary>
        public ObservableCollection<Link> MenuLinks { get; } = new ObservableCollection<Link>();

        /// <summary>
        /// The page of the selected page link.
        /// </summary>
        public object PageContent
        {
            get { return GetValue(PageContentProperty); }
        }

        IEnumerable<Link> PageLinks
        {
            get
            {
                return MenuLinks.Concat(MenuLinks.SelectMany(l => l.ChildLinks))
                    .Where(l => l.Source != null && !LinkNavigator.Commands.ContainsKey(l.Source));
            }
        }

        /// <summary>
        /// Selects the first page link when the window opens.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var first = PageLinks.FirstOrDefault();
            if (first != null)
            {
                ShowPage(first.Source);
            }
        }

        /// <summary>
        /// Shows the page whose class the Uri names (e.g. "IxveTor.SettingsSystem"); each page is
        /// created once per window. The page links of that Uri are checked, the others unchecked.
        /// </summary>
        internal void ShowPage(Uri uri)
        {
            object page;
            if (!pages.TryGetValue(uri, out page))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(uri.OriginalString)).FirstOrDefault(t => t != null);
                if (type == null)
                {
                    throw new InvalidOperationException("No page type " + uri.OriginalString);
                }
                page = Activator.CreateInstance(type);
                pages[uri] = page;
            }
            SetValue(PageContentPropertyKey, page);
            foreach (var link in PageLinks)
            {
                link.IsChecked = link.Source == uri;
            }
        }

        static void OnNavigateLink(object sender, ExecutedRoutedEventArgs e)
        {
            var window = (AvalonWindow)sender;
            var link = e.Parameter as Link;
            if (link != null)
            {
                window.LinkNavigator.Navigate(link.Source, window);
            }
        }

        static void OnCanNavigateLink(object sender, CanExecuteRoutedEventArgs e)
        {
            var window = (AvalonWindow)sender;
            var link = e.Parameter as Link;
            e.CanExecute = link != null && window.LinkNavigator.CanNavigate(link.Source, window);
        }
    }
}
