/*
 * Tracks a triangle of three colored markers in camera frames and turns its position and rotation
 * into new end-effector coordinates. Each frame is converted to HSV, masked with lowerLimit and
 * upperLimit, and its outer contours are ranked by area; mType chooses whether only round-looking
 * blobs or simply the biggest blobs count. The centroid of the three winning centers, a
 * caller-supplied distance and the rotation against a reference side stored by initialize go to
 * EfektorCoordinates, together with the camera matrix from SetEfectorCameraMatrix and a pose
 * matrix built from the robot's values. The expected order is HSV limits, camera matrix,
 * optionally initialize, then GetNewEfectorCoordiantes once per frame.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace RoboticManipulatorTracking
{
    internal class MarkersTracker : TrackerInterface
    {
        /// <summary>
        /// Mask from the most recent marker search, kept so GetBinarizedImage can return it; it
        /// stays null until one of the search methods has run.
        /// </summary>
        Emgu.CV.Image<Gray, byte> imgBinarized;
        /// <summary>
        /// Inclusive HSV bounds used by InRange in both search methods. The parameterless
        /// constructor leaves both at zero, so until they are assigned or filled by
        /// GetHsvLimitsFromPicture only pixels whose three channels are all zero pass the mask.
        /// </summary>
        public Hsv upperLimit { get; set; }
        public Hsv lowerLimit { get; set; }

        /// <summary>
        /// This value and the three below are forwarded unchanged to EfektorCoordinates by the
        /// first GetNewEfectorCoordiantes overload; the second overload takes its own values as
        /// parameters instead.
        /// </summary>
        public double cameraAngleX { get; set; } = 1.0611157735644061;
        public double cameraAngleY { get; set; } = 0.8290137494185689;
        public double objectDistToKeep { get; set; } = 0;
        public double sphereRadius { get; set; } = 600;

        /// <summary>
        /// Biggest selects FindMarkers3Biggest; any other value selects the shape-filtered
        /// FindMarkers.
        /// </summary>
        public markersType mType { get; set; } = markersType.Circles;

        /// <summary>
        /// Set only by initialize; while false, the rotation passed to EfektorCoordinates is zero.
        /// </summary>
        public bool initialized { get; set; } = false;
        /// <summary>
        /// Longest side of the triangle found by the last successful initialize, used as the
        /// zero-rotation reference.
        /// </summary>
        private LineSegment2DF initLine { get; set; }
        /// <summary>
        /// Camera pose built by SetEfectorCameraMatrix. Until that runs it is the default Matrix4x4
        /// struct, whose elements are all zero rather than the identity.
        /// </summary>
        private Matrix4x4 e_c { get; set; }
        /// <summary>
        /// Enclosing circles of up to three markers from the last search, largest area first;
        /// filled even when fewer than three markers were found, so a caller can see partial
        /// detections.
        /// </summary>
        public CircleF[] markersCircles { get; set; }
        public MarkersTracker() 
        {
            upperLimit = new Hsv();
            lowerLimit = new Hsv();
        }

        public MarkersTracker(Hsv upperLimit, Hsv lowerLimit, double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689
            , double objectDistToKeep = 0, double sphereRadius = 600)
        {
            this.upperLimit = upperLimit;
            this.lowerLimit = lowerLimit;

            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
        }

        /// <summary>
        /// Leaves the HSV limits at their default all-zero values, so they must be assigned or
        /// taken from GetHsvLimitsFromPicture before tracking.
        /// </summary>
        public MarkersTracker(double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689
            , double objectDistToKeep = 0, double sphereRadius = 600)
        {
  
            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
        }

        /// <summary>
        /// Finds Triangle of round markers in picture 
        /// </summary>
        /// <param name="imgHsv">cameras picture in HSV format</param>
        private Triangle2DF FindMarkers(Image<Hsv, byte> imgHsv)
        {
            // Marks pixels whose hue, saturation and value all lie inside the inclusive limits.
            imgBinarized = imgHsv.InRange(lowerLimit, upperLimit);

            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            Mat hierarchy = new Mat();
            // External retrieval keeps only outer contours, so a hole inside a marker blob does
            // not produce a second candidate.
            CvInvoke.FindContours(imgBinarized, contours, hierarchy, RetrType.External, ChainApproxMethod.ChainApproxSimple);
            // Maps contour index to contour area; indexes are unique, so Add cannot collide.
            Dictionary<int, double> dictCircles = new Dictionary<int, double>();
            for (int i = 0; i < contours.Size; i++)
            {

                CircleF circ = CvInvoke.MinEnclosingCircle(contours[i]);
                var rect = CvInvoke.BoundingRectangle(contours[i]);
                double Area = CvInvoke.ContourArea(contours[i]);
                PointF[] ps = new PointF[contours[i].Size];
                for (int x = 0; x < contours[i].Size; x++)
                {
                    ps[x] = new Point(contours[i][x].X, contours[i][x].Y);
                }

                VectorOfPointF con = new VectorOfPointF(ps);

                VectorOfPointF h = new VectorOfPointF();
                CvInvoke.ConvexHull(con, h, false, true);

                double areaC = CvInvoke.ContourArea(h, false);

                // Contour area divided by convex-hull area is near 1 for convex blobs such as
                // filled circles. If the hull area is zero the ratio becomes NaN or infinity and
                // the range test below rejects the contour.
                double ratioArea = Area / areaC;

                //compute a ratio of the enclosing circle radius to the radius of a circle with the same area
                double ht = Math.Sqrt((4 * Area) / Math.PI);
                // ht is the diameter of a circle with the contour's area, so ht / 2 is its radius.
                // A filled circle of radius 10 has Area about 314.16, ht 20 and ratio 10 / 10 = 1,
                // which passes; a 30-pixel square has Area 900, enclosing radius about 21.2 and
                // equal-area radius about 16.9, giving about 1.25, which fails.
                double ratio = circ.Radius / (ht / 2);

                // A contour is kept only if it is roughly circular, its bounding box is wider than
                // 20 pixels, and its area ratio to the hull lies in the same 0.85 to 1.15 band.
                if (ratio > 0.85 && ratio < 1.15 && rect.Width > 20)
                    if (ratioArea > 0.85 && ratioArea < 1.15)
                        dictCircles.Add(i, Area);

            }
            // Keeps the three largest accepted contours; OrderByDescending is stable, so equal
            // areas keep their contour order.
            IEnumerable<KeyValuePair<int, double>> top3 = dictCircles.OrderByDescending(v => v.Value).Take(3);
            PointF[] circlesCoords = new PointF[3];
            markersCircles = new CircleF[top3.Count()];
            // Triangle vertices V0, V1 and V2 follow area order, largest first.
            if (top3.Count() == 3)
            {
                int index = 0;
                foreach (KeyValuePair<int, double> keyValue in top3)
                {
                    int contourNum = keyValue.Key;

                    CircleF circle = CvInvoke.MinEnclosingCircle(contours[contourNum]);
                    markersCircles[index] = circle;
                    circlesCoords[index] = circle.Center;
                    index++;
                }
                Triangle2DF triangle = new Triangle2DF(circlesCoords[0], circlesCoords[1], circlesCoords[2]);
                return triangle;
            }
            else
            {
                // With fewer than three candidates the circles are still recorded, but the default
                // triangle is returned, which callers treat as no detection.
                int index = 0;
                foreach (KeyValuePair<int, double> keyValue in top3)
                {
                    int contourNum = keyValue.Key;
                    CircleF circle = CvInvoke.MinEnclosingCircle(contours[contourNum]);
                    markersCircles[index] = circle;
                    index++;
                }

                return new Triangle2DF();
            }
        }

        /// <summary>
        /// Finds Triangle of the three biggest markers in picture 
        /// </summary>
        /// <param name="imgHsv">cameras picture in HSV format</param>
        private Triangle2DF FindMarkers3Biggest(Image<Hsv, byte> imgHsv)
        {
            // Same steps as FindMarkers but without shape tests: any outer contour larger than 25
            // square pixels is a candidate, so the three largest blobs of the masked color win
            // whatever their shape.
            imgBinarized = imgHsv.InRange(lowerLimit, upperLimit);

            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            Mat hierarchy = new Mat();
            CvInvoke.FindContours(imgBinarized, contours, hierarchy, RetrType.External, ChainApproxMethod.ChainApproxSimple);
            Dictionary<int, double> dictCircles = new Dictionary<int, double>();
            for (int i = 0; i < contours.Size; i++)
            {

                double Area = CvInvoke.ContourArea(contours[i]);

                if (Area > 25)
                    dictCircles.Add(i, Area);
            }
            IEnumerable<KeyValuePair<int, double>> top3 = dictCircles.OrderByDescending(v => v.Value).Take(3);
            PointF[] circlesCoords = new PointF[3];
            markersCircles = new CircleF[top3.Count()];
            if (top3.Count() == 3)
            {
                int index = 0;
                foreach (KeyValuePair<int, double> keyValue in top3)
                {
                    int contourNum = keyValue.Key;

                    CircleF circle = CvInvoke.MinEnclosingCircle(contours[contourNum]);
                    markersCircles[index] = circle;
                    circlesCoords[index] = circle.Center;
                    index++;
                }
                Triangle2DF triangle = new Triangle2DF(circlesCoords[0], circlesCoords[1], circlesCoords[2]);
                return triangle;
            }
            else
            {
                int index = 0;
                foreach (KeyValuePair<int, double> keyValue in top3)
                {
                    int contourNum = keyValue.Key;
                    CircleF circle = CvInvoke.MinEnclosingCircle(contours[contourNum]);
                    markersCircles[index] = circle;
                    index++;
                }

                return new Triangle2DF();
            }
        }

        /// <summary>
        /// Returns the mask from the last search, or null if none has run.
        /// </summary>
        public Emgu.CV.Image<Gray, byte> GetBinarizedImage()
        {
            return imgBinarized;
        }

        /// <summary>
        /// Pass cameras E_C matrix to cooridanes object.
        /// It is some kind of preparation for class
        /// </summary>
        public void SetEfectorCameraMatrix(float roll_E_C, float pitch_E_C, float yaw_E_C, float x_E_C, float y_E_C, float z_E_C)
        {
            // System.Numerics multiplies row vectors from the left, so this product applies the X
            // rotation first, then Y, then Z, then the translation; angles are in radians. Yaw is
            // used as the X-axis angle and roll as the Z-axis angle. Must run before
            // GetNewEfectorCoordiantes, which passes e_c on.
            e_c =
            Matrix4x4.CreateRotationX(yaw_E_C) *
            Matrix4x4.CreateRotationY(pitch_E_C) *
            Matrix4x4.CreateRotationZ(roll_E_C) *
            Matrix4x4.CreateTranslation(x_E_C, y_E_C, z_E_C);
        }

        /// <summary>
        /// Computes new efektor coordinates from markers found in picture
        /// </summary>
        /// <param name="img"> 3 channel photo from camera in BGR format, since depth camera is 3 channel photo </param>
        /// <param name="objectDist"> distance between camera and obj. center</param>
        /// <param name="roll_B_E"> roll of efektor in robot coordinates</param>
        /// <param name="pitch_B_E">pitch of efektor in rcobot coordinates</param>
        /// <param name="yaw_B_E">yaw of efektor in robot coordinates</param>
        /// <param name="x_B_E">x coordinate of efektor in robot coordinates </param>
        /// <param name="y_B_E">y coordinate of efektor in robot coordinates</param>
        /// <param name="z_B_E">z coordinate of efektor in robot coordinates</param>
        /// <param name="newSysCoor">new coordinates with roational matrix</param>
        /// <returns>true if new coordinates were computed</returns>
        public bool GetNewEfectorCoordiantes(Emgu.CV.Image<Bgr, byte> img, double objectDist, float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out EpsonC3Com.RobCoord.XYZ newSysCoor)
        {
            Triangle2DF TR_MK;
     
            // Either detector gets a fresh HSV conversion of the BGR frame and also refreshes
            // imgBinarized and markersCircles.
            TR_MK = mType == markersType.Biggest ? FindMarkers3Biggest(img.Convert<Hsv, byte>()) : FindMarkers(img.Convert<Hsv, byte>());

            // A default triangle means fewer than three markers were found.
            if (!TR_MK.Equals(default(Triangle2DF)))
            {
                float newAngle;
                if (!initialized)
                {
                    newAngle = 0;

                }
                else
                {
                    // Each side runs from the lower- to the higher-index vertex, so it points away
                    // from the larger marker; initialize builds initLine the same way, which keeps
                    // the two directions comparable.
                    LineSegment2DF[] triangleLines = new LineSegment2DF[]{
                        new LineSegment2DF(TR_MK.V0, TR_MK.V1),
                        new LineSegment2DF(TR_MK.V0, TR_MK.V2),
                        new LineSegment2DF(TR_MK.V1, TR_MK.V2),
                    };

                    Dictionary<int, double> dict = new Dictionary<int, double>();
                    dict.Add(0, triangleLines[0].Length);
                    dict.Add(1, triangleLines[1].Length);
                    dict.Add(2, triangleLines[2].Length);

                    // Take(1) picks the longest side; ties go to the lower key because the sort is
                    // stable.
                    IEnumerable<KeyValuePair<int, double>> bigestLine = dict.OrderByDescending(v => v.Value).Take(1);

                    LineSegment2DF lnSgm = triangleLines[bigestLine.First().Key];
                    // Angle in degrees between the reference side and the current longest side; it
                    // is turned into radians below, so 90 degrees becomes about 1.5708.
                    newAngle = (float)initLine.GetExteriorAngleDegree(lnSgm);
                }

                // Pixel centroid of the triangle, with the caller's distance as the third
                // component.
                Emgu.CV.Structure.MCvPoint3D64f centerOfMass = new Emgu.CV.Structure.MCvPoint3D64f(TR_MK.Centeroid.X, TR_MK.Centeroid.Y, objectDist);

                EfektorCoordinates coordinates = new EfektorCoordinates(e_c, cameraAngleX, cameraAngleY,
                 objectDistToKeep, sphereRadius);
                // Robot pose matrix, composed in the same order and with the same axis mapping as
                // e_c.
                Matrix4x4 B_E = Matrix4x4.CreateRotationX(yaw_B_E) *
                                Matrix4x4.CreateRotationY(pitch_B_E) *
                                Matrix4x4.CreateRotationZ(roll_B_E) *
                                Matrix4x4.CreateTranslation(x_B_E, y_B_E, z_B_E);

                newSysCoor = coordinates.ComputeNewCoordinates(centerOfMass, img.Size, (float)(newAngle * Math.PI / 180), B_E);
                // An all-zero result from ComputeNewCoordinates counts as failure, so a false
                // return always comes with an all-zero pose.
                if (newSysCoor.u.Real == 0 && newSysCoor.v.Real == 0 && newSysCoor.w.Real == 0
                    && newSysCoor.x.Real == 0 && newSysCoor.y.Real == 0 && newSysCoor.z.Real == 0)
                    return false;
                else
                return true;
            }
            else
            {
                // No detection: the out parameter must still be assigned, so an all-zero pose is
                // returned with false.
                newSysCoor = new EpsonC3Com.RobCoord.XYZ(0, 0, 0, 0, 0, 0);
                return false;
            }


           
        }


        /// <summary>
        /// Computes new efektor coordinates from markers found in picture
        /// </summary>
        /// <param name="img"> 3 channel photo from camera in BGR format, since depth camera is 3 channel photo </param>
        /// <param name="objectDist"> distance between camera and obj. center</param>
        /// <param name="roll_B_E"> roll of efektor in robot coordinates</param>
        /// <param name="pitch_B_E">pitch of efektor in rcobot coordinates</param>
        /// <param name="yaw_B_E">yaw of efektor in robot coordinates</param>
        /// <param name="x_B_E">x coordinate of efektor in robot coordinates </param>
        /// <param name="y_B_E">y coordinate of efektor in robot coordinates</param>
        /// <param name="z_B_E">z coordinate of efektor in robot coordinates</param>
        /// <param name="newSysCoor">new coordinates with roational matrix</param>
        /// <returns>true if new coordinates were computed</returns>
        public bool GetNewEfectorCoordiantes(Emgu.CV.Image<Bgr, byte> img, double objectDist, float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E,
            out EpsonC3Com.RobCoord.XYZ newSysCoor
            , double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689,
                 double objectDistToKeep = 0, double sphereRadius = 600)
        {
            // Same steps as the overload above; only the source of the four camera values differs.
            Triangle2DF TR_MK;

            TR_MK = mType == markersType.Biggest ? FindMarkers3Biggest(img.Convert<Hsv, byte>()) : FindMarkers(img.Convert<Hsv, byte>());

            if (!TR_MK.Equals(default(Triangle2DF)))
            {
                float newAngle;
                if (!initialized)
                {
                    newAngle = 0;

                }
                else
                {
                    LineSegment2DF[] triangleLines = new LineSegment2DF[]{
                        new LineSegment2DF(TR_MK.V0, TR_MK.V1),
                        new LineSegment2DF(TR_MK.V0, TR_MK.V2),
                        new LineSegment2DF(TR_MK.V1, TR_MK.V2),
                    };

                    Dictionary<int, double> dict = new Dictionary<int, double>();
                    dict.Add(0, triangleLines[0].Length);
                    dict.Add(1, triangleLines[1].Length);
                    dict.Add(2, triangleLines[2].Length);

                    IEnumerable<KeyValuePair<int, double>> bigestLine = dict.OrderByDescending(v => v.Value).Take(1);

                    LineSegment2DF lnSgm = triangleLines[bigestLine.First().Key];
                    newAngle = (float)initLine.GetExteriorAngleDegree(lnSgm);
                }

                Emgu.CV.Structure.MCvPoint3D64f centerOfMass = new Emgu.CV.Structure.MCvPoint3D64f(TR_MK.Centeroid.X, TR_MK.Centeroid.Y, objectDist);

                // cameraAngleX and the other three values here are this method's parameters, which
                // hide the properties of the same names, so EfektorCoordinates gets the passed
                // values or these defaults instead of the object's settings.
                EfektorCoordinates coordinates = new EfektorCoordinates(e_c, cameraAngleX, cameraAngleY,
                 objectDistToKeep, sphereRadius);
                Matrix4x4 B_E = Matrix4x4.CreateRotationX(yaw_B_E) *
                                Matrix4x4.CreateRotationY(pitch_B_E) *
                                Matrix4x4.CreateRotationZ(roll_B_E) *
                                Matrix4x4.CreateTranslation(x_B_E, y_B_E, z_B_E);

                newSysCoor = coordinates.ComputeNewCoordinates(centerOfMass, img.Size, (float)(newAngle * Math.PI / 180), B_E);
                // As above, an all-zero pose counts as failure.
                if (newSysCoor.u.Real == 0 && newSysCoor.v.Real == 0 && newSysCoor.w.Real == 0
                    && newSysCoor.x.Real == 0 && newSysCoor.y.Real == 0 && newSysCoor.z.Real == 0)
                    return false;
                else
                    return true;
            }
            else
            {
                newSysCoor = new EpsonC3Com.RobCoord.XYZ(0, 0, 0, 0, 0, 0);
                return false;
            }



        }

        /// <summary>
        /// Get Hsv limits from picture in Bgr format
        /// !OPENS WINDOW WHERE USER HAS TO CHOOSE AREA ON CHOOSEN MARKER!
        /// </summary>
        /// <param name="img">Bgr image where to choose marker to grasp</param>
        public Hsv[] GetHsvLimitsFromPicture(Image<Bgr, byte> img)
        {
       
            Rectangle rectangle = new Rectangle(0, 0, 0, 0);

            // Blocks in a window named Select marker until the user confirms a rectangle; the
            // crosshair is shown and the rectangle is dragged from a corner, not from its center.
            rectangle = CvInvoke.SelectROI("Select marker", img, true, false);

            Emgu.CV.Image<Hsv, byte> imgHsv = img.Convert<Hsv, byte>();

            // Setting the ROI restricts Split, and so all three histograms, to the selected
            // rectangle.
            imgHsv.ROI = rectangle;
            Emgu.CV.Image<Gray, byte>[] channels = imgHsv.Split();
            Emgu.CV.Image<Gray, byte> ch1 = channels[0];
            Emgu.CV.Image<Gray, byte> ch2 = channels[1];
            Emgu.CV.Image<Gray, byte> ch3 = channels[2];

            // 181 bins over 0 to 180, one bin per integer hue.
            Emgu.CV.DenseHistogram hist = new DenseHistogram(181, new RangeF(0, 180));

            hist.Calculate(new Emgu.CV.Image<Gray, byte>[] { ch1 }, false, null);

            double[] minValues, maxValues;
            Point[] minLoc, maxLoc;
            // The code reads the index of the most frequent bin from maxLoc[0].Y and centers the
            // hue window on it.
            hist.MinMax(out minValues, out maxValues, out minLoc, out maxLoc);


            double lowerLimitHue, lowerLimitSaturation, lowerLimitValue;
            double upperLimitHue, upperLimitSaturation, upperLimitValue;

            int plusLimitHue = 20;
            int plusLimitSaturation = 50;


            //HUE
            if (maxLoc[0].Y < 180 - plusLimitHue)
            {
                upperLimitHue = maxLoc[0].Y + plusLimitHue;
            }
            else
            {
                upperLimitHue = 179;
            }

            if (maxLoc[0].Y > plusLimitHue)
            {
                lowerLimitHue = maxLoc[0].Y - plusLimitHue;
            }
            else
            {
                lowerLimitHue = 1;
            }


            // New 256-bin histogram for saturation; it is reused for value below, with accumulate
            // off so each Calculate replaces the previous counts.
            hist = new Emgu.CV.DenseHistogram(256, new RangeF(0, 256));

            hist.Calculate(new Emgu.CV.Image<Gray, byte>[] { ch2 }, false, null);
            hist.MinMax(out minValues, out maxValues, out minLoc, out maxLoc);

            // Saturation window is the peak plus or minus 50, clamped to 0 through 255; a peak at
            // 230 gives 180 to 255.
            if (maxLoc[0].Y < 255 - plusLimitSaturation)
            {
                upperLimitSaturation = maxLoc[0].Y + plusLimitSaturation;
            }
            else
            {
                upperLimitSaturation = 255;
            }

            if (maxLoc[0].Y > plusLimitSaturation)
            {
                lowerLimitSaturation = maxLoc[0].Y - plusLimitSaturation;
            }
            else
            {
                lowerLimitSaturation = 0;
            }

            hist.Calculate(new Emgu.CV.Image<Gray, byte>[] { ch3 }, false, null);
            hist.MinMax(out minValues, out maxValues, out minLoc, out maxLoc);
            // The value channel uses the same margin of 50 and the same clamping as saturation.
            if (maxLoc[0].Y < 255 - plusLimitSaturation)
            {
                upperLimitValue = maxLoc[0].Y + plusLimitSaturation;
            }
            else
            {
                upperLimitValue = 255;
            }

            if (maxLoc[0].Y > plusLimitSaturation)
            {
                lowerLimitValue = maxLoc[0].Y - plusLimitSaturation;
            }
            else
            {
                lowerLimitValue = 0;
            }
            // The limits are stored on the tracker, so later searches use them at once, and are
            // also returned as lower then upper.
            lowerLimit = new Hsv(lowerLimitHue, lowerLimitSaturation, lowerLimitValue);
            upperLimit = new Hsv(upperLimitHue, upperLimitSaturation, upperLimitValue);
            // Closes the selection window opened above.
            CvInvoke.DestroyWindow("Select marker");
            return new Hsv[2] { lowerLimit, upperLimit };

        }

        /// <summary>
        /// Set markers to be in first angle position
        /// </summary>
        /// <param name="img">Bgr image from camera</param>
        /// <returns>true if initialized false if not</returns>
        public bool initialize(Emgu.CV.Image<Bgr, byte> img)
        {
            // Cleared first so a failed attempt leaves the tracker uninitialized and
            // GetNewEfectorCoordiantes then passes zero rotation.
            initialized = false;
            Triangle2DF tr = mType == markersType.Biggest ? FindMarkers3Biggest(img.Convert<Hsv, byte>()) : FindMarkers(img.Convert<Hsv, byte>());
            if (tr.Equals(default(Triangle2DF)))
            {
                return initialized;
            }
            else
            {
                // The longest side, built with the same vertex order as in
                // GetNewEfectorCoordiantes, becomes the reference that later rotations are
                // measured against.
                LineSegment2DF[] triangleLines = new LineSegment2DF[]{
                    new LineSegment2DF(tr.V0, tr.V1),
                    new LineSegment2DF(tr.V0, tr.V2),
                    new LineSegment2DF(tr.V1, tr.V2),
                };

                Dictionary<int, double> dict = new Dictionary<int, double>();
                dict.Add(0, triangleLines[0].Length);
                dict.Add(1, triangleLines[1].Length);
                dict.Add(2, triangleLines[2].Length);

                IEnumerable<KeyValuePair<int, double>> bigestLine = dict.OrderByDescending(v => v.Value).Take(1);

                initLine = triangleLines[bigestLine.First().Key];

                initialized = true;
                return initialized;
            }
        }
    }
}
