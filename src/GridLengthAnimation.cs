/*
 * Animates a GridLength from From to To by linear interpolation on the clock's progress, so it can
 * drive properties such as row or column sizes. CreateInstanceCore supplies the blank instance WPF
 * needs to clone it.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace IxveTor
{
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength),
            typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength),
            typeof(GridLengthAnimation));


        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }
        
        public override System.Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        public GridLengthAnimation()
            : base()
        {
        }

        public GridLengthAnimation(GridLength from, GridLength to, Duration duration)
            : this()
        {
            From = from;
            To = to;
            Duration = duration;
        }

        /// <summary>
        /// Only the numeric Value of From and To is used, and the result is always in pixels, so
        /// star or auto units are not carried over.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            GridLength fromValue = (GridLength)GetValue(GridLengthAnimation.FromProperty);
            double fromV = fromValue.Value;
            // A From value of exactly 1 is treated as unset, and the animation starts from
            // defaultDestinationValue instead.
            if (fromV == 1)
            {
                fromValue = (GridLength)defaultDestinationValue;
                fromV = fromValue.Value;
            }

            GridLength toValue = (GridLength)GetValue(GridLengthAnimation.ToProperty);
            double toV = toValue.Value;
            GridLength v;
            // Both branches trace the same straight line from fromV to toV: from 200 to 50 at
            // progress 0.4 gives 0.6*150+50 = 140, and from 50 to 200 gives 0.4*150+50 = 110.
            if (fromV > toV)
                v = new GridLength((1 - animationClock.CurrentProgress.Value) * (fromV - toV) + toV, GridUnitType.Pixel);
            else
            {
                v = new GridLength(animationClock.CurrentProgress.Value * (toV - fromV) + fromV, GridUnitType.Pixel);
            }
            return v;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }
    }
}
