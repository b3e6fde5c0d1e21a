/*
 * Turns a target seen in a camera image into a robot pose. A pixel position with depth is scaled
 * to lengths using the camera's view angles. It is then moved through the effector-camera
 * transform e_c and a caller-supplied base-effector matrix, and read back as a position plus three
 * angles in degrees. A pose with negative z or outside a sphere of radius sphereRadius about the
 * origin can be replaced by a pose on a smaller sphere centred at (0, 0, cz); if it still fails,
 * an all-zero pose is returned. The settings properties are read on every call.
 */
using Emgu.CV;
using System;
using System.Drawing;
using System.Windows.Forms;
using Emgu.CV.Structure;
using EpsonC3Com;
using System.Numerics;

namespace RoboticManipulatorTracking
{
    internal class EfektorCoordinates
    {
        /// <summary>
        /// Effector-to-camera transform; ComputeNewCoordinates multiplies by both it and its
        /// inverse.
        /// </summary>
        public Matrix4x4 e_c { get; set; }
        /// <summary>
        /// Full view angle across the image width, in radians, since PixelsToLengthTranslation
        /// takes the tangent of half of it; 0 here or in cameraAngleY turns the pixel scaling off.
        /// </summary>
        public double cameraAngleX { get; set; } = 1.0611157735644061;
        public double cameraAngleY { get; set; } = 0.8290137494185689;
        /// <summary>
        /// When not 0, the camera Z shift is the target depth minus this distance; when 0, no shift
        /// along camera Z is applied at all.
        /// </summary>
        private double objectDistToKeep { get; set; } = 0;
        /// <summary>
        /// Radius of the sphere about the origin that results must lie within; SphereIntersection
        /// works on a sphere 100 smaller.
        /// </summary>
        public double sphereRadius { get; set; } = 600;
        /// <summary>
        /// Z of the centre used by SphereIntersection and of the point from which
        /// ComputeNewSphereIntersectionPosition measures its tilt angle.
        /// </summary>
        public double cz { get; set; } = 200;
        /// <summary>
        /// Pixel offsets added to the image point before it is measured from the image centre.
        /// </summary>
        public double offsetX { get; set; } = 0;
        public double offsetY { get; set; } = 0;

        public EfektorCoordinates(float roll_E_C, float pitch_E_C, float yaw_E_C, float x_E_C, float y_E_C, float z_E_C)
        {
            // With System.Numerics row vectors the rightmost factor acts last, so a point is
            // turned about X by the yaw argument, then about Y by pitch, then about Z by roll, and
            // only then shifted.
            e_c = Matrix4x4.CreateRotationX(yaw_E_C) * Matrix4x4.CreateRotationY(pitch_E_C) * Matrix4x4.CreateRotationZ(roll_E_C) * Matrix4x4.CreateTranslation(x_E_C, y_E_C, z_E_C);
        }

        /// <summary>
        /// Builds the same transform as above; properties not passed keep their initialisers.
        /// </summary>
        public EfektorCoordinates(float roll_E_C, float pitch_E_C, float yaw_E_C, float x_E_C, float y_E_C, float z_E_C, double cameraAngleX = 1.0611157735644061,
            double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 600)
        {
            e_c = Matrix4x4.CreateRotationX(yaw_E_C) * Matrix4x4.CreateRotationY(pitch_E_C) * Matrix4x4.CreateRotationZ(roll_E_C) * Matrix4x4.CreateTranslation(x_E_C, y_E_C, z_E_C);
            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
        }
        /// <summary>
        /// Takes a ready effector-camera matrix instead of building it from angles.
        /// </summary>
        public EfektorCoordinates(Matrix4x4 E_C, double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 600)
        {
            e_c = E_C;
            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
        }

        /// <summary>
        /// The transpose moves the translation into M14, M24 and M34 and lays out the rotation for
        /// a Z-Y-X reading; pitch uses sqrt(1 - M31²) as its cosine, so it stays within ±90
        /// degrees.
        /// </summary>
        public void TransMatrixTo6DCoordinates(Matrix4x4 mat, out RobCoord.XYZ sys)
        {
            mat = Matrix4x4.Transpose(mat);
            double yaw = Math.Atan2(mat.M21, mat.M11);
            double pitch = Math.Atan2(-mat.M31, Math.Sqrt(1 - Math.Pow(mat.M31, 2)));
            double roll = Math.Atan2(mat.M32, mat.M33);
            sys = new RobCoord.XYZ(mat.M14, mat.M24, mat.M34, yaw * 180 / Math.PI, pitch * 180 / Math.PI, roll * 180 / Math.PI);
        }

