/*
 * Replacement of Emgu CV on OpenCvSharp4: the structures, enums and vectors of Emgu.CV.Structure,
 * Emgu.CV.CvEnum and Emgu.CV.Util that the project's code calls. Enum values are OpenCV's own.
 */
using System;
using System.Drawing;
using System.Linq;
using Cv = OpenCvSharp;

namespace Emgu.CV.Structure
{
    /// <summary>
    /// A colour type of an image; its value as a scalar, channel by channel.
    /// </summary>
    public interface IColor
    {
        MCvScalar MCvScalar { get; }
    }

    public struct Bgr : IColor
    {
        public double Blue, Green, Red;
        public Bgr(double blue, double green, double red) { Blue = blue; Green = green; Red = red; }
        public MCvScalar MCvScalar => new MCvScalar(Blue, Green, Red);
    }

    public struct Gray : IColor
    {
        public double Intensity;
        public Gray(double intensity) { Intensity = intensity; }
        public MCvScalar MCvScalar => new MCvScalar(Intensity);
    }

    /// <summary>
    /// Hue runs 0-180, as OpenCV's 8-bit HSV.
    /// </summary>
    public struct Hsv : IColor
    {
        public double Hue, Satuation, Value;
        public Hsv(double hue, double satuation, double value) { Hue = hue; Satuation = satuation; Value = value; }
        public MCvScalar MCvScalar => new MCvScalar(Hue, Satuation, Value);
    }

    public struct MCvScalar
    {
        public double V0, V1, V2, V3;
        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0) { V0 = v0; V1 = v1; V2 = v2; V3 = v3; }
        internal Cv.Scalar ToScalar() => new Cv.Scalar(V0, V1, V2, V3);
    }

    public struct MCvPoint3D64f
    {
        public double X, Y, Z;
        public MCvPoint3D64f(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public struct RangeF
    {
        public float Min, Max;
        public RangeF(float min, float max) { Min = min; Max = max; }
    }

    public struct CircleF
    {
        public PointF Center;
        public float Radius;
        public CircleF(PointF center, float radius) { Center = center; Radius = radius; }
    }

    public struct LineSegment2DF
    {
        public PointF P1, P2;
        public LineSegment2DF(PointF p1, PointF p2) { P1 = p1; P2 = p2; }

        public double Length => Math.Sqrt(Math.Pow(P2.X - P1.X, 2) + Math.Pow(P2.Y - P1.Y, 2));

        /// <summary>
        /// Signed angle in degrees, -180 to 180, from this line's direction to the other line's.
        /// </summary>
        public double GetExteriorAngleDegree(LineSegment2DF otherLine)
        {
            double angle = (Math.Atan2(otherLine.P2.Y - otherLine.P1.Y, otherLine.P2.X - otherLine.P1.X)
                - Math.Atan2(P2.Y - P1.Y, P2.X - P1.X)) * 180 / Math.PI;
            return angle > 180 ? angle - 360 : angle <= -180 ? angle + 360 : angle;
        }
    }

    public struct Triangle2DF
    {
        public PointF V0, V1, V2;
        public Triangle2DF(PointF v0, PointF v1, PointF v2) { V0 = v0; V1 = v1; V2 = v2; }
        public PointF Centeroid => new PointF((V0.X + V1.X + V2.X) / 3, (V0.Y + V1.Y + V2.Y) / 3);
    }
}

namespace Emgu.CV.CvEnum
{
    /// <summary>
    /// Each enum holds only the members used here, with OpenCV's values; Emgu CV's DepthType,
    /// DistanceType, RetrType and ChainApproxMethod have more members.
    /// </summary>
    public enum DepthType { Cv8U = 0 }
    public enum DistanceType { L2 = 4, Hamming = 6 }
    public enum RetrType { External = 0 }
    public enum ChainApproxMethod { ChainApproxSimple = 2 }
}

namespace Emgu.CV.Util
{
    /// <summary>
    /// These vectors only hold a managed array with Size and, for points, an indexer. Emgu CV's
    /// vectors wrap native memory, are disposable and offer members such as ToArray and Push.
    /// </summary>
    public class VectorOfKeyPoint
    {
        internal Cv.KeyPoint[] KeyPoints = new Cv.KeyPoint[0];
        public int Size => KeyPoints.Length;
    }

    public class VectorOfVectorOfDMatch
    {
        internal Cv.DMatch[][] Matches = new Cv.DMatch[0][];
        public int Size => Matches.Length;
    }

    public class VectorOfPoint
    {
        internal Cv.Point[] Points;
        internal VectorOfPoint(Cv.Point[] points) { Points = points; }
        public int Size => Points.Length;
        public Point this[int index] => new Point(Points[index].X, Points[index].Y);
    }

    public class VectorOfVectorOfPoint
    {
        internal Cv.Point[][] Points = new Cv.Point[0][];
        public int Size => Points.Length;
        public VectorOfPoint this[int index] => new VectorOfPoint(Points[index]);
    }

    public class VectorOfPointF
    {
        internal Cv.Point2f[] Points;
        public VectorOfPointF() { Points = new Cv.Point2f[0]; }
        public VectorOfPointF(PointF[] points) { Points = points.Select(p => new Cv.Point2f(p.X, p.Y)).ToArray(); }
    }
}
