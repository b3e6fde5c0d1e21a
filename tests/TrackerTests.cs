/*
 * Tests the marker, feature-matching and OpenCV trackers on synthetic frames and checks the
 * coordinates they report. Each test sets a zero camera matrix, calls initialize on a first frame,
 * then calls Track on shifted frames. The change in x and y is compared with the pixel shift times
 * the mm-per-pixel factors. An empty frame must fail. A last test calls EfektorCoordinates
 * directly for the frame centre and for a target outside the reach sphere.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Numerics;
using Emgu.CV;
using Emgu.CV.Structure;
using EpsonC3Com;
using RoboticManipulatorTracking;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The trackers on frames drawn in the test; camera in the effector and effector in the base at
    /// the origin, object 300 mm away, so a pixel is tan(angle / 2) * 300 / (half the frame) mm.
    /// </summary>
    public class TrackerTests
    {
        internal const double Distance = 300;
        /// <summary>
        /// 320 and 240 are half of the 640 × 480 size used in the EfektorCoordinates test, and are
        /// also the centre subtracted in the OpenCV test.
        /// </summary>
        internal static readonly double MmPerPixelX = Math.Tan(1.0611157735644061 / 2) * Distance / 320;
        internal static readonly double MmPerPixelY = Math.Tan(0.8290137494185689 / 2) * Distance / 240;

        /// <summary>
        /// Passes zero for all six pose values, so the results depend only on the frame and the 300
        /// mm distance.
        /// </summary>
        static bool Track(TrackerInterface tracker, Image<Bgr, byte> frame, out RobCoord.XYZ coordinates) =>
            tracker.GetNewEfectorCoordiantes(frame, Distance, 0, 0, 0, 0, 0, 0, out coordinates);

        static void AssertFollows(RobCoord.XYZ from, RobCoord.XYZ to, double dx, double dy, double tolerance)
        {
            // Only the difference between two results is checked, so any constant offset of the
            // tracker cancels out. For a 40 px shift the expected x change is 40 × MmPerPixelX,
            // within ± tolerance mm.
            Assert.InRange(to.x.Real - from.x.Real, dx * MmPerPixelX - tolerance, dx * MmPerPixelX + tolerance);
            Assert.InRange(to.y.Real - from.y.Real, dy * MmPerPixelY - tolerance, dy * MmPerPixelY + tolerance);
        }

        // tri zelene kotouce ruznych velikosti, trojuhelnik otoceny o angle stupnu kolem (cx, cy)
        static Action<Graphics> Discs(float cx, float cy, double angle) => g =>
        {
            var offsets = new[] { new PointF(-90, -40), new PointF(80, -50), new PointF(10, 90) };
            var radii = new[] { 30, 26, 22 };
            double a = angle * Math.PI / 180;
            using (var brush = new SolidBrush(Color.FromArgb(40, 180, 60)))
                for (int i = 0; i < 3; i++)
                {
                    // Each offset is rotated by angle about (cx, cy), so the three discs keep
                    // their shape and only move and turn.
                    float x = cx + (float)(Math.Cos(a) * offsets[i].X - Math.Sin(a) * offsets[i].Y);
                    float y = cy + (float)(Math.Sin(a) * offsets[i].X + Math.Cos(a) * offsets[i].Y);
                    g.FillEllipse(brush, x - radii[i], y - radii[i], 2 * radii[i], 2 * radii[i]);
                }
        };

        [Fact]
        public void Markers_Circles_LimitsFromPicture_FollowMoveAndTurn()
        {
            var tracker = new MarkersTracker();
            tracker.SetEfectorCameraMatrix(0, 0, 0, 0, 0, 0);
            // The rectangle (205, 175, 20, 20) lies inside the first disc of Discs(300, 220, 0),
            // which is centred at (210, 180) with radius 30, so the chosen limits come from its
            // green.
            var selecting = Screen.Select("Select marker", new Rectangle(205, 175, 20, 20));
            Hsv[] limits = tracker.GetHsvLimitsFromPicture(Screen.Frame(Discs(300, 220, 0)));
            Screen.Pump(selecting);
            Assert.InRange(limits[0].Hue, 30, 50);

            Assert.True(tracker.initialize(Screen.Frame(Discs(300, 220, 0))));
            Assert.True(Track(tracker, Screen.Frame(Discs(300, 220, 0)), out RobCoord.XYZ first));
            Assert.True(Track(tracker, Screen.Frame(Discs(340, 240, 30)), out RobCoord.XYZ moved));
            // Discs moved from (300, 220) to (340, 240) is a shift of 40 and 20 px, allowed 1 mm
            // either way.
            AssertFollows(first, moved, 40, 20, 1);
            // The 30° turn of the triangle must show as a change in u of 28 to 32.
            Assert.InRange(moved.u.Real - first.u.Real, 28, 32);

            Assert.False(Track(tracker, Screen.Frame(g => { }), out RobCoord.XYZ none));
            Assert.False(tracker.initialize(Screen.Frame(g => { })));
        }

        [Fact]
        public void Markers_Biggest_FindsSquaresThatCirclesRefuse()
        {
            Action<Graphics> squares = g =>
            {
                using (var brush = new SolidBrush(Color.FromArgb(40, 180, 60)))
                    foreach (var (x, y, side) in new[] { (150, 120, 60), (400, 150, 50), (280, 320, 40) })
                        g.FillRectangle(brush, x, y, side, side);
            };
            var tracker = new MarkersTracker(new Hsv(75, 255, 255), new Hsv(55, 100, 100));
            tracker.SetEfectorCameraMatrix(0, 0, 0, 0, 0, 0);
            // With the default marker type, initialize must fail on squares; it only succeeds
            // after switching to Biggest.
            Assert.False(tracker.initialize(Screen.Frame(squares)));
            tracker.mType = markersType.Biggest;
            Assert.True(tracker.initialize(Screen.Frame(squares)));
            Assert.True(Track(tracker, Screen.Frame(squares), out RobCoord.XYZ coordinates));
        }

        [Theory]
        [InlineData("ORB", "BRUTEFORCE")]
        [InlineData("AKAZE", "BRUTEFORCE")]
        [InlineData("SIFT", "FLANN")]
        public void FeatureMatching_FindsSelectedObjectShifted(string detector, string matcher)
        {
            var tracker = new FeatureMatchingTracker((FeatureDetectorMetod)Enum.Parse(typeof(FeatureDetectorMetod), detector), (MatchMakingMetod)Enum.Parse(typeof(MatchMakingMetod), matcher));
            tracker.SetEfectorCameraMatrix(0, 0, 0, 0, 0, 0);
            // The rectangle (200, 150, 160, 120) matches the position passed to Screen.Texture
            // below, so the selection covers the drawn object.
            var selecting = Screen.Select("Select Object", new Rectangle(200, 150, 160, 120));
            Assert.True(tracker.initialize(Screen.Frame(Screen.Texture(200, 150))));
            Screen.Pump(selecting);

            Assert.True(Track(tracker, Screen.Frame(Screen.Texture(200, 150)), out RobCoord.XYZ first));
            Assert.True(Track(tracker, Screen.Frame(Screen.Texture(240, 170)), out RobCoord.XYZ moved));
            // Same 40 by 20 px shift as in the marker test, with a wider tolerance of 1.5 mm.
            AssertFollows(first, moved, 40, 20, 1.5);
            // objekt dal od kamery (0.8 velikosti)
            Assert.True(Track(tracker, Screen.Frame(g => { g.ScaleTransform(0.8f, 0.8f); Screen.Texture(375, 150)(g); }), out RobCoord.XYZ smaller));
            Assert.False(Track(tracker, Screen.Frame(g => { }), out RobCoord.XYZ none));
        }

        [Theory]
        [InlineData("CSRT")]
        [InlineData("KCF")]
        public void OpenCV_FollowsSelectedObject(string type)
        {
            var tracker = new OpenCVTracker((Trackers)Enum.Parse(typeof(Trackers), type));
            tracker.SetEfectorCameraMatrix(0, 0, 0, 0, 0, 0);
            // Before initialize, Track must fail.
            Assert.False(Track(tracker, Screen.Frame(Screen.Texture(200, 150)), out RobCoord.XYZ none));
            var selecting = Screen.Select("Select Object", new Rectangle(200, 150, 160, 120));
            Assert.True(tracker.initialize(Screen.Frame(Screen.Texture(200, 150))));
            Screen.Pump(selecting);

            // objekt se posouva po malych krocich jako pred kamerou (KCF hlasi polohu o snimek pozdeji)
            RobCoord.XYZ moved = null;
            // Five steps of (2, 1) px end at (210, 155).
            for (int i = 1; i <= 5; i++)
                Assert.True(Track(tracker, Screen.Frame(Screen.Texture(200 + 2 * i, 150 + i)), out moved));
            // That position plus half the 160 × 120 box gives a centre of (290, 215), which is
            // (-30, -25) px from the frame centre. A margin of 4 px allows for the delayed KCF
            // report.
            Assert.InRange(moved.x.Real, (210 + 80 - 320 - 4) * MmPerPixelX, (210 + 80 - 320 + 4) * MmPerPixelX);
            Assert.InRange(moved.y.Real, (155 + 60 - 240 - 4) * MmPerPixelY, (155 + 60 - 240 + 4) * MmPerPixelY);
        }

        [Fact]
        public void EfektorCoordinates_CentreAndReachSphere()
        {
            var coordinates = new EfektorCoordinates(0, 0, 0, 0, 0, 0);
            RobCoord.XYZ centre = coordinates.ComputeNewCoordinates(new MCvPoint3D64f(320, 240, Distance), new Size(640, 480), 0, Matrix4x4.CreateTranslation(100, 300, 200));
            // A point at the frame centre gives back exactly the translation (100, 300, 200) with
            // zero angles.
            Assert.Equal(new double[] { 100, 300, 200, 0, 0, 0 }, Values(centre), new Tolerance(1e-3));

            // efektor mimo kouli dosahu: bod na kouli o polomeru 500 kolem (0, 0, 200) na primce k objektu
            RobCoord.XYZ sphere = coordinates.ComputeNewCoordinates(new MCvPoint3D64f(320, 240, Distance), new Size(640, 480), 0, Matrix4x4.CreateTranslation(500, 500, 100));
            // Here t ≈ 500 / 734.8 ≈ 0.680, which scales (500, 500, 200) to length 500, giving
            // about (340.2, 340.2, 336.1).
            double t = 500 / Math.Sqrt(500 * 500 + 500 * 500 + 200 * 200);
            Assert.Equal(new double[] { 500 * t, 500 * t, 200 + 200 * t }, Values(sphere).Take(3), new Tolerance(0.05));
        }

        static double[] Values(RobCoord.XYZ p) => new[] { p.x.Real, p.y.Real, p.z.Real, p.u.Real, p.v.Real, p.w.Real };

        class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            readonly double tolerance;
            public Tolerance(double tolerance) { this.tolerance = tolerance; }
            public bool Equals(double a, double b) => Math.Abs(a - b) <= tolerance;
            /// <summary>
            /// All values share one hash code, so only Equals, with its tolerance, decides whether
            /// two values match.
            /// </summary>
            public int GetHashCode(double value) => 0;
        }
    }
}
