// Part of the stand-in for the robot controller (a device): in-memory tool and work-object calibrations for the pendant screens.
using System;
using DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>How a tool centre point (TCP) is taught; names the number of taught robot positions.</summary>
    public enum TcpCalibrationMode
    {
        /// <summary>Three flange poses with the tool tip on one fixed point: the TCP position only.</summary>
        ThreePoint,
        /// <summary>The three points plus an elongator point Z: TCP position and the tool's z direction.</summary>
        FourPoint,
        /// <summary>The three points plus elongator points X and Z: TCP position and full tool orientation.</summary>
        FivePoint,
    }

    /// <summary>Calibrations computed from taught positions.</summary>
    public partial class Task
    {
        // Smallest eigenvalue of the TCP normal matrix below which the flange orientations are
        // too alike to fix the TCP (about 0.2 degrees of spread about the weakest axis).
        private const double MinOrientationSpread = 1e-5;

        // Shortest distance (mm) that counts as a direction between two taught points.
        private const double MinPointDistance = 0.1;

        /// <summary>
        /// Teaches a TCP. All poses are flange poses (tool0) in world. What the modes mean here is
        /// taken from the tool-definition screen, which calls this in one or two stages:
        /// - ThreePoint: points = three (or more) flange poses, each with the tool tip on the same
        ///   fixed point in different orientations. The TCP t is the least-squares solution that
        ///   makes R_i * t + p_i the same point for all poses. tcp = [t, no rotation]; e1, e2, e3 =
        ///   min, max and mean distance (mm) of the R_i * t + p_i from their mean.
        /// - FourPoint / FivePoint (second stage): points[0] = the TCP from the first stage (only
        ///   its translation is used), points[1] = the pose of base point 3 (tip on the fixed
        ///   point), then the elongator poses: FourPoint [Z], FivePoint [X, Z]. An elongator pose
        ///   keeps the orientation of point 3 and is moved back along the wanted tool axis, so that
        ///   the fixed point lies on the positive extension of that axis: the axis is the direction
        ///   from the TCP at the elongator pose to the fixed point. FourPoint keeps the tool's x axis
        ///   as close to the flange's x axis as z allows; FivePoint takes z as taught and makes x
        ///   perpendicular to it. tcp = [t, tool orientation in the flange]; e1, e2, e3 = min, max
        ///   and mean shift (mm) of the TCP caused by orientation changes between point 3 and the
        ///   elongator poses (0 when the orientation was kept).
        /// Returns 0x48000 on success; otherwise tcp is null and the code tells why (invalid
        /// arguments, or poses that fix no TCP: orientations too alike, elongator too close, X and
        /// Z elongator directions parallel).
        /// </summary>
        public uint CalibrateTCP(TcpCalibrationMode mode, Transformation[] points, out Transformation tcp, out double e1, out double e2, out double e3)
        {
            tcp = null;
            e1 = 0.0;
            e2 = 0.0;
            e3 = 0.0;
            if (points == null)
            {
                return RapidCodes.InvalidArgument;
            }
            foreach (Transformation point in points)
            {
                if (point == null)
                {
                    return RapidCodes.InvalidArgument;
                }
            }
            switch (mode)
            {
                case TcpCalibrationMode.ThreePoint:
                    return CalibrateTcpPosition(points, out tcp, out e1, out e2, out e3);
                case TcpCalibrationMode.FourPoint:
                    if (points.Length != 3)
                    {
                        return RapidCodes.InvalidArgument;
                    }
                    return CalibrateTcpOrientation(points[0].Translation, points[1], null, points[2], out tcp, out e1, out e2, out e3);
                case TcpCalibrationMode.FivePoint:
                    if (points.Length != 4)
                    {
                        return RapidCodes.InvalidArgument;
                    }
                    return CalibrateTcpOrientation(points[0].Translation, points[1], points[2], points[3], out tcp, out e1, out e2, out e3);
                default:
                    return RapidCodes.InvalidArgument;
            }
        }

        /// <summary>
        /// A user frame from three TCP positions in world (only their translations count):
        /// points[0] = X1, points[1] = X2, points[2] = Y1. The x axis runs from X1 towards X2, the
        /// origin is the foot of the perpendicular from Y1 on the line X1-X2, the y axis points from
        /// there to Y1 and z = x cross y. Returns 0x48000, or a failure code and a null frame when
        /// X1 and X2 coincide or Y1 lies on their line.
        /// </summary>
        public uint CalibrateFrame(Transformation[] points, out Transformation frame)
        {
            return FrameFromPoints(points, out frame);
        }

        /// <summary>
        /// An object frame in a user frame: the frame of the three world points X1, X2, Y1 (as in
        /// CalibrateFrame) expressed in userFrame (null counts as the world frame). Returns 0x48000,
        /// or a failure code and a null objectFrame.
        /// </summary>
        public uint CalibrateObjectInFrame(Transformation userFrame, Transformation[] points, out Transformation objectFrame)
        {
            objectFrame = null;
            Transformation worldFrame;
            uint result = FrameFromPoints(points, out worldFrame);
            if (result != RapidCodes.Success)
            {
                return result;
            }
            Transformation user = userFrame ?? new Transformation();
            objectFrame = user.Inverse() * worldFrame;
            return RapidCodes.Success;
        }

        private static uint FrameFromPoints(Transformation[] points, out Transformation frame)
        {
            frame = null;
            if (points == null || points.Length != 3 || points[0] == null || points[1] == null || points[2] == null)
            {
                return RapidCodes.InvalidArgument;
            }
            Vector x1 = points[0].Translation;
            Vector x2 = points[1].Translation;
            Vector y1 = points[2].Translation;
            Vector xLine = x2 - x1;
            if (xLine.Length < MinPointDistance)
            {
                return RapidCodes.Failure;
            }
            Vector xAxis = xLine.Normalized();
            Vector origin = x1 + xAxis * xAxis.Dot(y1 - x1);
            Vector yLine = y1 - origin;
            if (yLine.Length < MinPointDistance)
            {
                return RapidCodes.Failure;
            }
            frame = new Transformation(origin, Rotation.FromAxes(xAxis, yLine));
            return RapidCodes.Success;
        }

        private static uint CalibrateTcpPosition(Transformation[] points, out Transformation tcp, out double e1, out double e2, out double e3)
        {
            tcp = null;
            e1 = 0.0;
            e2 = 0.0;
            e3 = 0.0;
            int n = points.Length;
            if (n < 3)
            {
                return RapidCodes.InvalidArgument;
            }

            // With c the fixed point, R_i * t + p_i = c for all i. c is the mean of the R_i * t + p_i,
            // so t minimises sum |(R_i - Rm) t + (p_i - pm)|^2 (Rm, pm: means), whose normal
            // equations are A t = b with A = sum (R_i - Rm)^T (R_i - Rm), b = -sum (R_i - Rm)^T (p_i - pm).
            double[][,] r = new double[n][,];
            double[,] rMean = new double[3, 3];
            double[] pMean = new double[3];
            for (int i = 0; i < n; i++)
            {
                r[i] = points[i].Rotation.ToMatrix();
                Vector p = points[i].Translation;
                pMean[0] += p.X / n;
                pMean[1] += p.Y / n;
                pMean[2] += p.Z / n;
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        rMean[row, col] += r[i][row, col] / n;
                    }
                }
            }
            double[,] a = new double[3, 3];
            double[] b = new double[3];
            for (int i = 0; i < n; i++)
            {
                Vector p = points[i].Translation;
                double[] dp = new double[] { p.X - pMean[0], p.Y - pMean[1], p.Z - pMean[2] };
                double[,] d = new double[3, 3];
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        d[row, col] = r[i][row, col] - rMean[row, col];
                    }
                }
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            a[row, col] += d[k, row] * d[k, col];
                        }
                    }
                    for (int k = 0; k < 3; k++)
                    {
                        b[row] -= d[k, row] * dp[k];
                    }
                }
            }

            double[] eigenvalues;
            double[,] eigenvectors;
            SymmetricEigen(a, out eigenvalues, out eigenvectors);
            double smallest = System.Math.Min(eigenvalues[0], System.Math.Min(eigenvalues[1], eigenvalues[2]));
            if (!(smallest > MinOrientationSpread))
            {
                // The orientations turn about (nearly) one axis, or not at all: the TCP's position
                // along that axis is not fixed by the poses.
                return RapidCodes.Failure;
            }

            // t = V diag(1/lambda) V^T b
            double[] t = new double[3];
            for (int k = 0; k < 3; k++)
            {
                double projection = 0.0;
                for (int row = 0; row < 3; row++)
                {
                    projection += eigenvectors[row, k] * b[row];
                }
                projection /= eigenvalues[k];
                for (int row = 0; row < 3; row++)
                {
                    t[row] += eigenvectors[row, k] * projection;
                }
            }
            Vector tool = new Vector(t[0], t[1], t[2]);

            Vector[] tips = new Vector[n];
            Vector mean = new Vector();
            for (int i = 0; i < n; i++)
            {
                tips[i] = points[i].TransformPoint(tool);
                mean = mean + tips[i] / n;
            }
            ErrorFigures(tips, mean, out e1, out e2, out e3);
            tcp = new Transformation(tool, new Rotation());
            return RapidCodes.Success;
        }

        private static uint CalibrateTcpOrientation(Vector tool, Transformation point3, Transformation elongatorX, Transformation elongatorZ,
            out Transformation tcp, out double e1, out double e2, out double e3)
        {
            tcp = null;
            e1 = 0.0;
            e2 = 0.0;
            e3 = 0.0;
            Vector fixedPoint = point3.TransformPoint(tool);

            Vector zAxis = ElongatorAxis(tool, fixedPoint, elongatorZ);
            if (zAxis == null)
            {
                return RapidCodes.Failure;
            }
            Vector xAxis;
            if (elongatorX != null)
            {
                Vector xTaught = ElongatorAxis(tool, fixedPoint, elongatorX);
                if (xTaught == null)
                {
                    return RapidCodes.Failure;
                }
                xAxis = xTaught - zAxis * zAxis.Dot(xTaught);
                if (xAxis.Length < 0.1)
                {
                    // X and Z were taught (nearly) in the same direction.
                    return RapidCodes.Failure;
                }
                xAxis = xAxis.Normalized();
            }
            else if (System.Math.Abs(zAxis.X) < 0.9)
            {
                Vector flangeX = new Vector(1.0, 0.0, 0.0);
                xAxis = (flangeX - zAxis * zAxis.Dot(flangeX)).Normalized();
            }
            else
            {
                Vector flangeY = new Vector(0.0, 1.0, 0.0);
                Vector yAxis = (flangeY - zAxis * zAxis.Dot(flangeY)).Normalized();
                xAxis = yAxis.Cross(zAxis);
            }
            Rotation orientation = Rotation.FromAxes(xAxis, zAxis.Cross(xAxis));

            // The elongator poses should keep point 3's orientation; the TCP shift that a change
            // of orientation causes is what the taught axes may be off by.
            Vector reference = point3.Rotation.Rotate(tool);
            Transformation[] elongators = elongatorX != null
                ? new Transformation[] { elongatorX, elongatorZ }
                : new Transformation[] { elongatorZ };
            Vector[] shifts = new Vector[elongators.Length];
            for (int i = 0; i < elongators.Length; i++)
            {
                shifts[i] = elongators[i].Rotation.Rotate(tool);
            }
            ErrorFigures(shifts, reference, out e1, out e2, out e3);

            tcp = new Transformation(tool, orientation);
            return RapidCodes.Success;
        }

        /// <summary>
        /// The tool axis, in the flange frame, that an elongator pose teaches: the unit direction
        /// from the TCP at that pose to the fixed point. Null when the two are too close.
        /// </summary>
        private static Vector ElongatorAxis(Vector tool, Vector fixedPoint, Transformation elongator)
        {
            Vector tip = elongator.TransformPoint(tool);
            Vector world = fixedPoint - tip;
            if (world.Length < MinPointDistance)
            {
                return null;
            }
            return elongator.Rotation.Inverse().Rotate(world).Normalized();
        }

        /// <summary>Min, max and mean distance of the points from centre.</summary>
        private static void ErrorFigures(Vector[] points, Vector centre, out double min, out double max, out double mean)
        {
            min = double.MaxValue;
            max = 0.0;
            mean = 0.0;
            foreach (Vector point in points)
            {
                double distance = point.DistanceTo(centre);
                min = System.Math.Min(min, distance);
                max = System.Math.Max(max, distance);
                mean += distance / points.Length;
            }
            if (points.Length == 0)
            {
                min = 0.0;
            }
        }

        /// <summary>
        /// Eigenvalues and eigenvectors (columns) of a symmetric 3x3 matrix by cyclic Jacobi rotations.
        /// </summary>
        private static void SymmetricEigen(double[,] matrix, out double[] values, out double[,] vectors)
        {
            double[,] a = (double[,])matrix.Clone();
            double[,] v = new double[3, 3];
            v[0, 0] = 1.0;
            v[1, 1] = 1.0;
            v[2, 2] = 1.0;
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double offDiagonal = System.Math.Abs(a[0, 1]) + System.Math.Abs(a[0, 2]) + System.Math.Abs(a[1, 2]);
                if (offDiagonal < 1e-15)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0.0)
                        {
                            continue;
                        }
                        double theta = (a[q, q] - a[p, p]) / (2.0 * a[p, q]);
                        double t = System.Math.Sign(theta) / (System.Math.Abs(theta) + System.Math.Sqrt(theta * theta + 1.0));
                        if (theta == 0.0)
                        {
                            t = 1.0;
                        }
                        double c = 1.0 / System.Math.Sqrt(t * t + 1.0);
                        double s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p];
                            double akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k];
                            double aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p];
                            double vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
                }
            }
            values = new double[] { a[0, 0], a[1, 1], a[2, 2] };
            vectors = v;
        }
    }
}
