/*
 * Provides a toggle button whose template may contain a PART_DropDown button. Each time the
 * template is applied, the handler moves from the old part to the new one. A click on the part is
 * marked handled and is raised again as the bubbling DropDownClick from the toggle button. The
 * toggle itself reacts only to clicks outside the part.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace IxveTor.UI
{
    /// <summary>
    /// A toggle button with a drop-down arrow part (PART_DropDown) that shows when ShowDropDown is
    /// true; clicking the arrow raises DropDownClick instead of toggling.
    /// </summary>
    [TemplatePart(Name = "PART_DropDown", Type = typeof(ButtonBase))]
    public class AvalonToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ShowDropDownProperty = DependencyProperty.Register(
            "ShowDropDown", typeof(bool), typeof(AvalonToggleButton), new PropertyMetadata(false));

        public static readonly RoutedEvent DropDownClickEvent = EventManager.RegisterRoutedEvent(
            "DropDownClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AvalonToggleButton));

        ButtonBase dropDown;

        static AvalonToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AvalonToggleButton), new FrameworkPropertyMetadata(typeof(AvalonToggleButton)));
        }

        public bool ShowDropDown
        {
            get { return (bool)GetValue(ShowDropDownProperty); }
            set { SetValue(ShowDropDownProperty, value); }
        }

        public event RoutedEventHandler DropDownClick
        {
            add { AddHandler(DropDownClickEvent, value); }
            remove { RemoveHandler(DropDownClickEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The handler is detached from the previous template's part first, so a re-applied
            // template leaves no stale part raising DropDownClick. A template without the part
            // leaves dropDown null and gives no drop-down.
            if (dropDown != null)
            {
                dropDown.Click -= DropDown_Click;
            }
            dropDown = GetTemplateChild("PART_DropDown") as ButtonBase;
            if (dropDown != null)
            {
                dropDown.Click += DropDown_Click;
            }
        }

        void DropDown_Click(object sender, RoutedEventArgs e)
        {
            // The arrow's click stays inside: it neither toggles nor reaches Click handlers.
            e.Handled = true;
            // The event is raised with the toggle button as its source, not the inner arrow.
            RaiseEvent(new RoutedEventArgs(DropDownClickEvent, this));
        }
    }
}
