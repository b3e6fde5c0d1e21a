using System;
using System.Drawing;
using System.Numerics;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Features2D;
using Emgu.CV.Flann;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using static EpsonC3Com.RobCoord;

namespace RoboticManipulatorTracking
{
    class FeatureMatchingTracker : TrackerInterface
    {
        Feature2D featureDetector { get; set; }
        DescriptorMatcher matcher { get; set; }
        Matrix4x4 e_c { get; set; }
        private FeatureDetectorMetod detectorMethod;
        private MatchMakingMetod matchingMethod;
        private Image<Gray, byte> selectedImage;
        public PointF[] points { get; set; }
        public KdTreeIndexParams indexParam { get; set; } = new KdTreeIndexParams(5);
        public SearchParams searchParam { get; set; } = new SearchParams(32, 0, true);
        public bool initialized { get; set; } = false;
        public double cameraAngleX { get; set; } = 1.0611157735644061;
        public double cameraAngleY { get; set; } = 0.8290137494185689;
        public double objectDistToKeep { get; set; } = 0d;
        public double sphereRadius { get; set; } = 800d;

        public FeatureMatchingTracker() : base()
        {
            #region default detection and matching method
            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
            matcher = new FlannBasedMatcher(indexParam, searchParam);
            detectorMethod = FeatureDetectorMetod.SIFT;
            matchingMethod = MatchMakingMetod.FLANN;
            #endregion
        }

