/*
 * Turns a Windows Forms Keys value, which combines modifier flags and a key code, into hotkey text
 * such as "Ctrl+Shift+F9". It also checks whether a combination includes a real non-modifier key
 * and maps the modifier flags onto the Modifiers enum.
 */
using System.Windows.Forms;

namespace IxveTor
{
    public static class InputHelper
    {
        public static string GetHotKeyString(Keys keys)
        {
            string hotkeyString = "";
            // The prefixes always come in Ctrl, Shift, Alt order, whatever order the keys were
            // pressed in.
            if (keys.HasFlag(Keys.Control))
                hotkeyString += "Ctrl+";
            if (keys.HasFlag(Keys.Shift))
                hotkeyString += "Shift+";
            if (keys.HasFlag(Keys.Alt))
                hotkeyString += "Alt+";

            // Masking with KeyCode strips the modifier bits and leaves only the key itself.
            Keys key = (keys & Keys.KeyCode);
            // While only a modifier is held, such as Control plus ControlKey, the text ends in
            // "...", giving "Ctrl+...".
            if (IsOnlyModifiers(keys))
                hotkeyString += "...";
            else if (key == Keys.Back) hotkeyString += "Backspace";
            else if (key == Keys.Return) hotkeyString += "Enter";
            else if (key == Keys.Capital) hotkeyString += "CapsLock";
            else if (key == Keys.Next) hotkeyString += "PageDown";
            else if (key == Keys.Scroll) hotkeyString += "ScrollLock";
            else if (key >= Keys.D0 && key <= Keys.D9) hotkeyString += ((int)(key - Keys.D0)).ToString();
            else if (key >= Keys.NumPad0 && key <= Keys.NumPad9) hotkeyString += "Numpad " + (int)(key - Keys.NumPad0);
            else
                hotkeyString += key.ToString();

            // Examples: Shift+D5 gives "Shift+5", Alt+NumPad3 gives "Alt+Numpad 3", and any key
            // not listed uses its enum name, so F9 gives "F9".
            return hotkeyString;
        }

        private static bool IsOnlyModifiers(Keys key)
        {
            Keys k = (key & Keys.KeyCode);
            // ControlKey, ShiftKey and Menu are the key codes of the Ctrl, Shift and Alt keys
            // themselves.
            return k == Keys.ControlKey || k == Keys.ShiftKey || k == Keys.Menu;
        }

        public static bool IsValidHotKey(Keys key)
        {
            // A valid hotkey needs a key code that is neither None nor a bare modifier. Modifiers
            // are not required, so a plain F9 is valid.
            return (key & Keys.KeyCode) != Keys.None && !IsOnlyModifiers(key);
        }

        public static Modifiers GetKeysModifiers(Keys keys)
        {
            Modifiers modifiers = Modifiers.None;
            // Each Keys modifier flag sets the matching Modifiers flag, and all other bits are
            // ignored.
            if (keys.HasFlag(Keys.Shift))
                modifiers |= Modifiers.Shift;
            if (keys.HasFlag(Keys.Alt))
                modifiers |= Modifiers.Alt;
            if (keys.HasFlag(Keys.Control))
                modifiers |= Modifiers.Control;
            return modifiers;
        }
    }
}
