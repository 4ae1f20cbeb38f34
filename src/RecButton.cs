/*
 * A Button subclass that adds six styling values (outer radii and line width, inner margin and
 * inner radii) as registered dependency properties, so XAML can set, bind, style or animate them.
 * Nothing in this class reads these values. The constructor points the control at the default
 * style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxveTor
{  
    public class RecButton : Button
    {
        /// <summary>
        /// Registered without metadata, so both outer radii are 0.0 until a style or caller sets
        /// them.
        /// </summary>
        public static readonly DependencyProperty OuterRadiusXProperty = DependencyProperty.Register("OuterRadiusX", typeof(double),typeof(RecButton));
        public static readonly DependencyProperty OuterRadiusYProperty = DependencyProperty.Register("OuterRadiusY", typeof(double),typeof(RecButton));
        /// <summary>
        /// Unlike the other values, the line width has metadata and starts at 1.0 rather than 0
        /// when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty OuterLineWidthProperty = DependencyProperty.Register("OuterLineWidth", typeof(double), typeof(RecButton), new PropertyMetadata(1.0));
        
        /// <summary>
        /// Defaults to a zero Thickness, and the inner radii below default to 0.0.
        /// </summary>
        public static readonly DependencyProperty InnerMarginProperty = DependencyProperty.Register("InnerMargin", typeof(Thickness), typeof(RecButton));
        public static readonly DependencyProperty InnerRadiusXProperty = DependencyProperty.Register("InnerRadiusX", typeof(double), typeof(RecButton));
        public static readonly DependencyProperty InnerRadiusYProperty = DependencyProperty.Register("InnerRadiusY", typeof(double), typeof(RecButton));

        public double OuterRadiusX
        {
            get { return (double)GetValue(OuterRadiusXProperty); }
            set { SetValue(OuterRadiusXProperty, value); }
        }

        public double OuterRadiusY
        {
            get { return (double)GetValue(OuterRadiusYProperty); }
            set { SetValue(OuterRadiusYProperty, value); }
        }

        public double OuterLineWidth
        {
            get { return (double)GetValue(OuterLineWidthProperty); }
            set { SetValue(OuterLineWidthProperty, value); }
        }

        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }

        public double InnerRadiusX
        {
            get { return (double)GetValue(InnerRadiusXProperty); }
            set { SetValue(InnerRadiusXProperty, value); }
        }

        public double InnerRadiusY
        {
            get { return (double)GetValue(InnerRadiusYProperty); }
            set { SetValue(InnerRadiusYProperty, value); }
        }

        public RecButton()
        {
            // Makes WPF resolve the implicit style keyed by RecButton rather than the one for
            // Button, so the control uses its own template.
            DefaultStyleKey = typeof(RecButton);
        }
    }
}
