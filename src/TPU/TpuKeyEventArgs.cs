/*
 * Carries one pendant key through the pendant's key handlers and converts WinForms key codes into
 * pendant keys. The key is fixed when the arguments are built, and a receiver that consumes it
 * sets Handled.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>A pendant key event.</summary>
    public class TpuKeyEventArgs : EventArgs
    {
        private readonly enumKeys m_KeyData;

        public TpuKeyEventArgs(enumKeys key)
        {
            m_KeyData = key;
        }

        public enumKeys KeyData
        {
            get { return m_KeyData; }
        }

        /// <summary>Set by a receiver that consumed the key.</summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Maps a WinForms key to a pendant key; Keys.None-like keys map to enumKeys.None.
        /// </summary>
        public static enumKeys FromKeys(System.Windows.Forms.Keys keys)
        {
            // Masking with KeyCode drops the modifier bits, so Shift+Left (Keys.Shift | Keys.Left)
            // still maps to LeftArrowKey; modifiers are never reported.
            switch (keys & System.Windows.Forms.Keys.KeyCode)
            {
                case System.Windows.Forms.Keys.Left: return enumKeys.LeftArrowKey;
                case System.Windows.Forms.Keys.Right: return enumKeys.RightArrowKey;
                case System.Windows.Forms.Keys.Up: return enumKeys.UpArrowKey;
                case System.Windows.Forms.Keys.Down: return enumKeys.DownArrowKey;
                case System.Windows.Forms.Keys.Enter: return enumKeys.EnterKey;
                case System.Windows.Forms.Keys.Escape: return enumKeys.Cancel;
                // The generic ShiftKey code falls through to LShiftKey, so only an explicit
                // RShiftKey yields RShiftKey.
                case System.Windows.Forms.Keys.ShiftKey:
                case System.Windows.Forms.Keys.LShiftKey: return enumKeys.LShiftKey;
                case System.Windows.Forms.Keys.RShiftKey: return enumKeys.RShiftKey;
                case System.Windows.Forms.Keys.Home: return enumKeys.KEY_HOME;
                case System.Windows.Forms.Keys.End: return enumKeys.KEY_END;
                case System.Windows.Forms.Keys.F5: return enumKeys.F5;
                case System.Windows.Forms.Keys.F6: return enumKeys.F6;
                // F7, the media play/pause key and Play all map to Play, just as F8 and MediaStop
                // both map to Stop.
                case System.Windows.Forms.Keys.F7:
                case System.Windows.Forms.Keys.MediaPlayPause:
                case System.Windows.Forms.Keys.Play: return enumKeys.Play;
                case System.Windows.Forms.Keys.F8:
                case System.Windows.Forms.Keys.MediaStop: return enumKeys.Stop;
                // Any other key, letters and digits included, maps to None.
                default: return enumKeys.None;
            }
        }
    }
}
