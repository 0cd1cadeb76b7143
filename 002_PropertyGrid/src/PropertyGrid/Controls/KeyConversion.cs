/*
 * Finds the character a WPF Key types under the current keyboard layout. The Key becomes a Win32
 * virtual key, the live keyboard state supplies Shift, Caps Lock and the other modifiers,
 * MapVirtualKey gives the scan code, and ToUnicode turns all three into text.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Velmetix.Controls
{
    /// <summary>
    /// The character a key gives in the current keyboard layout.
    /// </summary>
    public static class KeyConversion
    {
        [DllImport("user32.dll")]
        private static extern int ToUnicode(uint virtualKey, uint scanCode, byte[] keyState, [Out, MarshalAs(UnmanagedType.LPWStr, SizeConst = 64)] StringBuilder buffer, int bufferSize, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] keyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint code, uint mapType);

        public static char GetCharFromKey(Key key)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyState = new byte[256];
            GetKeyboardState(keyState);
            // Map type 0 turns a virtual key into its scan code.
            uint scanCode = MapVirtualKey((uint)virtualKey, 0);
            var buffer = new StringBuilder(2);
            int result = ToUnicode((uint)virtualKey, scanCode, keyState, buffer, buffer.Capacity, 0);
            // ToUnicode gives 0 when the key makes no character and a negative count for a dead
            // key, and both cases fall back to a space; of a longer result only the first
            // character is kept.
            return result > 0 ? buffer[0] : ' ';
        }
    }
}
