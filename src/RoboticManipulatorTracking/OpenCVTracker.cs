/*
 * Tracker that follows the object selected on the first frame with one of OpenCV's trackers
 * (Trackers: CSRT or KCF) and turns the centre of the tracked box into new effector coordinates.
 */
using System.Drawing;
using System.Numerics;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Tracking;
using static EpsonC3Com.RobCoord;

namespace RoboticManipulatorTracking
{
    /// <summary>
    /// Required call order: SetEfectorCameraMatrix and then initialize, before
    /// GetNewEfectorCoordiantes. Until SetEfectorCameraMatrix runs, e_c is the default Matrix4x4,
    /// which is all zeros rather than identity.
    /// </summary>
    class OpenCVTracker : TrackerInterface
    {
        /// <summary>
        /// Null until a selection succeeds. The initialized check in GetNewEfectorCoordiantes keeps
        /// Update from being called on it before then.
        /// </summary>
        Tracker tracker { get; set; }
        Matrix4x4 e_c { get; set; }
        private Trackers trackerType;
        /// <summary>
        /// Holds the user's selection after initialize, and after that the box found by each
        /// successful update. A lost object leaves it unchanged.
        /// </summary>
        public Rectangle box { get; set; }
        public bool initialized { get; set; } = false;
        /// <summary>
        /// The overload without camera arguments passes on these four properties, so changing them
        /// affects the next tracking step. The constructor sets them again, with the same defaults.
        /// </summary>
        public double cameraAngleX { get; set; } = 1.0611157735644061;
        public double cameraAngleY { get; set; } = 0.8290137494185689;
        public double objectDistToKeep { get; set; } = 0d;
        public double sphereRadius { get; set; } = 800d;

        public OpenCVTracker(Trackers trackerType, double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 800d)
        {
            this.trackerType = trackerType;
            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
        }

        /// <summary>
        /// Blocks on a modal selection window. An empty rectangle, given by c or Escape, sets
        /// initialized to false and returns false, so later updates are refused. A non-empty one
        /// builds a new tracker, replacing any earlier one.
        /// </summary>
        public bool initialize(Image<Bgr, byte> img)
        {
            // zobrazeni okna pro vybrani objektu
            Rectangle windowSize = CvInvoke.SelectROI("Select Object", img, true, false);
            CvInvoke.DestroyWindow("Select Object");

            // spusteni trackeru na vybranem objektu, pokud je vybrán
            initialized = !windowSize.IsEmpty;
            if (initialized)
            {
                // KCF is used only when it is asked for; every other Trackers value gives CSRT.
                tracker = trackerType == Trackers.KCF ? (Tracker)new TrackerKCF() : new TrackerCSRT();
                tracker.Init(img, windowSize);
                box = windowSize;
            }
            return initialized;
        }

        public void SetEfectorCameraMatrix(float roll_E_C, float pitch_E_C, float yaw_E_C, float x_E_C, float y_E_C, float z_E_C)
        {
            // System.Numerics multiplies row vectors from the left, so the leftmost factor applies
            // first: yaw about X, then pitch about Y, then roll about Z, then the translation.
            // CreateRotation expects the angles in radians.
            e_c = Matrix4x4.CreateRotationX(yaw_E_C) * Matrix4x4.CreateRotationY(pitch_E_C) * Matrix4x4.CreateRotationZ(roll_E_C) *
                  Matrix4x4.CreateTranslation(x_E_C, y_E_C, z_E_C); //Rotate about axes in order: x, y, z.
        }

        public bool GetNewEfectorCoordiantes(Image<Bgr, byte> img, double objectDist,
            float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out XYZ newSysCoor)
        {
            // Forwards to the full overload with the current property values.
            return GetNewEfectorCoordiantes(img, objectDist, roll_B_E, pitch_B_E, yaw_B_E, x_B_E, y_B_E, z_B_E, out newSysCoor,
                cameraAngleX, cameraAngleY, objectDistToKeep, sphereRadius);
        }

        public bool GetNewEfectorCoordiantes(Image<Bgr, byte> img, double objectDist,
            float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out XYZ newSysCoor,
            double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 800d)
        {
            // The out value is set to all zeros first, so it is defined even on the early false
            // return.
            newSysCoor = new XYZ(0, 0, 0, 0, 0, 0);
            // Short-circuit evaluation skips tracker.Update when initialized is false, so a null
            // tracker is never touched.
            if (!initialized || !tracker.Update(img, out Rectangle found))
            {
                return false;
            }
            box = found;

            // stred sledovaneho obdelniku v souradnem systemu kamer
            MCvPoint3D64f c = new MCvPoint3D64f(found.X + found.Width / 2.0, found.Y + found.Height / 2.0, objectDist);

            // objekt pro přepocet kameroveho systemu na post-bazovy
            EfektorCoordinates p = new EfektorCoordinates(e_c, cameraAngleX, cameraAngleY, objectDistToKeep, sphereRadius);

            // umisteni efektoru v post-bazove soustave
            Matrix4x4 xyz = Matrix4x4.CreateRotationX(yaw_B_E) * Matrix4x4.CreateRotationY(pitch_B_E) * Matrix4x4.CreateRotationZ(roll_B_E) *
                Matrix4x4.CreateTranslation(x_B_E, y_B_E, z_B_E);

            // Receives the centre, the frame size and the effector pose, which is built in the
            // same axis order as e_c.
            newSysCoor = p.ComputeNewCoordinates(c, img.Size, 0, xyz);

            // A result with all six components zero is reported as false, the same as lost
            // tracking, although newSysCoor still holds it.
            return !(newSysCoor.u.Real == 0 && newSysCoor.v.Real == 0 && newSysCoor.w.Real == 0 &&
                newSysCoor.x.Real == 0 && newSysCoor.y.Real == 0 && newSysCoor.z.Real == 0);
        }
    }
}
