using System;

namespace DRAVEVIO.Robotics.Paint.Math
{
    /// <summary>
    /// An orientation as a quaternion q1 + q2 i + q3 j + q4 k (q1 is the scalar part, as in the RAPID
    /// orient type). The four values are kept as given; the maths normalises them where it needs a
    /// unit quaternion. A zero quaternion counts as no rotation.
    /// </summary>
    public class Rotation
    {
        private double m_Q1;
        private double m_Q2;
        private double m_Q3;
        private double m_Q4;

        /// <summary>No rotation (1, 0, 0, 0).</summary>
        public Rotation()
        {
            m_Q1 = 1.0;
        }

        public Rotation(double q1, double q2, double q3, double q4)
        {
            Set(q1, q2, q3, q4);
        }

        /// <summary>A copy of another rotation (null gives no rotation).</summary>
        public Rotation(Rotation rotation)
        {
            if (rotation == null)
            {
                m_Q1 = 1.0;
            }
            else
            {
                SetFrom(rotation);
            }
        }

        public double Q1
        {
            get { return m_Q1; }
        }

        public double Q2
        {
            get { return m_Q2; }
        }

        public double Q3
        {
            get { return m_Q3; }
        }

        public double Q4
        {
            get { return m_Q4; }
        }

        public void Set(double q1, double q2, double q3, double q4)
        {
            m_Q1 = q1;
            m_Q2 = q2;
            m_Q3 = q3;
            m_Q4 = q4;
        }

        /// <summary>Copies another rotation into this instance.</summary>
        public void SetFrom(Rotation rotation)
        {
            if (rotation == null)
            {
                throw new ArgumentNullException("rotation");
            }
            Set(rotation.m_Q1, rotation.m_Q2, rotation.m_Q3, rotation.m_Q4);
        }

        public void Get(out double q1, out double q2, out double q3, out double q4)
        {
            q1 = m_Q1;
            q2 = m_Q2;
            q3 = m_Q3;
            q4 = m_Q4;
        }

        /// <summary>The quaternion's norm (1 for a proper orientation).</summary>
        public double Norm
        {
            get { return System.Math.Sqrt(m_Q1 * m_Q1 + m_Q2 * m_Q2 + m_Q3 * m_Q3 + m_Q4 * m_Q4); }
        }

        /// <summary>Scales the quaternion to norm 1 in place (a zero quaternion becomes 1, 0, 0, 0).</summary>
        public void Normalize()
        {
            double n = Norm;
            if (n == 0.0 || double.IsNaN(n))
            {
                Set(1.0, 0.0, 0.0, 0.0);
            }
            else
            {
                Set(m_Q1 / n, m_Q2 / n, m_Q3 / n, m_Q4 / n);
            }
        }

        /// <summary>A normalised copy.</summary>
        public Rotation Normalized()
        {
            Rotation r = new Rotation(this);
            r.Normalize();
            return r;
        }

        /// <summary>The inverse rotation (the conjugate of the normalised quaternion).</summary>
        public Rotation Inverse()
        {
            Rotation r = Normalized();
            return new Rotation(r.m_Q1, -r.m_Q2, -r.m_Q3, -r.m_Q4);
        }

        /// <summary>
        /// The rotation "first b, then a" (a * b), as when frames are chained: the orientation of a
        /// frame b given in a frame with orientation a.
        /// </summary>
        public static Rotation operator *(Rotation a, Rotation b)
        {
            Rotation p = a.Normalized();
            Rotation q = b.Normalized();
            Rotation r = new Rotation(
                p.m_Q1 * q.m_Q1 - p.m_Q2 * q.m_Q2 - p.m_Q3 * q.m_Q3 - p.m_Q4 * q.m_Q4,
                p.m_Q1 * q.m_Q2 + p.m_Q2 * q.m_Q1 + p.m_Q3 * q.m_Q4 - p.m_Q4 * q.m_Q3,
                p.m_Q1 * q.m_Q3 - p.m_Q2 * q.m_Q4 + p.m_Q3 * q.m_Q1 + p.m_Q4 * q.m_Q2,
                p.m_Q1 * q.m_Q4 + p.m_Q2 * q.m_Q3 - p.m_Q3 * q.m_Q2 + p.m_Q4 * q.m_Q1);
            r.Normalize();
            return r;
        }

