/*
 * Pairs a display name with a TCP calibration mode for list display. The name is what is shown,
 * while equality and ordering are based on the mode alone.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TcpCalibrationItem : IComparable
    {
        internal TcpCalibrationMode m_Mode;
        public TcpCalibrationMode Mode { get { return m_Mode; } }

        string m_Name;

        public TcpCalibrationItem(string name, TcpCalibrationMode mode)
        {
            try
            {
                m_Name = name;
                m_Mode = mode;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public override string ToString()
        {
            return Name;
        }
         
        /// <summary>
        /// An item counts as equal to a TcpCalibrationMode value matching its mode; any other
        /// object, including another TcpCalibrationItem, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TcpCalibrationMode))
            {
                return false;
            }

            return ((TcpCalibrationMode)obj).Equals(m_Mode);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        int IComparable.CompareTo(object obj)
        {
            // Anything that is not a TcpCalibrationMode sorts after this item; a mode is compared
            // with the item's mode.
            if (!(obj is TcpCalibrationMode))
            {
                return -1;
            }

            return m_Mode.CompareTo((TcpCalibrationMode)obj);
        }
    }
}
