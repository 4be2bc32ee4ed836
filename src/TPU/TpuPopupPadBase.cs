using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Common part of the text and number pads: an edit buffer with a caret, shown on a
    /// TpuPadSurface, edited by clicking its keys or typing on the keyboard. OK (the OK key,
    /// Enter) accepts the text if Accept allows it, Cancel (the Cancel key, Escape) leaves the
    /// value as it was. Either sets DialogResult and closes the popup; the owner reads the result
    /// in TpuPopupFinished.
    /// </summary>
    public abstract class TpuPopupPadBase : TpuPopupBase
    {
        private readonly TpuPadSurface _surface;
        private string _buffer = string.Empty;
        private int _caret;
        private bool _marked;
        private string _okText = "OK";
        private string _cancelText = "Cancel";

        protected TpuPopupPadBase(Size size)
        {
            SuspendLayout();
            Size = size;
            BorderFrame = BorderFrame.All;
            _surface = new TpuPadSurface();
            _surface.Name = "padSurface";
            _surface.Bounds = ClientRectangle;
            _surface.Dock = DockStyle.Fill;
            _surface.TabIndex = 0;
            _surface.PadCommand += OnPadCommand;
            Controls.Add(_surface);
            ResumeLayout(true);
        }

        private static readonly object s_Lock = new object();

        /// <summary>The shared pad of a kind (made again once disposed).</summary>
        protected static T Shared<T>(ref T instance) where T : TpuPopupPadBase, new()
        {
            lock (s_Lock)
            {
                if (instance == null || instance.IsDisposed)
                {
                    instance = new T();
                }
                return instance;
            }
        }

        /// <summary>The face of the pad.</summary>
        protected TpuPadSurface Surface
        {
            get { return _surface; }
        }

        protected string OkText
        {
            get { return _okText; }
        }

        protected string CancelText
        {
            get { return _cancelText; }
        }

        /// <summary>Takes the OK and Cancel key texts from the string table.</summary>
        protected void SetKeyTexts(TpuResources resources)
        {
            if (resources == null)
            {
                return;
            }
            _okText = resources.GetString("OK");
            _cancelText = resources.GetString("Cancel");
            LayoutKeys();
        }

        /// <summary>Starts editing text; marked text is replaced by the first typed character.</summary>
        protected void StartEdit(string text, bool marked)
        {
            _buffer = text ?? string.Empty;
            _caret = _buffer.Length;
            _marked = marked && _buffer.Length > 0;
            _surface.SetInfo(DefaultInfo(), false);
            UpdateSurface();
        }

        /// <summary>Builds the keys of the pad on the surface.</summary>
        protected abstract void LayoutKeys();

        /// <summary>The text to edit when the pad opens.</summary>
        protected abstract string InitialText();

        /// <summary>True when the character may be typed into the text.</summary>
        protected abstract bool AcceptChar(char c);

        /// <summary>Checks and stores the edited text; returns an error text or null when accepted.</summary>
        protected abstract string Accept(string text);

        /// <summary>The hint below the text (e.g. the allowed range).</summary>
        protected virtual string DefaultInfo()
        {
            return string.Empty;
        }

        /// <summary>A pad key that is not editing (e.g. shift); true when handled.</summary>
        protected virtual bool OnSpecialCommand(string command)
        {
            return false;
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            StartShowing();
            LayoutKeys();
            StartEdit(InitialText(), true);
            TpuFocusControl(_surface);
        }

        protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (tpuKey != null)
            {
                if (TpuKeyMap.IsEnter(tpuKey.KeyData))
                {
                    OnPadCommand(TpuPadSurface.CmdOk);
                    return true;
                }
                if (TpuKeyMap.IsCancel(tpuKey.KeyData))
                {
                    OnPadCommand(TpuPadSurface.CmdCancel);
                    return true;
                }
            }
            return base.OnTpuKeyDown(tpuKey);
        }

        /// <summary>Types text into the pad as the keyboard would (each character in turn).</summary>
        public void TypeText(string text)
        {
            if (text == null)
            {
                return;
            }
            foreach (char c in text)
            {
                OnPadCommand(c.ToString());
            }
        }

        /// <summary>Runs one pad command: a character, or OK, CANCEL, BACK, DEL, LEFT, RIGHT, HOME, END.</summary>
        public void PadCommand(string command)
        {
            OnPadCommand(command);
        }

        private void OnPadCommand(string command)
        {
            if (Finished || string.IsNullOrEmpty(command))
            {
                return;
            }
            switch (command)
            {
                case TpuPadSurface.CmdOk:
                    string error = Accept(_buffer);
                    if (error != null)
                    {
                        _surface.SetInfo(error, true);
                        return;
                    }
                    Finish(DialogResult.OK);
                    return;
                case TpuPadSurface.CmdCancel:
                    Finish(DialogResult.Cancel);
                    return;
                case TpuPadSurface.CmdBack:
                    if (!ClearMarked() && _caret > 0)
                    {
                        _buffer = _buffer.Remove(_caret - 1, 1);
                        _caret--;
                    }
                    break;
                case TpuPadSurface.CmdDelete:
                    if (!ClearMarked() && _caret < _buffer.Length)
                    {
                        _buffer = _buffer.Remove(_caret, 1);
                    }
                    break;
                case TpuPadSurface.CmdLeft:
                    _caret = _marked ? 0 : System.Math.Max(0, _caret - 1);
                    break;
                case TpuPadSurface.CmdRight:
                    _caret = _marked ? _buffer.Length : System.Math.Min(_buffer.Length, _caret + 1);
                    break;
                case TpuPadSurface.CmdHome:
                    _caret = 0;
                    break;
                case TpuPadSurface.CmdEnd:
                    _caret = _buffer.Length;
                    break;
                default:
                    if (OnSpecialCommand(command))
                    {
                        UpdateSurface();
                        return;
                    }
                    if (command.Length != 1 || !AcceptChar(command[0]))
                    {
                        return;
                    }
                    ClearMarked();
                    _buffer = _buffer.Insert(_caret, command);
                    _caret++;
                    break;
            }
            _marked = false;
            _surface.SetInfo(DefaultInfo(), false);
            UpdateSurface();
        }

        /// <summary>Empties marked text (the next key replaces it); false when nothing was marked.</summary>
        private bool ClearMarked()
        {
            if (!_marked)
            {
                return false;
            }
            _buffer = string.Empty;
            _caret = 0;
            return true;
        }

        private void UpdateSurface()
        {
            _surface.Marked = _marked;
            _surface.Display = _buffer;
            _surface.Caret = _caret;
        }

        /// <summary>Adds a row of equally wide keys.</summary>
        protected void AddKeyRow(int left, int top, int width, int height, int gap, params string[] labelsAndCommands)
        {
            int count = labelsAndCommands.Length / 2;
            int keyWidth = (width - gap * (count - 1)) / count;
            for (int i = 0; i < count; i++)
            {
                Rectangle r = new Rectangle(left + i * (keyWidth + gap), top, keyWidth, height);
                _surface.PadKeys.Add(new TpuPadKey(r, labelsAndCommands[2 * i], labelsAndCommands[2 * i + 1]));
            }
        }
    }
}
