/*
 * Contract for trackers that find an object in a camera frame and turn its position into new arm
 * effector coordinates.
 */
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;

namespace RoboticManipulatorTracking
{
    interface TrackerInterface
    {
        double cameraAngleX { get; set; }
        double cameraAngleY { get; set; }
        double objectDistToKeep { get; set; }
        double sphereRadius { get; set; }
        bool initialized { get; set; }

        /// <summary>
        /// Takes a first image; the initialized property records the outcome.
        /// </summary>
        bool initialize(Image<Bgr, byte> img);

        /// <summary>
        /// Set transformation matrix from effector EPSON Robot coordinate system to camera coordinate system.
        /// </summary>
        void SetEfectorCameraMatrix(float roll_E_C, float pitch_E_C, float yaw_E_C, float x_E_C, float y_E_C, float z_E_C);
        /// <summary>
        /// Returns true or false, with the result in newSysCoor; camera angles, keep distance and
        /// sphere radius come as optional arguments.
        /// </summary>
        bool GetNewEfectorCoordiantes(Image<Bgr, byte> img, double objectDist, float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out EpsonC3Com.RobCoord.XYZ newSysCoor, double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 600);
        /// <summary>
        /// A call that omits the optional arguments binds here, not to the defaults above.
        /// </summary>
        bool GetNewEfectorCoordiantes(Image<Bgr, byte> img, double objectDist, float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out EpsonC3Com.RobCoord.XYZ newSysCoor);
    }
}
