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
        public static bool TryMap(Keys keyCode, out enumKeys key)
        {
            switch (keyCode)
            {
                case Keys.Up:
                    key = enumKeys.UpArrowKey;
                    return true;
                case Keys.Down:
                    key = enumKeys.DownArrowKey;
                    return true;
                case Keys.Left:
                    key = enumKeys.LeftArrowKey;
                    return true;
                case Keys.Right:
                    key = enumKeys.RightArrowKey;
                    return true;
                case Keys.Enter:
                    key = enumKeys.EnterKey;
                    return true;
                case Keys.Escape:
                    key = enumKeys.Cancel;
                    return true;
                case Keys.Home:
                    key = enumKeys.KEY_HOME;
                    return true;
                case Keys.End:
                    key = enumKeys.KEY_END;
                    return true;
            }
            key = default(enumKeys);
            return false;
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
            return key == enumKeys.EnterKey || key == enumKeys.Return;
        }

        public static bool IsCancel(enumKeys key)
        {
            return key == enumKeys.Cancel;
        }
    }
}
