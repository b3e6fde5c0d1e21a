/*
 * Replacement of Emgu CV on OpenCvSharp4: Emgu CV is not served here, so this library holds only the
 * Emgu CV members that the project's code calls, each handing on to OpenCvSharp. Images, matrices,
 * the camera and the OpenCV functions of the Emgu.CV namespace.
 */
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// What the functions below take as an image: the OpenCvSharp matrix behind it.
    /// </summary>
    public interface IInputArray
    {
        Cv.Mat GetMat();
    }

    public class Mat : IInputArray, IDisposable
    {
        internal Cv.Mat Native;

        public Mat()
        {
            Native = new Cv.Mat();
        }

        public Mat(int rows, int cols, DepthType type, int channels)
        {
            Native = new Cv.Mat(rows, cols, Cv.MatType.MakeType((int)type, channels));
        }

        internal Mat(Cv.Mat native)
        {
            Native = native;
        }

        public Cv.Mat GetMat() => Native;

        public void SetTo(MCvScalar value) => Native.SetTo(value.ToScalar());

        /// <summary>
        /// A frame as an image of the asked colour; a one channel frame is taken as gray.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>() where TColor : struct, IColor where TDepth : new()
        {
            // Convert always gives a new matrix, so the frame itself need not be copied first
            if (Native.Channels() == 1)
                return new Image<Gray, TDepth>(Native).Convert<TColor, TDepth>();
            return new Image<Bgr, TDepth>(Native).Convert<TColor, TDepth>();
        }

        public void Dispose() => Native.Dispose();
    }

    /// <summary>
    /// An 8-bit image whose ROI, when set, is the region that every operation works on.
    /// </summary>
    public class Image<TColor, TDepth> : IInputArray, IDisposable where TColor : struct, IColor where TDepth : new()
    {
        private readonly Cv.Mat full;
        private Rectangle roi = Rectangle.Empty;

        internal Image(Cv.Mat mat)
        {
            full = mat;
        }

        public Rectangle ROI
        {
            get => roi.IsEmpty ? new Rectangle(0, 0, full.Width, full.Height) : roi;
            set => roi = Rectangle.Intersect(value, new Rectangle(0, 0, full.Width, full.Height));
        }

        public Cv.Mat GetMat() => roi.IsEmpty ? full : new Cv.Mat(full, new Cv.Rect(roi.X, roi.Y, roi.Width, roi.Height));

        public Size Size => ROI.Size;
        public int Width => ROI.Width;
        public int Height => ROI.Height;

        /// <summary>
        /// Converts the colour by OpenCV's code named after the two colour types (BGR2GRAY, BGR2HSV...).
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>() where TOtherColor : struct, IColor where TOtherDepth : new()
        {
            if (typeof(TColor) == typeof(TOtherColor))
                return new Image<TOtherColor, TOtherDepth>(GetMat().Clone());
            var code = (Cv.ColorConversionCodes)Enum.Parse(typeof(Cv.ColorConversionCodes),
                typeof(TColor).Name.ToUpperInvariant() + "2" + typeof(TOtherColor).Name.ToUpperInvariant());
            return new Image<TOtherColor, TOtherDepth>(GetMat().CvtColor(code));
        }

        public Image<TColor, TDepth> Copy() => new Image<TColor, TDepth>(GetMat().Clone());

        public Image<Gray, byte> InRange(TColor lower, TColor higher)
        {
            var mask = new Cv.Mat();
            Cv.Cv2.InRange(GetMat(), lower.MCvScalar.ToScalar(), higher.MCvScalar.ToScalar(), mask);
            return new Image<Gray, byte>(mask);
        }

        public Image<Gray, TDepth>[] Split() => GetMat().Split().Select(channel => new Image<Gray, TDepth>(channel)).ToArray();

        public Bitmap ToBitmap() => SelectionWindow.ToBitmap(GetMat());

        public void Dispose() => full.Dispose();
    }

    /// <summary>
    /// A camera by its device index, or a video or image sequence file.
    /// </summary>
    public class VideoCapture : IDisposable
    {
        private readonly Cv.VideoCapture capture;

        public VideoCapture(int camIndex)
        {
            capture = new Cv.VideoCapture(camIndex);
        }

        public VideoCapture(string fileName)
        {
            capture = new Cv.VideoCapture(fileName);
        }

        /// <summary>
        /// The next frame, or null when there is none.
        /// </summary>
        public Mat QueryFrame()
        {
            var frame = new Cv.Mat();
            return capture.Read(frame) && !frame.Empty() ? new Mat(frame) : null;
        }

        public void Dispose() => capture.Dispose();
    }

    /// <summary>
    /// Histogram of one channel: its bins run down one column.
    /// </summary>
    public class DenseHistogram : Mat
    {
        private readonly int binSize;
        private readonly RangeF range;

        public DenseHistogram(int binSize, RangeF range)
        {
            this.binSize = binSize;
            this.range = range;
        }

        public void Calculate(Image<Gray, byte>[] imgs, bool accumulate, Image<Gray, byte> mask)
        {
            Cv.Cv2.CalcHist(imgs.Select(img => img.GetMat()).ToArray(), new[] { 0 }, mask?.GetMat(), Native, 1,
                new[] { binSize }, new[] { new Cv.Rangef(range.Min, range.Max) }, true, accumulate);
        }

        public void MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations)
        {
            Cv.Cv2.MinMaxLoc(Native, out double min, out double max, out Cv.Point minLoc, out Cv.Point maxLoc);
            minValues = new[] { min };
            maxValues = new[] { max };
            minLocations = new[] { new Point(minLoc.X, minLoc.Y) };
            maxLocations = new[] { new Point(maxLoc.X, maxLoc.Y) };
        }
    }

    public static class CvInvoke
    {
        /// <summary>
        /// Lets the user drag the region on the image in a window of that name; Enter or Space takes it,
        /// c or Escape gives an empty one. The window is a Windows Forms one: OpenCV's own GTK 3 windows
        /// cannot live in a Mono Windows Forms process, which loads GTK 2.
        /// </summary>
        public static Rectangle SelectROI(string windowName, IInputArray img, bool showCrosshair = true, bool fromCenter = false)
        {
            using (var window = new SelectionWindow(windowName, img.GetMat(), showCrosshair, fromCenter))
            {
                window.ShowDialog();
                return window.Selection;
            }
        }

        public static void DestroyWindow(string name)
        {
            foreach (var window in System.Windows.Forms.Application.OpenForms.OfType<SelectionWindow>().Where(w => w.Text == name).ToArray())
                window.Close();
        }

        public static int CountNonZero(IInputArray arr) => Cv.Cv2.CountNonZero(arr.GetMat());

        public static PointF[] PerspectiveTransform(PointF[] src, IInputArray mat) =>
            Cv.Cv2.PerspectiveTransform(src.Select(p => new Cv.Point2f(p.X, p.Y)), mat.GetMat()).Select(p => new PointF(p.X, p.Y)).ToArray();

        /// <summary>
        /// Fills contours; no caller reads the hierarchy, so it is left as it is.
        /// </summary>
        public static void FindContours(IInputArray image, VectorOfVectorOfPoint contours, Mat hierarchy, RetrType mode, ChainApproxMethod method)
        {
            Cv.Cv2.FindContours(image.GetMat(), out Cv.Point[][] found, out Cv.HierarchyIndex[] _, (Cv.RetrievalModes)mode, (Cv.ContourApproximationModes)method);
            contours.Points = found;
        }

        public static CircleF MinEnclosingCircle(VectorOfPoint points)
        {
            Cv.Cv2.MinEnclosingCircle(points.Points, out Cv.Point2f center, out float radius);
            return new CircleF(new PointF(center.X, center.Y), radius);
        }

        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            Cv.Rect r = Cv.Cv2.BoundingRect(points.Points);
            return new Rectangle(r.X, r.Y, r.Width, r.Height);
        }

        public static double ContourArea(VectorOfPoint contour, bool oriented = false) => Cv.Cv2.ContourArea(contour.Points, oriented);

        public static double ContourArea(VectorOfPointF contour, bool oriented = false) => Cv.Cv2.ContourArea(contour.Points, oriented);

        /// <summary>
        /// Gives the hull as points (returnPoints), the only form the callers ask for.
        /// </summary>
        public static void ConvexHull(VectorOfPointF points, VectorOfPointF hull, bool clockwise = false, bool returnPoints = true)
        {
            hull.Points = Cv.Cv2.ConvexHull(points.Points, clockwise);
        }
    }
}
