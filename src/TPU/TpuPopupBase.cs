using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// A popup shown over a window (or another popup) at its own size. It closes with TpuFinishPopup
    /// (or TpuFinishWindow, or the Cancel key); its owner then gets TpuPopupFinished.
    /// </summary>
    public class TpuPopupBase : TpuGuiBase
    {
        private TpuGuiBase m_Owner;
        private bool m_Shown;
        private DialogResult m_DialogResult = DialogResult.None;
        private BorderFrame m_BorderFrame;
        private bool m_Finished;

        public TpuPopupBase()
        {
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        /// <summary>The window or popup that showed this popup.</summary>
        public TpuGuiBase Owner
        {
            get { return m_Owner; }
            internal set { m_Owner = value; }
        }

        /// <summary>True while the popup is shown.</summary>
        public bool IsShown
        {
            get { return m_Shown; }
            internal set { m_Shown = value; }
        }

        /// <summary>The result of the popup; None until it is set.</summary>
        public DialogResult DialogResult
        {
            get { return m_DialogResult; }
            set { m_DialogResult = value; }
        }

        /// <summary>The frame drawn around the popup.</summary>
        public BorderFrame BorderFrame
        {
            get { return m_BorderFrame; }
            set { m_BorderFrame = value; }
        }

        /// <summary>Closes the popup and tells its owner (any thread).</summary>
        public void TpuFinishPopup()
        {
            App?.FinishPopup(this);
        }

        /// <summary>True once Finish has closed this showing of the popup.</summary>
        protected bool Finished
        {
            get { return m_Finished; }
        }

        /// <summary>Starts a showing: no result yet, and Finish may close the popup again.</summary>
        protected void StartShowing()
        {
            m_Finished = false;
            m_DialogResult = DialogResult.None;
        }

        /// <summary>Sets the result and closes the popup, once per showing.</summary>
        protected void Finish(DialogResult result)
        {
            if (m_Finished)
            {
                return;
            }
            m_Finished = true;
            m_DialogResult = result;
            TpuFinishPopup();
        }

        /// <summary>Closes the popup (same as TpuFinishPopup).</summary>
        public override void TpuFinishWindow()
        {
            TpuFinishPopup();
        }

        /// <summary>Base key handling: Cancel closes the popup.</summary>
        protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (tpuKey != null && tpuKey.KeyData == enumKeys.Cancel)
            {
                if (m_DialogResult == DialogResult.None)
                {
                    m_DialogResult = DialogResult.Cancel;
                }
                TpuFinishPopup();
                return true;
            }
            return base.OnTpuKeyDown(tpuKey);
        }
    }
}
