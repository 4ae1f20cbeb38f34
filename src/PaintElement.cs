/*
 * Pairs a UI element with its clip-geometry stack and gives the pair value equality, with Equals,
 * GetHashCode and both operators all built on the same two fields.
 */
using System.Windows;

namespace IxveTor
{
    public struct PaintElement
    {
        public UIElement Element;
        public System.Collections.Generic.Stack<System.Windows.Media.Geometry> ClipStack;

        public override bool Equals(object obj)
        {
            // Any argument that is not a PaintElement, including null, returns false.
            if (obj is PaintElement)
            {
                PaintElement e = (PaintElement)obj;
                // Stack<T> keeps reference equality, so clip stacks match only as the same
                // instance.
                if (!this.Element.Equals(e.Element))
                    return false;
                else if (!this.ClipStack.Equals(e.ClipStack))
                    return false;
                else
                    return true;
            }
            else
                return false;

        }

        public override int GetHashCode()
        {
            // Halving each hash keeps the sum within int range.
            return this.Element.GetHashCode() / 2 + this.ClipStack.GetHashCode() / 2;
        }

        public static bool operator ==(PaintElement left, PaintElement right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PaintElement left, PaintElement right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }

    }

}