        /// <summary>The vector v turned by this rotation.</summary>
        public Vector Rotate(Vector v)
        {
            double[,] m = ToMatrix();
            return new Vector(
                m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        /// <summary>
        /// The 3x3 rotation matrix [row, column]; its columns are the rotated x, y and z axes.
        /// </summary>
        public double[,] ToMatrix()
        {
            Rotation n = Normalized();
            double w = n.m_Q1;
            double x = n.m_Q2;
            double y = n.m_Q3;
            double z = n.m_Q4;
            double[,] m = new double[3, 3];
            m[0, 0] = 1.0 - 2.0 * (y * y + z * z);
            m[0, 1] = 2.0 * (x * y - w * z);
            m[0, 2] = 2.0 * (x * z + w * y);
            m[1, 0] = 2.0 * (x * y + w * z);
            m[1, 1] = 1.0 - 2.0 * (x * x + z * z);
            m[1, 2] = 2.0 * (y * z - w * x);
            m[2, 0] = 2.0 * (x * z - w * y);
            m[2, 1] = 2.0 * (y * z + w * x);
            m[2, 2] = 1.0 - 2.0 * (x * x + y * y);
            return m;
        }

        /// <summary>
        /// The rotation of an orthonormal 3x3 matrix [row, column] (Shepperd's method). The result
        /// has q1 >= 0.
        /// </summary>
        public static Rotation FromMatrix(double[,] m)
        {
            double trace = m[0, 0] + m[1, 1] + m[2, 2];
            double w;
            double x;
            double y;
            double z;
            if (trace > m[0, 0] && trace > m[1, 1] && trace > m[2, 2])
            {
                double s = System.Math.Sqrt(1.0 + trace) * 2.0;
                w = 0.25 * s;
                x = (m[2, 1] - m[1, 2]) / s;
                y = (m[0, 2] - m[2, 0]) / s;
                z = (m[1, 0] - m[0, 1]) / s;
            }
            else if (m[0, 0] >= m[1, 1] && m[0, 0] >= m[2, 2])
            {
                double s = System.Math.Sqrt(System.Math.Max(0.0, 1.0 + m[0, 0] - m[1, 1] - m[2, 2])) * 2.0;
                w = (m[2, 1] - m[1, 2]) / s;
                x = 0.25 * s;
                y = (m[0, 1] + m[1, 0]) / s;
                z = (m[0, 2] + m[2, 0]) / s;
            }
            else if (m[1, 1] >= m[2, 2])
            {
                double s = System.Math.Sqrt(System.Math.Max(0.0, 1.0 + m[1, 1] - m[0, 0] - m[2, 2])) * 2.0;
                w = (m[0, 2] - m[2, 0]) / s;
                x = (m[0, 1] + m[1, 0]) / s;
                y = 0.25 * s;
                z = (m[1, 2] + m[2, 1]) / s;
            }
            else
            {
                double s = System.Math.Sqrt(System.Math.Max(0.0, 1.0 + m[2, 2] - m[0, 0] - m[1, 1])) * 2.0;
                w = (m[1, 0] - m[0, 1]) / s;
                x = (m[0, 2] + m[2, 0]) / s;
                y = (m[1, 2] + m[2, 1]) / s;
                z = 0.25 * s;
            }
            if (w < 0.0)
            {
                w = -w;
                x = -x;
                y = -y;
                z = -z;
            }
            Rotation r = new Rotation(w, x, y, z);
            r.Normalize();
            return r;
        }

        /// <summary>
        /// The rotation whose x, y and z axes are the given directions. x is taken as given, y is
        /// made perpendicular to it, and z = x cross y; so only x and the plane of x and y count.
        /// </summary>
        public static Rotation FromAxes(Vector xAxis, Vector yAxis)
        {
            Vector x = xAxis.Normalized();
            Vector y = (yAxis - x * x.Dot(yAxis)).Normalized();
            Vector z = x.Cross(y);
            double[,] m = { { x.X, y.X, z.X }, { x.Y, y.Y, z.Y }, { x.Z, y.Z, z.Z } };
            return FromMatrix(m);
        }

        /// <summary>
        /// The rotation from Euler angles in radians, ZYX convention: first rx about x, then ry about
        /// y, then rz about z (all about the fixed axes), i.e. R = Rz(rz) * Ry(ry) * Rx(rx).
        /// </summary>
        public static Rotation FromEulerAngles(double rx, double ry, double rz)
        {
            Rotation qx = new Rotation(System.Math.Cos(rx / 2.0), System.Math.Sin(rx / 2.0), 0.0, 0.0);
            Rotation qy = new Rotation(System.Math.Cos(ry / 2.0), 0.0, System.Math.Sin(ry / 2.0), 0.0);
            Rotation qz = new Rotation(System.Math.Cos(rz / 2.0), 0.0, 0.0, System.Math.Sin(rz / 2.0));
            Rotation r = qz * qy * qx;
            if (r.m_Q1 < 0.0)
            {
                r.Set(-r.m_Q1, -r.m_Q2, -r.m_Q3, -r.m_Q4);
            }
            return r;
        }

        /// <summary>
        /// The Euler angles in radians (ZYX convention, see FromEulerAngles): ry is in
        /// [-pi/2, pi/2], rx and rz in [-pi, pi]. At ry = +-pi/2 rx is 0 and rz takes the whole turn
        /// about the vertical.
        /// </summary>
        public void ToEulerAgles(out double rx, out double ry, out double rz)
        {
            double[,] m = ToMatrix();
            double cy = System.Math.Sqrt(m[0, 0] * m[0, 0] + m[1, 0] * m[1, 0]);
            ry = System.Math.Atan2(-m[2, 0], cy);
            if (cy > 1e-9)
            {
                rx = System.Math.Atan2(m[2, 1], m[2, 2]);
                rz = System.Math.Atan2(m[1, 0], m[0, 0]);
            }
            else
            {
                rx = 0.0;
                rz = System.Math.Atan2(-m[0, 1], m[1, 1]);
            }
        }

        /// <summary>The angle in radians (0..pi) of the rotation that turns this one into other.</summary>
        public double AngleTo(Rotation other)
        {
            Rotation a = Normalized();
            Rotation b = other.Normalized();
            double dot = System.Math.Abs(a.m_Q1 * b.m_Q1 + a.m_Q2 * b.m_Q2 + a.m_Q3 * b.m_Q3 + a.m_Q4 * b.m_Q4);
            return 2.0 * System.Math.Acos(System.Math.Min(1.0, dot));
        }

        /// <summary>"[q1,q2,q3,q4]" with six decimals.</summary>
        public override string ToString()
        {
            return ToString(6);
        }

        /// <summary>"[q1,q2,q3,q4]" with the given number of decimals.</summary>
        public string ToString(int decimals)
        {
            return "[" + Vector.Format(m_Q1, decimals) + "," + Vector.Format(m_Q2, decimals) + ","
                + Vector.Format(m_Q3, decimals) + "," + Vector.Format(m_Q4, decimals) + "]";
        }
    }
}
