/*
 * Base for drag tools: a placement point, a mouse-move hook, and the element to show.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxveTor
{
    public abstract class PaintTool
    {
        public Point Position;

        public abstract void DoMouseMove(Point pt);

        public abstract UIElement GetUIElement();
    }
}
