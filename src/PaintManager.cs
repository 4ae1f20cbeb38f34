/*
 * Holds the drawing state of an annotation overlay and turns mouse input on a WPF Canvas into
 * shapes, text, numbered markers and erasures, with undo and redo. One shared instance keeps the
 * tool type, width, color, the committed elements and two tool stacks; ActiveCanvas and
 * TextInputer must be set before mouse events arrive. A press creates a tool, each move
 * repositions its element, and release commits it to paintElements and the undo stack. Erasing
 * removes nothing: it narrows each committed element's clip geometry. Each committed action clears
 * the redo stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace IxveTor
{
    public enum PaintToolType
    {
        None,
        Rectangle,
        Ellipse,
        Line,
        Arrow,
        Pencil,
        Highlight,
        Text,
        Number,
        Eraser
    }

    public enum PaintLineWidth
    {
        Thin = 2,
        Medium = 4,
        Thick = 6,
        VeryThick = 9
    }

    public class PaintManager
    {
        #region Private fields

        private static readonly PaintManager current = new PaintManager();
        /// <summary>
        /// Index 0 gives ① and index 9 gives ⑩, which is why DoNumberAction stops once NumberIndex
        /// passes 9.
        /// </summary>
        public readonly string NumberString = "①②③④⑤⑥⑦⑧⑨⑩";

        /// <summary>
        /// ColorIndex must stay within the keys 0 to 11; for any other value CurrentColor throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<int, Color> colorDictionary = new Dictionary<int, Color>()
        {
            { 0, Colors.Red },
            { 1, Colors.Brown },
            { 2, Colors.Yellow },
            { 3, Colors.Olive },
            { 4, Colors.Lime },
            { 5, Colors.DarkGreen },
            { 6, Colors.Magenta },
            { 7, Colors.Purple },
            { 8, Colors.Blue },
            { 9, Colors.Cyan },
            { 10, Colors.OrangeRed },
            { 11, Colors.HotPink }
        };

        public PaintToolType ToolType = PaintToolType.None;
        public PaintLineWidth LineWidth = PaintLineWidth.Thin;
        /// <summary>
        /// Reset to 0 by ClearAll and by every press that is not a Text or Number action, so
        /// numbering restarts at ① after another tool is used.
        /// </summary>
        public int NumberIndex = 0;
        public int ColorIndex = 0;

        public PaintTool CurrentTool = null;
        public Canvas ActiveCanvas = null;
        public TextBox TextInputer = null;

        /// <summary>
        /// True only between a press that created a tool and the matching release; move and release
        /// do nothing while it is false, for example after a press with ToolType None.
        /// </summary>
        private bool drawing = false;
        /// <summary>
        /// Committed elements that eraser strokes clip, each with a stack of clip geometries in
        /// canvas coordinates whose top is the element's current visible area.
        /// </summary>
        private readonly List<PaintElement> paintElements = new List<PaintElement>();
        private readonly Stack<PaintTool> undoTools = new Stack<PaintTool>();
        private readonly Stack<PaintTool> redoTools = new Stack<PaintTool>();

        /// <summary>
        /// The text is committed at this point, not where the second click lands.
        /// </summary>
        Point lastTextPoint;

        #endregion

        private PaintManager()
        {
        }

        #region Properties

        /// <summary>
        /// Gets singleton instance 
        /// </summary>
        public static PaintManager Current
        {
            get { return PaintManager.current; }
        }

        /// <summary>
        /// Gets current paint color
        /// </summary>
        public Color CurrentColor
        {
            get { return this.colorDictionary[this.ColorIndex]; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Clear all canvas content and reset states
        /// </summary>
        public void ClearAll()
        {
            // Children.Clear also removes the shared text box, so it is added back and hidden to
            // stay available for the next Text action.
            if (ActiveCanvas != null)
            {
                ActiveCanvas.Children.Clear();
                ActiveCanvas.Children.Add(TextInputer);
                TextInputer.Visibility = Visibility.Collapsed;
            }

            undoTools.Clear();
            redoTools.Clear();
            paintElements.Clear();
            drawing = false;
            ToolType = PaintToolType.None;
            LineWidth = PaintLineWidth.Thin;
            CurrentTool = null;
            ColorIndex = 0;
            NumberIndex = 0;
        }

        /// <summary>
        /// Do number drawing
        /// </summary>
        /// <param name="pt">Start point</param>
        private void DoNumberAction(Point pt)
        {
            if (NumberIndex > 9)
            {
                return;
            }

            // Font size grows with line width: Thin (2) gives 2*2+12 = 16, VeryThick (9) gives 30.
            double fontSize = (int)LineWidth * 2 + 12;
            CurrentTool = new TextTool(pt, NumberString.Substring(NumberIndex, 1), fontSize, new SolidColorBrush(this.CurrentColor));
            UIElement ele = CurrentTool.GetUIElement();

            Canvas.SetLeft(ele, CurrentTool.Position.X);
            Canvas.SetTop(ele, CurrentTool.Position.Y);
            ActiveCanvas.Children.Add(ele);

            // Committed at once with an empty clip stack, unlike shapes, which wait for mouse up.
            paintElements.Add(new PaintElement() { Element = ele, ClipStack = new Stack<Geometry>() });

            undoTools.Push(CurrentTool);
            redoTools.Clear();

            NumberIndex++;
        }

        /// <summary>
        /// Do text action
        /// </summary>
        /// <param name="pt">Start or finish point</param>
        private void DoTextAction(Point pt)
        {
            // Clicks alternate: with the box hidden, a click opens it at pt; the next click closes
            // it and commits its content as a text element.
            if (TextInputer.Visibility != Visibility.Visible)
            {
                TextInputer.Text = string.Empty;
                Canvas.SetLeft(TextInputer, pt.X);
                Canvas.SetTop(TextInputer, pt.Y);
                TextInputer.Visibility = Visibility.Visible;
                // Thin gives 2*2+8 = 12 and VeryThick gives 26, four points smaller than a
                // numbered marker at the same width.
                TextInputer.FontSize = (int)LineWidth * 2 + 8;
                TextInputer.Foreground = new SolidColorBrush(this.CurrentColor);
                TextInputer.Focus();
                lastTextPoint = pt;
            }
            else
            {
                TextInputer.Visibility = Visibility.Collapsed;
                CurrentTool = new TextTool(lastTextPoint, this.TextInputer);
                UIElement ele = CurrentTool.GetUIElement();

                Canvas.SetLeft(ele, CurrentTool.Position.X);
                Canvas.SetTop(ele, CurrentTool.Position.Y);
                ActiveCanvas.Children.Add(ele);

                paintElements.Add(new PaintElement() { Element = ele, ClipStack = new Stack<Geometry>() });

                undoTools.Push(CurrentTool);
                redoTools.Clear();
            }
        }

        /// <summary>
        /// Perform mouse down operations
        /// </summary>
        /// <param name="pt">Mouse position</param>
        public void DoMouseDown(Point pt)
        {
            PaintTool newTool;
            switch (ToolType)
            {
                case PaintToolType.Rectangle:
                    newTool = new RectTool(pt);
                    break;
                case PaintToolType.Ellipse:
                    newTool = new EllipseTool(pt);
                    break;
                case PaintToolType.Line:
                    newTool = new LineTool(pt);
                    break;
                case PaintToolType.Arrow:
                    newTool = new ArrowTool(pt);
                    break;
                case PaintToolType.Pencil:
                    newTool = new PencilTool(pt);
                    break;
                case PaintToolType.Highlight:
                    newTool = new HighlightTool(pt);
                    break;
                case PaintToolType.Text:
                    DoTextAction(pt);
                    return;
                case PaintToolType.Number:
                    DoNumberAction(pt);
                    return;
                case PaintToolType.Eraser:
                    newTool = new EraserTool(pt);
                    break;
                default:
                    newTool = null;
                    break;
            }

            // Any other press, including None, restarts numbering and hides an open text box
            // without committing it; that text is cleared on the next Text click.
            NumberIndex = 0;
            TextInputer.Visibility = Visibility.Collapsed;

            CurrentTool = newTool;

            // The eraser never goes on the canvas; a press previews its clip on the committed
            // elements without recording it (finish is false).
            EraserTool et = CurrentTool as EraserTool;
            if (et != null)
            {
                ApplyClip(et.ClipGeometry, false);
            }
            else if (CurrentTool != null)
            {
                UIElement ele = CurrentTool.GetUIElement();
                Canvas.SetLeft(ele, CurrentTool.Position.X);
                Canvas.SetTop(ele, CurrentTool.Position.Y);
                ActiveCanvas.Children.Add(ele);
            }
            drawing = CurrentTool != null;
        }

        /// <summary>
        /// Perform mouse moving operations
        /// </summary>
        /// <param name="pt">Mouse position</param>
        public void DoMouseMove(Point pt)
        {
            // The element is removed before the tool updates it and re-added afterwards at the new
            // Position, which keeps it last in Children, so the shape being drawn renders above
            // earlier ones.
            if ((CurrentTool != null) && drawing)
            {
                UIElement ele = CurrentTool.GetUIElement();
                if (!(CurrentTool is EraserTool))
                {
                    ActiveCanvas.Children.Remove(ele);
                }
                CurrentTool.DoMouseMove(pt);

                EraserTool et = CurrentTool as EraserTool;
                if (et != null)
                {
                    ApplyClip(et.ClipGeometry, false);
                }
                else
                {
                    Canvas.SetLeft(ele, CurrentTool.Position.X);
                    Canvas.SetTop(ele, CurrentTool.Position.Y);
                    ActiveCanvas.Children.Add(ele);
                }
            }
        }

        /// <summary>
        /// Perform mouse up operations
        /// </summary>
        /// <param name="pt">Mouse position</param>
        public void DoMouseUp(Point pt)
        {
            if ((CurrentTool != null) && drawing)
            {
                UIElement ele = CurrentTool.GetUIElement();
                if (!(CurrentTool is EraserTool))
                {
                    ActiveCanvas.Children.Remove(ele);
                }
                // Release treats the final point like a move, then commits: a shape joins
                // paintElements, an eraser pushes its clip onto each element's stack, and the tool
                // goes onto the undo stack.
                CurrentTool.DoMouseMove(pt);

                EraserTool et = CurrentTool as EraserTool;
                if (et != null)
                {
                    ApplyClip(et.ClipGeometry, true);
                }
                else
                {
                    Canvas.SetLeft(ele, CurrentTool.Position.X);
                    Canvas.SetTop(ele, CurrentTool.Position.Y);
                    ActiveCanvas.Children.Add(ele);
                    paintElements.Add(new PaintElement() { Element = ele, ClipStack = new Stack<Geometry>() });
                }

                undoTools.Push(CurrentTool);
                redoTools.Clear();

                drawing = false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Apply the clip geometry on the target element
        /// </summary>
        /// <param name="ele">Element to be clipped</param>
        /// <param name="newClip">Clip geometry</param>
        private void ApplyElementClip(UIElement ele, Geometry newClip)
        {
            // Don't clip TextBox since it has a fixed geometry
            if (ele is TextBox)
            {
                return;
            }

            // Clip is in the element's own coordinates and eraser geometry in canvas coordinates,
            // so the clip is shifted by the element's offset: for an element at (100, 50), canvas
            // point (120, 60) becomes (20, 10).
            double x = Canvas.GetLeft(ele);
            double y = Canvas.GetTop(ele);

            // Optimize if no need to translate
            if ((x == 0) && (y == 0))
            {
                ele.Clip = newClip;
                return;
            }

            // The transform goes on a clone, so the geometry passed in, which ApplyClip may push
            // onto a clip stack, stays in canvas coordinates for later combinations.
            Geometry tmpNewClip = newClip.Clone();
            tmpNewClip.Transform = new TranslateTransform(0 - x, 0 - y);
            ele.Clip = tmpNewClip;
        }

        /// <summary>
        /// Apply clip onto all paint elements.
        /// If Undo or Redo operations are being performed, the element won't wind up the clip area stack.
        /// </summary>
        /// <param name="clip"></param>
        /// <param name="finish"></param>
        private void ApplyClip(Geometry clip, bool finish)
        {
            foreach (PaintElement pe in paintElements)
            {
                Geometry curClip;
                // An element with no clips starts from a rectangle covering the whole virtual
                // screen, so the first stroke cuts its area out of an otherwise fully visible
                // element.
                if (pe.ClipStack.Count < 1)
                {
                    // use virtual screen geometery
                    curClip = new RectangleGeometry(new Rect(0, 0, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight));
                }
                else
                {
                    curClip = pe.ClipStack.Peek();
                }
                // Exclude keeps the current area minus the eraser area; because the base is the
                // stack top, previews during a drag are recomputed from the same committed clip
                // rather than piling up.
                Geometry newClip = Geometry.Combine(curClip, clip, GeometryCombineMode.Exclude, null);
                ApplyElementClip(pe.Element, newClip);
                // Only a finished stroke pushes, giving each element one new level per stroke for
                // PerformUndo to pop.
                if (finish)
                {
                    pe.ClipStack.Push(newClip);
                }
            }
        }

        /// <summary>
        /// Perform undo operation
        /// </summary>
        public void PerformUndo()
        {
            if (undoTools.Count > 0)
            {
                PaintTool paintTool = undoTools.Pop();
                // Undoing an eraser pops one level from each element that has one and reapplies
                // the new top, or removes the clip when the stack empties.
                if (paintTool is EraserTool)
                {
                    foreach (PaintElement pe in paintElements)
                    {
                        if (pe.ClipStack.Count > 0)
                        {
                            pe.ClipStack.Pop();
                            if (pe.ClipStack.Count > 0)
                            {
                                Geometry clipGeometry = pe.ClipStack.Peek();
                                ApplyElementClip(pe.Element, clipGeometry);
                            }
                            else
                            {
                                pe.Element.Clip = null;
                            }
                        }
                    }
                }
                else
                {
                    // The element also leaves paintElements, so eraser strokes made while it is
                    // undone do not clip it.
                    ActiveCanvas.Children.Remove(paintTool.GetUIElement());
                    PaintElement paintElement = paintElements.Find((pe) => { return pe.Element == paintTool.GetUIElement(); });
                    paintElements.Remove(paintElement);
                }
                redoTools.Push(paintTool);
            }
        }

        /// <summary>
        /// Perform redo operation
        /// </summary>
        public void PerformRedo()
        {
            if (redoTools.Count > 0)
            {
                PaintTool tool = redoTools.Pop();
                EraserTool et = tool as EraserTool;
                // Replays the eraser as a finished stroke in ApplyClip does: combine with each
                // element's current top, apply the result and push it.
                if (et != null)
                {
                    foreach (PaintElement pe in paintElements)
                    {
                        Geometry curClip;
                        if (pe.ClipStack.Count < 1)
                        {
                            curClip = new RectangleGeometry(new Rect(0, 0, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight));
                        }
                        else
                        {
                            curClip = pe.ClipStack.Peek();
                        }
                        Geometry newClip = Geometry.Combine(curClip, et.ClipGeometry, GeometryCombineMode.Exclude, null);
                        ApplyElementClip(pe.Element, newClip);
                        pe.ClipStack.Push(newClip);
                    }
                }
                else
                {
                    // The element keeps the Canvas.Left and Canvas.Top set when it was first
                    // placed, so it reappears in the same spot, though with a fresh, empty clip
                    // stack.
                    UIElement ele = tool.GetUIElement();
                    ActiveCanvas.Children.Add(ele);
                    paintElements.Add(new PaintElement() { Element = ele, ClipStack = new Stack<Geometry>() });
                }
                // Redo leaves the redo stack intact, so several undone steps can be replayed in
                // order until a new action clears it.
                undoTools.Push(tool);
            }
        }

        #endregion
    }
}