        public FeatureMatchingTracker(FeatureDetectorMetod detectorMethod, MatchMakingMetod matchingMethod, KdTreeIndexParams indexParam,
            SearchParams searchParam, double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 800d)
        {
            this.indexParam = indexParam;
            this.searchParam = searchParam;

            #region camera parameters
            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
            #endregion

            #region setting detector and matcher
            switch (matchingMethod)
            {
                case MatchMakingMetod.BRUTEFORCE:
                    switch (detectorMethod)
                    {
                        case FeatureDetectorMetod.AKAZE:
                            featureDetector = new AKAZE(AKAZE.DescriptorType.Mldb, 0, 3, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                            matcher = new BFMatcher(DistanceType.Hamming);
                            this.detectorMethod = FeatureDetectorMetod.AKAZE;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.BRISK:
                            featureDetector = new Emgu.CV.Features2D.Brisk(30, 3, 1.0f);
                            matcher = new BFMatcher(DistanceType.Hamming);
                            this.detectorMethod = FeatureDetectorMetod.BRISK;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.KAZE:
                            featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                            matcher = new BFMatcher(DistanceType.L2);
                            this.detectorMethod = FeatureDetectorMetod.KAZE;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.ORB:
                            featureDetector = new ORBDetector(500, 1.2f, 8, 31, 0, 2, ORBDetector.ScoreType.Harris, 31, 20);
                            matcher = new BFMatcher(DistanceType.Hamming);
                            this.detectorMethod = FeatureDetectorMetod.ORB;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.SIFT:
                            featureDetector = new SIFT(0, 3, 0.06, 8, 1.6);
                            matcher = new BFMatcher(DistanceType.L2);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        default:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new BFMatcher(DistanceType.L2);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                    }
                    break;
                case MatchMakingMetod.FLANN:
                    switch (detectorMethod)
                    {
                        case FeatureDetectorMetod.KAZE:
                            featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                            matcher = new FlannBasedMatcher(indexParam, searchParam);
                            this.detectorMethod = FeatureDetectorMetod.KAZE;
                            this.matchingMethod = MatchMakingMetod.FLANN;
                            break;
                        case FeatureDetectorMetod.SIFT:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new FlannBasedMatcher(indexParam, searchParam);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.FLANN;
                            break;
                        default:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new FlannBasedMatcher(indexParam, searchParam);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.FLANN;
                            break;
                    }
                    break;
                default:
                    featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                    matcher = new FlannBasedMatcher(indexParam, searchParam);
                    this.detectorMethod = FeatureDetectorMetod.SIFT;
                    this.matchingMethod = MatchMakingMetod.FLANN;
                    break;
            }
            #endregion
        }

        public FeatureMatchingTracker(FeatureDetectorMetod detectorMethod, MatchMakingMetod matchingMethod,
            double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 800d)
        {
            #region camera parameters
            this.cameraAngleX = cameraAngleX;
            this.cameraAngleY = cameraAngleY;
            this.objectDistToKeep = objectDistToKeep;
            this.sphereRadius = sphereRadius;
            #endregion

            #region setting detector and matcher
            switch (matchingMethod)
            {
                case MatchMakingMetod.BRUTEFORCE:
                    switch (detectorMethod)
                    {
                        case FeatureDetectorMetod.AKAZE:
                            featureDetector = new AKAZE(AKAZE.DescriptorType.Mldb, 0, 3, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                            matcher = new BFMatcher(DistanceType.Hamming);
                            this.detectorMethod = FeatureDetectorMetod.AKAZE;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.BRISK:
                            featureDetector = new Emgu.CV.Features2D.Brisk(30, 3, 1.0f);
                            matcher = new BFMatcher(DistanceType.Hamming);
                            this.detectorMethod = FeatureDetectorMetod.BRISK;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.KAZE:
                            featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                            matcher = new BFMatcher(DistanceType.L2);
                            this.detectorMethod = FeatureDetectorMetod.KAZE;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.ORB:
                            featureDetector = new ORBDetector(500, 1.2f, 8, 31, 0, 2, ORBDetector.ScoreType.Harris, 31, 20);
                            matcher = new BFMatcher(DistanceType.Hamming);
                            this.detectorMethod = FeatureDetectorMetod.ORB;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        case FeatureDetectorMetod.SIFT:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new BFMatcher(DistanceType.L2);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                        default:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new BFMatcher(DistanceType.L2);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.BRUTEFORCE;
                            break;
                    }
                    break;
                case MatchMakingMetod.FLANN:
                    switch (detectorMethod)
                    {
                        case FeatureDetectorMetod.KAZE:
                            featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                            matcher = new FlannBasedMatcher(indexParam, searchParam);
                            this.detectorMethod = FeatureDetectorMetod.KAZE;
                            this.matchingMethod = MatchMakingMetod.FLANN;
                            break;
                        case FeatureDetectorMetod.SIFT:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new FlannBasedMatcher(indexParam, searchParam);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.FLANN;
                            break;
                        default:
                            featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                            matcher = new FlannBasedMatcher(indexParam, searchParam);
                            this.detectorMethod = FeatureDetectorMetod.SIFT;
                            this.matchingMethod = MatchMakingMetod.FLANN;
                            break;
                    }
                    break;
                default:
                    featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                    matcher = new FlannBasedMatcher(indexParam, searchParam);
                    this.detectorMethod = FeatureDetectorMetod.SIFT;
                    this.matchingMethod = MatchMakingMetod.FLANN;
                    break;
            }
            #endregion
        }

        public bool initialize(Image<Bgr, byte> img)
        {
            // zobrazeni okna pro vybrani objektu
            Rectangle windowSize = CvInvoke.SelectROI("Select Object", img, true, false);

            // ulozeni obrazu objektu, pokud je vybrán
            if (!windowSize.IsEmpty)
            {
                img.ROI = windowSize;
                selectedImage = img.Convert<Gray, byte>().Copy();
                img.ROI = Rectangle.Empty;
                CvInvoke.DestroyWindow("Select Object");
                initialized = true;
                return true;
            }
            else
            {
                CvInvoke.DestroyWindow("Select Object");
                initialized = false;
                return false;
            }
        }

        private static PointF LineIntersection(LineSegment2DF line1, LineSegment2DF line2)
        {
            float A1 = line1.P2.Y - line1.P1.Y;
            float B1 = line1.P1.X - line1.P2.X;
            float C1 = (A1 * line1.P1.X) + (B1 * line1.P1.Y);

            float A2 = line2.P2.Y - line2.P1.Y;
            float B2 = line2.P1.X - line2.P2.X;
            float C2 = (A2 * line2.P1.X) + (B2 * line2.P1.Y);

            float det = A1 * B2 - A2 * B1;
            if (det == 0)
            {
                return new PointF(float.NaN, float.NaN); // zdi jsou rovnobezne
            }
            else
            {
                return new PointF((B2 * C1 - B1 * C2) / det, (A1 * C2 - A2 * C1) / det);
            }
        }

        private PointF[] MatchImageBrurteForce(Image<Gray, byte> templateImage, Image<Gray, byte> sceneImage)
        {
            // pro ulozeni souradnic hranic object v kamere
            PointF[] box = null;

            // pro ulozeni transformacni hustograficke matice
            Mat homography = null;

            // sbirky keypointu pro hledany objekt a nalezeny objekt
            VectorOfKeyPoint keypointsTemplate = new VectorOfKeyPoint();
            VectorOfKeyPoint keypointsScene = new VectorOfKeyPoint();

            // nalezene deskriptory v obrazech pro hledany objekt a nalezeny objekt
            Mat descriptorsTemplate = new Mat();
            Mat descriptorsScene = new Mat();

            // mask pro nalezene parry bodu
            Mat mask;

            // pocet nejlepsich shod na kterych se provadi test
            int k = 2;

            // shoda menší, než 0.8, nebo nemá ekvivalent, ponecha se
            double uniquenessThreshold = 0.8;

            // nalezene dvojice nejblizsich sosedu
            VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch();

            // vypocet a vykresleni poictu keypointu a descriptoru v hledanem objektu
            featureDetector.DetectAndCompute(templateImage, null, keypointsTemplate, descriptorsTemplate, false);

            // vypocet a vykresleni poictu keypointu a descriptoru v nalezenem objektu       
            featureDetector.DetectAndCompute(sceneImage, null, keypointsScene, descriptorsScene, false);

            // porovnani descriptoru
            matcher.Clear();
            matcher.Add(descriptorsTemplate);
            matcher.KnnMatch(descriptorsScene, matches, k, null, false);

            // hledani shod nejlepsi kandidat ma zlepseni oproti dalsimu kandidatovi alespon 0.8-krat
            mask = new Mat(matches.Size, 1, DepthType.Cv8U, 1);
            mask.SetTo(new MCvScalar(255));
            Features2DToolbox.VoteForUniqueness(matches, uniquenessThreshold, mask);

            // pokud je mene jak 4 body, nemusime hledat transformaci
            int nonZeroCount = CvInvoke.CountNonZero(mask);
            if (nonZeroCount >= 4)
            {
                nonZeroCount = Features2DToolbox.VoteForSizeAndOrientation(keypointsTemplate, keypointsScene, matches, mask, 1.5, 36);
            }
            if (nonZeroCount >= 4)
            {
                homography = Features2DToolbox.GetHomographyMatrixFromMatchedFeatures(keypointsTemplate, keypointsScene, matches, mask, 3);
            }

            if (homography != null)
            {
                Rectangle rect = new Rectangle(Point.Empty, templateImage.Size);
                PointF[] pts = new PointF[]
                {
                    new PointF(rect.Left, rect.Bottom),
                    new PointF(rect.Right, rect.Bottom),
                    new PointF(rect.Right, rect.Top),
                    new PointF(rect.Left, rect.Top)
                };
                pts = CvInvoke.PerspectiveTransform(pts, homography);
                box = pts;
            }

            return box;
        }

        private static PointF[] MatchImageBrurteForce(Image<Gray, byte> templateImage, Image<Gray, byte> sceneImage, FeatureDetectorMetod method)
        {
            // pro ulozeni souradnic hranic object v kamere
            PointF[] box = null;

            // pro ulozeni transformacni hustograficke matice
            Mat homography = null;

            // sbirky keypointu pro hledany objekt a nalezeny objekt       
            VectorOfKeyPoint keypointsTemplate = new VectorOfKeyPoint();
            VectorOfKeyPoint keypointsScene = new VectorOfKeyPoint();

            // nalezene deskriptory v obrazech pro hledany objekt a nalezeny objekt
            Mat descriptorsTemplate = new Mat();
            Mat descriptorsScene = new Mat();

            // mask pro nalezene parry bodu
            Mat mask;

            // pocet nejlepsich shod na kterych se provadi test
            int k = 2;

            // shoda menší, než 0.8, nebo nemá ekvivalent, ponecha se
            double uniquenessThreshold = 0.8;

            // nalezene dvojice nejblizsich sosedu
            VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch();

            // nastaveni detektoru a matcheru
            Feature2D featureDetector;
            BFMatcher matcher;
            switch (method)
            {
                case FeatureDetectorMetod.AKAZE:
                    featureDetector = new AKAZE(AKAZE.DescriptorType.Mldb, 0, 3, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                    matcher = new BFMatcher(DistanceType.Hamming);
                    break;
                case FeatureDetectorMetod.BRISK:
                    featureDetector = new Emgu.CV.Features2D.Brisk(30, 3, 1.0f);
                    matcher = new BFMatcher(DistanceType.Hamming);
                    break;
                case FeatureDetectorMetod.KAZE:
                    featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                    matcher = new BFMatcher(DistanceType.L2);
                    break;
                case FeatureDetectorMetod.ORB:
                    featureDetector = new ORBDetector(500, 1.2f, 8, 31, 0, 2, ORBDetector.ScoreType.Harris, 31, 20);
                    matcher = new BFMatcher(DistanceType.Hamming);
                    break;
                case FeatureDetectorMetod.SIFT:
                    featureDetector = new SIFT(0, 3, 0.06, 8, 1.6);
                    matcher = new BFMatcher(DistanceType.L2);
                    break;
                default:
                    featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                    matcher = new BFMatcher(DistanceType.L2);
                    break;
            }

            // vypocet a vykresleni poictu keypointu a descriptoru v hledanem objektu
            featureDetector.DetectAndCompute(templateImage, null, keypointsTemplate, descriptorsTemplate, false);

            // vypocet a vykresleni poictu keypointu a descriptoru v nalezenem objektu       
            featureDetector.DetectAndCompute(sceneImage, null, keypointsScene, descriptorsScene, false);

            // porovnani descriptoru
            matcher.Add(descriptorsTemplate);
            matcher.KnnMatch(descriptorsScene, matches, k, null, false);

            // hledani shod nejlepsi kandidat ma zlepseni oproti dalsimu kandidatovi alespon 0.8-krat
            mask = new Mat(matches.Size, 1, DepthType.Cv8U, 1);
            mask.SetTo(new MCvScalar(255));
            Features2DToolbox.VoteForUniqueness(matches, uniquenessThreshold, mask);

            // pokud je mene jak 20 vsech shod (obraz se dost posunul), nemusime hledat transformaci
            int nonZeroCount = CvInvoke.CountNonZero(mask);
            if (nonZeroCount >= 20)
            {
                nonZeroCount = Features2DToolbox.VoteForSizeAndOrientation(keypointsTemplate, keypointsScene, matches, mask, 1.5, 72);
            }
            if (nonZeroCount >= 20)
            {
                homography = Features2DToolbox.GetHomographyMatrixFromMatchedFeatures(keypointsTemplate, keypointsScene, matches, mask, 8);
            }

            if (homography != null)
            {
                Rectangle rect = new Rectangle(Point.Empty, templateImage.Size);
                PointF[] pts = new PointF[]
                {
                    new PointF(rect.Left, rect.Bottom),
                    new PointF(rect.Right, rect.Bottom),
                    new PointF(rect.Right, rect.Top),
                    new PointF(rect.Left, rect.Top)
                };
                pts = CvInvoke.PerspectiveTransform(pts, homography);
                box = pts;
            }

            return box;
        }

        private static PointF[] MatchImageFLANN(Image<Gray, byte> templateImage, Image<Gray, byte> sceneImage, FeatureDetectorMetod method)
        {
            // pro ulozeni souradnic hranic object v kamere
            PointF[] box = null;

            // pro ulozeni transformacni hustograficke matice
            Mat homography = null;

            // sbirky keypointu pro hledany objekt a nalezeny objekt
            VectorOfKeyPoint keypointsTemplate = new VectorOfKeyPoint();
            VectorOfKeyPoint keypointsScene = new VectorOfKeyPoint();

            // nalezene deskriptory v obrazech pro hledany objekt a nalezeny objekt
            Mat descriptorsTemplate = new Mat();
            Mat descriptorsScene = new Mat();

            // mask pro nalezene parry bodu
            Mat mask;

            // pocet nejlepsich shod na kterych se provadi test
            int k = 2;

            // shoda menší než 0.9, nebo nemá ekvivalent, ponecha se
            double uniquenessThreshold = 0.9;

            // nalezene dvojice nejblizsich sosedu
            VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch();

            // nastaveni detektoru
            Feature2D featureDetector;
            switch (method)
            {
                case FeatureDetectorMetod.KAZE:
                    featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                    break;
                case FeatureDetectorMetod.SIFT:
                    featureDetector = new SIFT(0, 3, 0.06, 8, 1.6);
                    break;
                default:
                    featureDetector = new SIFT(0, 3, 0.04, 10, 1.6);
                    break;
            }

            // vypocet a vykresleni poictu keypointu a descriptoru v hledanem objektu
            featureDetector.DetectAndCompute(templateImage, null, keypointsTemplate, descriptorsTemplate, false);

            // vypocet a vykresleni poictu keypointu a descriptoru v nalezenem objektu       
            featureDetector.DetectAndCompute(sceneImage, null, keypointsScene, descriptorsScene, false);

            // porovnani descriptoru
            KdTreeIndexParams indexParam = new KdTreeIndexParams(5);
            SearchParams searchParam = new SearchParams(32, 0, true);
            FlannBasedMatcher matcher = new FlannBasedMatcher(indexParam, searchParam);
            matcher.Add(descriptorsTemplate);
            matcher.KnnMatch(descriptorsScene, matches, k, null, false);

            // hledani shod nejlepsi kandidat ma zlepseni oproti dalsimu kandidatovi alespon 0.9-krat
            mask = new Mat(matches.Size, 1, DepthType.Cv8U, 1);
            mask.SetTo(new MCvScalar(255));
            Features2DToolbox.VoteForUniqueness(matches, uniquenessThreshold, mask);

            // pokud je mene jak 100 ci 30 bodu, nemusime hledat transformaci
            int nonZeroCount = CvInvoke.CountNonZero(mask);
            if (nonZeroCount >= 100)
            {
                nonZeroCount = Features2DToolbox.VoteForSizeAndOrientation(keypointsTemplate, keypointsScene, matches, mask, 1.5, 72);
            }
            if (nonZeroCount >= 30)
            {
                homography = Features2DToolbox.GetHomographyMatrixFromMatchedFeatures(keypointsTemplate, keypointsScene, matches, mask, 3);
            }

            if (homography != null)
            {
                Rectangle rect = new Rectangle(Point.Empty, templateImage.Size);
                PointF[] pts = new PointF[]
                {
                    new PointF(rect.Left, rect.Bottom),
                    new PointF(rect.Right, rect.Bottom),
                    new PointF(rect.Right, rect.Top),
                    new PointF(rect.Left, rect.Top)
                };
                pts = CvInvoke.PerspectiveTransform(pts, homography);

                // test spravneho urcení obrazu, nesmi to bez tto jit 
                Point[] ps = Array.ConvertAll(pts, Point.Round);
                LineSegment2DF diagonal1 = new LineSegment2DF(ps[0], ps[2]);
                LineSegment2DF diagonal2 = new LineSegment2DF(ps[1], ps[3]);
                PointF intersection = LineIntersection(diagonal1, diagonal2); //pt je prusecik diagonal
                PointF intersection2 = new PointF(sceneImage.Width / 2, sceneImage.Height / 2); //pt je stred obrazu
                LineSegment2DF distance = new LineSegment2DF(intersection, intersection2);
                if (distance.Length > sceneImage.Width / 4) //vzdalenost prusecniku diagonal od stredu obrazu
                {
                    return box;
                }

                box = pts;
            }
            return box;
        }

        private PointF[] MatchImageFLANN(Image<Gray, byte> templateImage, Image<Gray, byte> sceneImage)
        {
            // pro ulozeni souradnic hranic object v kamere
            PointF[] box = null;

            // pro ulozeni transformacni hustograficke matice
            Mat homography = null;

            // sbirky keypointu pro hledany objekt a nalezeny objekt
            VectorOfKeyPoint keypointsTemplate = new VectorOfKeyPoint();
            VectorOfKeyPoint keypointsScene = new VectorOfKeyPoint();

            // nalezene deskriptory v obrazech pro hledany objekt a nalezeny objekt
            Mat descriptorsTemplate = new Mat();
            Mat descriptorsScene = new Mat();

            // mask pro nalezene parry bodu
            Mat mask;

            // pocet nejlepsich shod na kterych se provadi test
            int k = 2;

            // shoda menší než 0.9, nebo nemá ekvivalent, ponecha se
            double uniquenessThreshold = 0.9;

            // nalezene dvojice nejblizsich sosedu
            VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch();

            // vypocet a vykresleni poictu keypointu a descriptoru v hledanem objektu
            featureDetector.DetectAndCompute(templateImage, null, keypointsTemplate, descriptorsTemplate, false);

            // vypocet a vykresleni poictu keypointu a descriptoru v nalezenem objektu       
            featureDetector.DetectAndCompute(sceneImage, null, keypointsScene, descriptorsScene, false);

            // porovnani descriptoru
            matcher.Clear();
            matcher.Add(descriptorsTemplate);
            matcher.KnnMatch(descriptorsScene, matches, k, null, false);

            // hledani shod nejlepsi kandidat ma zlepseni oproti dalsimu kandidatovi alespon 0.9-krat
            mask = new Mat(matches.Size, 1, DepthType.Cv8U, 1);
            mask.SetTo(new MCvScalar(255));
            Features2DToolbox.VoteForUniqueness(matches, uniquenessThreshold, mask);

            // pokud je mene jak 4 body, nemusime hledat transformaci
            int nonZeroCount = CvInvoke.CountNonZero(mask);
            if (nonZeroCount >= 4)
            {
                nonZeroCount = Features2DToolbox.VoteForSizeAndOrientation(keypointsTemplate, keypointsScene, matches, mask, 1.5, 36);
            }
            if (nonZeroCount >= 4)
            {
                homography = Features2DToolbox.GetHomographyMatrixFromMatchedFeatures(keypointsTemplate, keypointsScene, matches, mask, 3);
            }

            if (homography != null)
            {
                Rectangle rect = new Rectangle(Point.Empty, templateImage.Size);
                PointF[] pts = new PointF[]
                {
                    new PointF(rect.Left, rect.Bottom),
                    new PointF(rect.Right, rect.Bottom),
                    new PointF(rect.Right, rect.Top),
                    new PointF(rect.Left, rect.Top)
                };
                pts = CvInvoke.PerspectiveTransform(pts, homography);
                box = pts;
            }
            return box;
        }

        /// <summary>
        /// Pokud je pozicioner nastaven jiný materix, než udavaji vyrobci, zde je mozne zadat materix, ktery uziva kod
        /// </summary>
        /// <param name="roll_E_C">roll Camera v Efektoru</param>
        /// <param name="pitch_E_C">pitch Camera v Efektoru</param>
        /// <param name="yaw_E_C">yaw Camera v Efektoru</param>
        /// <param name="x_E_C">x Camera v Efektoru</param>
        /// <param name="y_E_C">y Camera v Efektoru</param>
        /// <param name="z_E_C">z Camera v Efektoru</param>
        public void SetEfectorCameraMatrix(float roll_E_C, float pitch_E_C, float yaw_E_C, float x_E_C, float y_E_C, float z_E_C)
        {
            e_c =    Matrix4x4.CreateRotationX(yaw_E_C) * Matrix4x4.CreateRotationY(pitch_E_C) * Matrix4x4.CreateRotationZ(roll_E_C) *
                     Matrix4x4.CreateTranslation(x_E_C, y_E_C, z_E_C); //Rotate about axes in order: x, y, z.           
        }

        /// <summary>
        /// Navraci souradnice v systemu post bazove
        /// </summary>
        /// <param name="img">Aktualni obraz sledovaneho objektu</param>
        /// <param name="objectDist">vzdalenost objektu od kamer</param>
        /// <param name="roll_B_E">roll efektoru</param>
        /// <param name="pitch_B_E">pitch efektoru</param>
        /// <param name="yaw_B_E">yaw efektoru</param>
        /// <param name="x_B_E">x efektoru</param>
        /// <param name="y_B_E">y efektoru</param>
        /// <param name="z_B_E">z efektoru</param>
        /// <param name="newSysCoor">Vypočtens souradnice v post-bazovem systemu</param>
        /// <returns>navraci true uspěšné určení polohy, false když to není mozne z obrazu urcit</returns>
        public bool GetNewEfectorCoordiantes(Image<Bgr, byte> img, double objectDist,
            float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out XYZ newSysCoor)
        {
            #region try take new data from camera
            if (initialized)
            {
                switch (matchingMethod)
                {
                    case MatchMakingMetod.FLANN:
                        points = MatchImageFLANN(selectedImage, img.Convert<Gray, byte>(), detectorMethod);
                        break;
                    case MatchMakingMetod.BRUTEFORCE:
                        points = MatchImageBrurteForce(selectedImage, img.Convert<Gray, byte>());
                        break;
                    default:
                        points = MatchImageFLANN(selectedImage, img.Convert<Gray, byte>());
                        break;
                }
                #endregion

                #region convert new picture position to new coordinates
                if (points != null)
                {
                    // prusecik diagonal (stred) vybraneho obrazu pro meření
                    LineSegment2DF diagonal1 = new LineSegment2DF(points[0], points[2]);
                    LineSegment2DF diagonal2 = new LineSegment2DF(points[1], points[3]);
                    PointF intersection = LineIntersection(diagonal1, diagonal2);

                    // zadání bodu v souřadněném systému camer
                    MCvPoint3D64f c = new MCvPoint3D64f(intersection.X, intersection.Y, objectDist);

                    // objekt pro přepocet kameroveho systemu na post-bazovy
                    EfektorCoordinates p = new EfektorCoordinates(e_c, cameraAngleX, cameraAngleY, objectDistToKeep, sphereRadius);

                    // umisteni efektoru v post-bazove soustave, ostatni parmetry jsou odvozeny
                    Matrix4x4 xyz = Matrix4x4.CreateRotationX(yaw_B_E) * Matrix4x4.CreateRotationY(pitch_B_E) * Matrix4x4.CreateRotationZ(roll_B_E) *
                        Matrix4x4.CreateTranslation(x_B_E, y_B_E, z_B_E);

                    // navrácení hodnoty v post-bazovem systemu
                    newSysCoor = p.ComputeNewCoordinates(c, img.Size, 0, xyz);

                    if (newSysCoor.u.Real == 0 && newSysCoor.v.Real == 0 && newSysCoor.w.Real == 0 &&
                        newSysCoor.x.Real == 0 && newSysCoor.y.Real == 0 && newSysCoor.z.Real == 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            newSysCoor = new XYZ(0, 0, 0, 0, 0, 0);
            return false;
            #endregion
        }

        /// <summary>
        /// Navraci souradnice v systemu post bazove
        /// </summary>
        /// <param name="img">Aktualni obraz sledovaneho objektu</param>
        /// <param name="objectDist">vzdalenost objektu od kamer</param>
        /// <param name="roll_B_E">roll efektoru</param>
        /// <param name="pitch_B_E">pitch efektoru</param>
        /// <param name="yaw_B_E">yaw efektoru</param>
        /// <param name="x_B_E">x efektoru</param>
        /// <param name="y_B_E">y efektoru</param>
        /// <param name="z_B_E">z efektoru</param>
        /// <param name="newSysCoor">Vypočtens souradnice v post-bazovem systemu</param>
        /// <param name="cameraAngleX">uhel zorneho pole v ose X, stupne</param>
        /// <param name="cameraAngleY">uhel zorneho pole v ose Y, stupne</param>
        /// <param name="objectDistToKeep">Vzdálenost objektu od roviny kamer v x, která bude umístěna na objekt</param>
        /// <param name="sphereRadius">Polomer sfery, po které z dat vypočte roziti sceny na objektem v dane vzdalenosti</param>
        /// <returns>navraci true uspěšné určení polohy, false když to není mozne z obrazu urcit</returns>
        public bool GetNewEfectorCoordiantes(Image<Bgr, byte> img, double objectDist,
            float roll_B_E, float pitch_B_E, float yaw_B_E, float x_B_E, float y_B_E, float z_B_E, out XYZ newSysCoor,
            double cameraAngleX = 1.0611157735644061, double cameraAngleY = 0.8290137494185689, double objectDistToKeep = 0, double sphereRadius = 800d)
        {
            #region try take new data from camera
            if (initialized)
            {
                switch (matchingMethod)
                {
                    case MatchMakingMetod.FLANN:
                        points = MatchImageFLANN(selectedImage, img.Convert<Gray, byte>(), detectorMethod);
                        break;
                    case MatchMakingMetod.BRUTEFORCE:
                        points = MatchImageBrurteForce(selectedImage, img.Convert<Gray, byte>());
                        break;
                    default:
                        points = MatchImageFLANN(selectedImage, img.Convert<Gray, byte>());
                        break;
                }
                #endregion

                #region convert new picture position to new coordinates
                if (points != null)
                {
                    // prusecik diagonal (stred) vybraneho obrazu pro meření
                    LineSegment2DF diagonal1 = new LineSegment2DF(points[0], points[2]);
                    LineSegment2DF diagonal2 = new LineSegment2DF(points[1], points[3]);
                    PointF intersection = LineIntersection(diagonal1, diagonal2);
                    PointF intersection2 = new PointF(img.Width / 2, img.Height / 2); //pt je stred obrazu
                    LineSegment2DF distance = new LineSegment2DF(intersection, intersection2);
                    if (distance.Length > 450) //vzdalenost prusecniku diagonal od stredu obrazu
                    {
                        newSysCoor = new XYZ(0, 0, 0, 0, 0, 0); 
                        return false;
                    }

                    // zadání bodu v souřadněném systému camer
                    MCvPoint3D64f c = new MCvPoint3D64f(intersection.X, intersection.Y, objectDist);

                    // objekt pro přepocet kameroveho systemu na post-bazovy
                    EfektorCoordinates p = new EfektorCoordinates(e_c, cameraAngleX, cameraAngleY, objectDistToKeep, sphereRadius);

                    // umisteni efektoru v post-bazove soustave, ostatni parmetry jsou odvozeny
                    Matrix4x4 xyz = Matrix4x4.CreateRotationX(yaw_B_E) * Matrix4x4.CreateRotationY(pitch_B_E) * Matrix4x4.CreateRotationZ(roll_B_E) *
                        Matrix4x4.CreateTranslation(x_B_E, y_B_E, z_B_E);

                    // navrácení hodnoty v post-bazovem systemu
                    newSysCoor = p.ComputeNewCoordinates(c, img.Size, 0, xyz);

                    if (newSysCoor.u.Real == 0 && newSysCoor.v.Real == 0 && newSysCoor.w.Real == 0 &&
                        newSysCoor.x.Real == 0 && newSysCoor.y.Real == 0 && newSysCoor.z.Real == 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            newSysCoor = new XYZ(0, 0, 0, 0, 0, 0);
            return false;
            #endregion
        }

    }
}