        private MCvPoint3D64f PixelsToLengthTranslation(MCvPoint3D64f Point, Size PictureSize)
        {
            MCvPoint3D64f point;
            // A zero view angle returns the pixel values unchanged.
            if (cameraAngleX == 0 || cameraAngleY == 0)
            {
                point.X = Point.X;
                point.Y = Point.Y;
                point.Z = Point.Z;
                return point;
            }

            // Length per pixel at depth Z is tan(half angle) * Z divided by half the image size in
            // pixels, where the halving is integer division. Example: Width 640 and Z 320 give
            // tan(cameraAngleX / 2) per pixel, so pixel X 420 with offsetX 0 lands 100 *
            // tan(cameraAngleX / 2) right of centre.
            double x_2_z = Math.Tan(cameraAngleX / 2) * Point.Z / (PictureSize.Width / 2);
            double y_2_z = Math.Tan(cameraAngleY / 2) * Point.Z / (PictureSize.Height / 2);

            point.X = (Point.X + offsetX - PictureSize.Width / 2) * x_2_z;
            point.Y = (Point.Y + offsetY - PictureSize.Height / 2) * y_2_z;
            point.Z = Point.Z;
            return point;
        }

        /// <summary>
        /// Intersects the line P(t) = B + t (point - B), with B = (bx, by, bz), with a sphere of
        /// radius sphereRadius - 100 centred at (0, 0, cz) by solving a t² + b t + c = 0.
        /// </summary>
        private MCvPoint3D64f SphereIntersection(Vector3 point)
        {
            //Stred koule
            double cx = 0;
            double cy = 0;
            //Variabila pro bod na kouli
            double bx = 0;
            double by = 0;
            double bz = 200;
            double dx = point.X - bx;
            double dy = point.Y - by;
            double dz = point.Z - bz;

            // Here a = |d|², b = 2 d·(B - C) and c = |B - C|² - r². With the defaults B equals the
            // centre, so b is 0 and c is -500², giving two roots for any point other than B.
            double a = Math.Pow(dx, 2) + Math.Pow(dy, 2) + Math.Pow(dz, 2);
            double b = 2 * (bx * dx + by * dy + bz * dz - dx * cx - dy * cy - dz * cz);
            double c = Math.Pow(bx, 2) - 2 * bx * cx + Math.Pow(cx, 2) + Math.Pow(by, 2) - 2 * by * cy + Math.Pow(cy, 2) +
                        Math.Pow(bz, 2) - 2 * bz * cz + Math.Pow(cz, 2) - Math.Pow(sphereRadius - 100, 2);

            double D = Math.Pow(b, 2) - 4 * a * c;
            double t1 = (-b - Math.Sqrt(D)) / (2 * a);
            MCvPoint3D64f P1 = new MCvPoint3D64f(bx * (1 - t1) + t1 * point.X, by * (1 - t1) + t1 * point.Y, bz * (1 - t1) + t1 * point.Z);
            double t2 = (-b + Math.Sqrt(D)) / (2 * a);
            MCvPoint3D64f P2 = new MCvPoint3D64f(bx * (1 - t2) + t2 * point.X, by * (1 - t2) + t2 * point.Y, bz * (1 - t2) + t2 * point.Z);
            // Both roots are computed before this test; with D < 0 they are NaN but unused, and
            // the origin is returned instead.
            if (D < 0)
            {
                return new MCvPoint3D64f(0, 0, 0);
            }
            else if (D == 0)
            {
                return P1;
            }
            else
            {
                // Of two hits, the one whose t is nearer 0.5, the midpoint between B and point, is
                // kept.
                if (Math.Abs(t1 - 0.5) < Math.Abs(t2 - 0.5))
                {
                    return P1;
                }
                else
                {
                    return P2;
                }
            }
        }

