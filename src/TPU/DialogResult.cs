/*
 * Wraps a Windows Forms dialog result in a value type whose equality compares only that wrapped
 * value. The implicit conversion lets a Windows Forms result be assigned or compared wherever this
 * type is expected, and the five static fields name the common results. Equals also accepts a
 * boxed Windows Forms result, so both kinds compare equal for the same value.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Result of a pendant window or popup. A struct rather than an enum so that it converts from
    /// System.Windows.Forms.DialogResult and compares with it.
    /// </summary>
    public struct DialogResult : IEquatable<DialogResult>
    {
        /// <summary>
        /// A default instance of this struct holds 0, which is Windows Forms None, so it equals
        /// DialogResult.None.
        /// </summary>
        private readonly System.Windows.Forms.DialogResult m_Value;

        public static readonly DialogResult None = new DialogResult(System.Windows.Forms.DialogResult.None);
        public static readonly DialogResult OK = new DialogResult(System.Windows.Forms.DialogResult.OK);
        public static readonly DialogResult Cancel = new DialogResult(System.Windows.Forms.DialogResult.Cancel);
        public static readonly DialogResult Yes = new DialogResult(System.Windows.Forms.DialogResult.Yes);
        public static readonly DialogResult No = new DialogResult(System.Windows.Forms.DialogResult.No);

        public DialogResult(System.Windows.Forms.DialogResult value)
        {
            m_Value = value;
        }

        public static implicit operator DialogResult(System.Windows.Forms.DialogResult result)
        {
            return new DialogResult(result);
        }

        public static bool operator ==(DialogResult a, DialogResult b)
        {
            return a.m_Value == b.m_Value;
        }

        public static bool operator !=(DialogResult a, DialogResult b)
        {
            return a.m_Value != b.m_Value;
        }

        public bool Equals(DialogResult other)
        {
            return m_Value == other.m_Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is DialogResult)
            {
                return Equals((DialogResult)obj);
            }
            if (obj is System.Windows.Forms.DialogResult)
            {
                // For example, OK.Equals((object)System.Windows.Forms.DialogResult.OK) is true.
                return m_Value == (System.Windows.Forms.DialogResult)obj;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The enum's integer value is used as the hash, which keeps equal results hashing
            // alike.
            return (int)m_Value;
        }
    }
}
