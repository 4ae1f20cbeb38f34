/*
 * Produces no visual element and instead builds a clip geometry. It starts as a circle at the
 * press point, and each mouse move merges in another circle.
 */
using System.Windows;
using System.Windows.Media;

namespace IxveTor
{
    public class EraserTool : PaintTool
    {
        public override UIElement GetUIElement()
        {
            return null;
        }

        public Geometry ClipGeometry { get; private set; }
        public EraserTool(Point point)
        {
            // The radius is twice the line width, so width 3 gives circles of radius 6.
            double width = (int)PaintManager.Current.LineWidth * 2;
            this.ClipGeometry = new EllipseGeometry(point, width, width);
            this.Position.X = 0;
            this.Position.Y = 0;
        }

        public override void DoMouseMove(Point pt)
        {
            double width = (int)PaintManager.Current.LineWidth * 2;
            Geometry newGeometry = new EllipseGeometry(pt, width, width);
            this.ClipGeometry = Geometry.Combine(this.ClipGeometry, newGeometry, GeometryCombineMode.Union, null);
        }
    }
}
