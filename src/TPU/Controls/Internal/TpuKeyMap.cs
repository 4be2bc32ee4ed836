using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal
{
    /// <summary>
    /// The pendant keys as the controls see them: a keyboard key (when a control has the
    /// WinForms focus) is turned into its enumKeys value, and the tests below group the keys that
    /// act alike (Enter and Return, the arrow keys).
    /// </summary>
    public static class TpuKeyMap
    {
        private static readonly Dictionary<Keys, enumKeys> s_Keys = new Dictionary<Keys, enumKeys>
        {
            { Keys.Up, enumKeys.UpArrowKey },
            { Keys.Down, enumKeys.DownArrowKey },
            { Keys.Left, enumKeys.LeftArrowKey },
            { Keys.Right, enumKeys.RightArrowKey },
            { Keys.Enter, enumKeys.EnterKey },
            { Keys.Escape, enumKeys.Cancel },
            { Keys.Home, enumKeys.KEY_HOME },
            { Keys.End, enumKeys.KEY_END },
        };

        public static bool TryMap(Keys keyCode, out enumKeys key)
        {
            return s_Keys.TryGetValue(keyCode, out key);
        }

        public static bool IsUp(enumKeys key)
        {
            return key == enumKeys.UpArrowKey;
        }

        public static bool IsDown(enumKeys key)
        {
            return key == enumKeys.DownArrowKey;
        }

        public static bool IsLeft(enumKeys key)
        {
            return key == enumKeys.LeftArrowKey;
        }

        public static bool IsRight(enumKeys key)
        {
            return key == enumKeys.RightArrowKey;
        }

        public static bool IsEnter(enumKeys key)
        {
            return key == enumKeys.EnterKey;
        }

        public static bool IsCancel(enumKeys key)
        {
            return key == enumKeys.Cancel;
        }
    }
}
