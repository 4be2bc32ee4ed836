using System;

namespace DRAVEVIO.Robotics.Paint.Math
{
    /// <summary>
    /// A mutable three-dimensional vector (a position in mm or a direction). It is a class, because
    /// callers keep one instance and update it in place with Set / SetFrom.
    /// </summary>
    public class Vector
    {
        private double m_X;
        private double m_Y;
        private double m_Z;

        /// <summary>The zero vector.</summary>
        public Vector()
        {
        }

        public Vector(double x, double y, double z)
        {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }

        /// <summary>A copy of another vector (null gives the zero vector).</summary>
        public Vector(Vector vector)
        {
            if (vector != null)
            {
                m_X = vector.m_X;
                m_Y = vector.m_Y;
                m_Z = vector.m_Z;
            }
        }

        public double X
        {
            get { return m_X; }
        }

        public double Y
        {
            get { return m_Y; }
        }

        public double Z
        {
            get { return m_Z; }
        }

        /// <summary>The Euclidean length.</summary>
        public double Length
        {
            get { return System.Math.Sqrt(m_X * m_X + m_Y * m_Y + m_Z * m_Z); }
        }

        public void Set(double x, double y, double z)
        {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }

        /// <summary>Copies the components of another vector into this instance.</summary>
        public void SetFrom(Vector vector)
        {
            if (vector == null)
            {
                throw new ArgumentNullException("vector");
            }
            m_X = vector.m_X;
            m_Y = vector.m_Y;
            m_Z = vector.m_Z;
        }

        public double Dot(Vector other)
        {
            return m_X * other.m_X + m_Y * other.m_Y + m_Z * other.m_Z;
        }

        public Vector Cross(Vector other)
        {
            return new Vector(
                m_Y * other.m_Z - m_Z * other.m_Y,
                m_Z * other.m_X - m_X * other.m_Z,
                m_X * other.m_Y - m_Y * other.m_X);
        }

        /// <summary>A new vector of length 1 in the same direction; the zero vector stays zero.</summary>
        public Vector Normalized()
        {
            double length = Length;
            if (length == 0.0)
            {
                return new Vector();
            }
            return new Vector(m_X / length, m_Y / length, m_Z / length);
        }

        /// <summary>Distance between the points this and other.</summary>
        public double DistanceTo(Vector other)
        {
            return (this - other).Length;
        }

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.m_X + b.m_X, a.m_Y + b.m_Y, a.m_Z + b.m_Z);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.m_X - b.m_X, a.m_Y - b.m_Y, a.m_Z - b.m_Z);
        }

        public static Vector operator -(Vector a)
        {
            return new Vector(-a.m_X, -a.m_Y, -a.m_Z);
        }

        public static Vector operator *(Vector a, double s)
        {
            return new Vector(a.m_X * s, a.m_Y * s, a.m_Z * s);
        }

        public static Vector operator /(Vector a, double s)
        {
            return new Vector(a.m_X / s, a.m_Y / s, a.m_Z / s);
        }

        /// <summary>"[x,y,z]" with one decimal (mm).</summary>
        public override string ToString()
        {
            return ToString(1);
        }

        /// <summary>"[x,y,z]" with the given number of decimals, invariant culture, no signed zero.</summary>
        public string ToString(int decimals)
        {
            return "[" + Format(m_X, decimals) + "," + Format(m_Y, decimals) + "," + Format(m_Z, decimals) + "]";
        }

        /// <summary>One number with a fixed count of decimals (as Convert.ToString).</summary>
        internal static string Format(double value, int decimals)
        {
            return Convert.Convert.ToString(value, decimals);
        }
    }
}
