using System;

namespace DRAVEVIO.Robotics.Paint.Math
{
    /// <summary>
    /// A homogeneous transform (a frame or pose): Translation (mm) and Rotation. A point p given
    /// in this frame is Rotation * p + Translation in the frame it is given in. The Translation and
    /// Rotation instances belong to the transformation and are updated in place by SetFrom.
    /// </summary>
    public class Transformation
    {
        private readonly Vector m_Translation;
        private readonly Rotation m_Rotation;

        /// <summary>The identity: no translation, no rotation.</summary>
        public Transformation()
        {
            m_Translation = new Vector();
            m_Rotation = new Rotation();
        }

        /// <summary>A transformation holding copies of the translation and rotation (null counts as zero / none).</summary>
        public Transformation(Vector translation, Rotation rotation)
        {
            m_Translation = new Vector(translation);
            m_Rotation = new Rotation(rotation);
        }

        /// <summary>
        /// As (translation, rotation), with the translation multiplied by scale (1 keeps it as it
        /// is; 0.001 turns mm into m).
        /// </summary>
        public Transformation(Vector translation, Rotation rotation, double scale)
            : this(translation, rotation)
        {
            m_Translation.Set(m_Translation.X * scale, m_Translation.Y * scale, m_Translation.Z * scale);
        }

        /// <summary>A copy of another transformation (null gives the identity).</summary>
        public Transformation(Transformation transformation)
            : this(transformation == null ? null : transformation.m_Translation,
                   transformation == null ? null : transformation.m_Rotation)
        {
        }

        public Vector Translation
        {
            get { return m_Translation; }
        }

        public Rotation Rotation
        {
            get { return m_Rotation; }
        }

        /// <summary>Copies translation and rotation of another transformation into this instance.</summary>
        public void SetFrom(Transformation transformation)
        {
            if (transformation == null)
            {
                throw new ArgumentNullException("transformation");
            }
            m_Translation.SetFrom(transformation.m_Translation);
            m_Rotation.SetFrom(transformation.m_Rotation);
        }

        /// <summary>
        /// The chained transform a * b: b given in frame a. (a * b).TransformPoint(p) ==
        /// a.TransformPoint(b.TransformPoint(p)).
        /// </summary>
        public static Transformation operator *(Transformation a, Transformation b)
        {
            return new Transformation(a.TransformPoint(b.m_Translation), a.m_Rotation * b.m_Rotation);
        }

        /// <summary>The inverse transform: Inverse() * this is the identity.</summary>
        public Transformation Inverse()
        {
            Rotation inverse = m_Rotation.Inverse();
            return new Transformation(-(inverse.Rotate(m_Translation)), inverse);
        }

        /// <summary>A point given in this frame, expressed in the outer frame: Rotation * p + Translation.</summary>
        public Vector TransformPoint(Vector point)
        {
            return m_Rotation.Rotate(point) + m_Translation;
        }

        /// <summary>"[[x,y,z],[q1,q2,q3,q4]]": translation with one decimal, rotation with six.</summary>
        public override string ToString()
        {
            return "[" + m_Translation.ToString(1) + "," + m_Rotation.ToString(6) + "]";
        }
    }
}