        /// <summary>
        /// alphaZ is minus atan2(X, Y) of the point, and alphaX is minus the angle between +Z and
        /// the vector from (0, 0, cz) to the point. These rotations follow camera_efector and the
        /// object rotation ahead of the translation, and TransMatrixTo6DCoordinates reads the
        /// product back as a pose.
        /// </summary>
        private RobCoord.XYZ ComputeNewSphereIntersectionPosition(MCvPoint3D64f sphereIntersectionPoint, Matrix4x4 camera_efector, float object_rotaion)
        {
            RobCoord.XYZ point;
            Matrix4x4 pointMatrix;
            double alphaZ = -Math.Atan2(sphereIntersectionPoint.X, sphereIntersectionPoint.Y);
            double alphaX = -Math.Acos((sphereIntersectionPoint.Z - cz) / Math.Sqrt(Math.Pow(sphereIntersectionPoint.X, 2) + Math.Pow(sphereIntersectionPoint.Y, 2) + Math.Pow(sphereIntersectionPoint.Z - cz, 2)));

            pointMatrix = (camera_efector) * Matrix4x4.CreateRotationZ(object_rotaion) * Matrix4x4.CreateRotationX((float)alphaX) * Matrix4x4.CreateRotationZ((float)alphaZ) *
                Matrix4x4.CreateTranslation((float)sphereIntersectionPoint.X, (float)sphereIntersectionPoint.Y, (float)sphereIntersectionPoint.Z);

            TransMatrixTo6DCoordinates(pointMatrix, out point);
            return point;
        }

        public RobCoord.XYZ ComputeNewCoordinates(MCvPoint3D64f PointInPicture, Size PictureSize, float object_rotaion, Matrix4x4 Base_efector)
        {
            RobCoord.XYZ point;
            Matrix4x4 pointMatrix;

            //Převod pixelů do milimetrů
            MCvPoint3D64f PositionFromCenter = PixelsToLengthTranslation(PointInPicture, PictureSize);

            Matrix4x4 camera_efector;
            // camera_efector undoes e_c, so the move built below acts in camera axes and is then
            // carried back through e_c and Base_efector.
            Matrix4x4.Invert(e_c, out camera_efector);
            if (objectDistToKeep != 0)
            {
                
                // Sandwiching between the inverse of e_c and e_c applies the rotation about camera
                // Z and the shift in the camera frame; depth is reduced by objectDistToKeep.
                pointMatrix = (camera_efector) * Matrix4x4.CreateRotationZ(object_rotaion) *
                    Matrix4x4.CreateTranslation
                    (
                        (float)PositionFromCenter.X,
                        (float)PositionFromCenter.Y,
                        (float)(PositionFromCenter.Z - objectDistToKeep)
                    )
                    * e_c * Base_efector;

            }
            else
            {
                // With no distance to keep, only the lateral shift and the rotation are applied.
                pointMatrix = (camera_efector) * Matrix4x4.CreateRotationZ(object_rotaion) *
                    Matrix4x4.CreateTranslation((float)PositionFromCenter.X, (float)PositionFromCenter.Y, 0)
                    * e_c * Base_efector;

            }
            TransMatrixTo6DCoordinates(pointMatrix, out point);

            // The pose is accepted when z is not negative and the position lies within
            // sphereRadius of the origin.
            if (point.z.Real >= 0 && (Math.Pow(point.x.Real, 2) + Math.Pow(point.y.Real, 2) + Math.Pow(point.z.Real, 2) <= Math.Pow(sphereRadius, 2)))
            {
                return point;
            }

            // o is the target point itself, using the full depth without objectDistToKeep, carried
            // by e_c * Base_efector.
            var o = Vector3.Transform(new Vector3((float)PositionFromCenter.X, (float)PositionFromCenter.Y, (float)PositionFromCenter.Z), e_c * Base_efector);

            // Only a target on or outside the sphere is replaced by the sphere intersection pose,
            // with rotation 0. A target inside that failed the first check keeps its pose and
            // reaches the final test unchanged.
            if (Math.Pow(o.X, 2) + Math.Pow(o.Y, 2) + Math.Pow(o.Z, 2) >= Math.Pow(sphereRadius, 2))
            {
                //Prusecik s kouli
                point = ComputeNewSphereIntersectionPosition(SphereIntersection(o), camera_efector, 0);
            }

            // A pose that still fails is returned as six zeros.
            if (point.z.Real >= 0 && (Math.Pow(point.x.Real, 2) + Math.Pow(point.y.Real, 2) + Math.Pow(point.z.Real, 2) <= Math.Pow(sphereRadius, 2)))
            {
                //Aktuální souřadnice
                return point;
            }
            else
            {
                return new EpsonC3Com.RobCoord.XYZ(0, 0, 0, 0, 0, 0);
            }

        }

    }
}
