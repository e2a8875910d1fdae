/*
 * Turns a key pressed on an on-screen keypad into a real key press and release through user32
 * keybd_event. The focused control then receives it as if it were typed. Only digits, Backspace,
 * Decimal and Return are sent, and any other key is ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    public static class Utils
    {
        /// <summary>
        /// Windows call that sends a key event. Its arguments are the virtual key, scan code, flags
        /// and extra info; flags 0 means key down.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]

        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Added to dwFlags to turn the second call of each pair into a key release.
        /// </summary>
        private const uint KEYEVENTF_KEYUP = 0x2;
        private const byte VK_BACK = 8;          //backspace key
        private const byte VK_LEFT = 37;
        private const byte VK_RIGHT = 39;
        private const byte VK_RETURN = 13;

        /// <summary>
        /// Virtual-key codes of the top-row digit keys, which match the character codes of '0' to
        /// '9'.
        /// </summary>
        private const byte VK_0 = 48;
        private const byte VK_1 = 49;
        private const byte VK_2 = 50;
        private const byte VK_3 = 51;
        private const byte VK_4 = 52;
        private const byte VK_5 = 53;
        private const byte VK_6 = 54;
        private const byte VK_7 = 55;
        private const byte VK_8 = 56;
        private const byte VK_9 = 57;

        public static void ProcessButtonPressed(Key key)
        {
            // Exceptions from the native calls are swallowed, so a failed key press never reaches
            // the calling handler.
            try
            {
                switch (key)
                {
                    // Each case sends a down event and then an up event to make one full
                    // keystroke. A down event with no matching up would leave the key reported as
                    // held.
                    case Key.D0:
                        {
                            keybd_event(VK_0, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_0, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D1:
                        {
                            keybd_event(VK_1, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_1, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D2:
                        {
                            keybd_event(VK_2, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_2, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D3:
                        {
                            keybd_event(VK_3, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_3, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D4:
                        {
                            keybd_event(VK_4, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_4, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D5:
                        {
                            keybd_event(VK_5, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_5, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D6:
                        {
                            keybd_event(VK_6, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_6, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D7:
                        {
                            keybd_event(VK_7, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_7, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D8:
                        {
                            keybd_event(VK_8, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_8, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.D9:
                        {
                            keybd_event(VK_9, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_9, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.Back:
                        {
                            keybd_event(VK_BACK, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_BACK, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    // Key.Decimal is sent as code 190 rather than as a named constant from the
                    // list above.
                    case Key.Decimal:
                        {
                            keybd_event(190, 0, 0, UIntPtr.Zero);
                            keybd_event(190, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }
                    case Key.Return:
                        {
                            keybd_event(VK_RETURN, 0, 0, UIntPtr.Zero);
                            keybd_event(VK_RETURN, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                            break;
                        }

                    // Keys without a case, such as Key.Subtract or letters, send nothing.
                    default:
                        {
                            break;
                        }
                }
            }
            catch { }
        }
    }
}
