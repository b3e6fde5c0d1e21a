/*
 * Replacement of Emgu CV on OpenCvSharp4: the feature detectors, descriptor matchers, FLANN
 * parameters, match voting and the OpenCV trackers that the project's code calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Flann;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV.Features2D
{
    public abstract class Feature2D : IDisposable
    {
        internal Cv.Feature2D Native;

        /// <summary>
        /// Detects the key points and computes their descriptors; the callers never provide key points.
        /// </summary>
        public void DetectAndCompute(IInputArray image, IInputArray mask, VectorOfKeyPoint keyPoints, Mat descriptors, bool useProvidedKeyPoints)
        {
            Native.DetectAndCompute(image.GetMat(), mask == null ? null : (Cv.InputArray)mask.GetMat(), out keyPoints.KeyPoints, descriptors.Native, useProvidedKeyPoints);
        }

        public void Dispose() => Native.Dispose();
    }

    public class SIFT : Feature2D
    {
        public SIFT(int nFeatures = 0, int nOctaveLayers = 3, double contrastThreshold = 0.04, double edgeThreshold = 10, double sigma = 1.6)
        {
            Native = Cv.Features2D.SIFT.Create(nFeatures, nOctaveLayers, contrastThreshold, edgeThreshold, sigma);
        }
    }

    public class KAZE : Feature2D
    {
        public enum Diffusivity { PmG2 = 1 }

        public KAZE(bool extended, bool upright, float threshold, int octaves, int sublevels, Diffusivity diffusivity)
        {
            Native = Cv.KAZE.Create(extended, upright, threshold, octaves, sublevels, (Cv.KAZEDiffusivityType)diffusivity);
        }
    }

    public class AKAZE : Feature2D
    {
        public enum DescriptorType { Mldb = 5 }

        public AKAZE(DescriptorType descriptorType, int descriptorSize, int descriptorChannels, float threshold, int nOctaves, int nOctaveLayers, KAZE.Diffusivity diffusivity)
        {
            Native = Cv.AKAZE.Create((Cv.AKAZEDescriptorType)descriptorType, descriptorSize, descriptorChannels, threshold, nOctaves, nOctaveLayers, (Cv.KAZEDiffusivityType)diffusivity);
        }
    }

    public class Brisk : Feature2D
    {
        public Brisk(int thresh, int octaves, float patternScale)
        {
            Native = Cv.BRISK.Create(thresh, octaves, patternScale);
        }
    }

    public class ORBDetector : Feature2D
    {
        public enum ScoreType { Harris = 0 }

        public ORBDetector(int numberOfFeatures, float scaleFactor, int nLevels, int edgeThreshold, int firstLevel, int WTK_A, ScoreType scoreType, int patchSize, int fastThreshold)
        {
            Native = Cv.ORB.Create(numberOfFeatures, scaleFactor, nLevels, edgeThreshold, firstLevel, WTK_A, (Cv.ORBScoreType)scoreType, patchSize, fastThreshold);
        }
    }

    /// <summary>
    /// Holds the added (train) descriptors; each query row is matched against them.
    /// </summary>
    public abstract class DescriptorMatcher : IDisposable
    {
        internal Cv.DescriptorMatcher Native;

        public void Add(Mat descriptors) => Native.Add(new[] { descriptors.Native });

        public void Clear() => Native.Clear();

        /// <summary>
        /// The callers pass no mask.
        /// </summary>
        public void KnnMatch(Mat queryDescriptors, VectorOfVectorOfDMatch matches, int k, IInputArray mask, bool compactResult)
        {
            matches.Matches = Native.KnnMatch(queryDescriptors.Native, k, null, compactResult);
        }

        public void Dispose() => Native.Dispose();
    }

    public class BFMatcher : DescriptorMatcher
    {
        public BFMatcher(DistanceType distanceType)
        {
            Native = new Cv.BFMatcher((Cv.NormTypes)distanceType);
        }
    }

    public class FlannBasedMatcher : DescriptorMatcher
    {
        public FlannBasedMatcher(KdTreeIndexParams indexParams, SearchParams search)
        {
            Native = new Cv.FlannBasedMatcher(indexParams.Native, search.Native);
        }
    }

    /// <summary>
    /// Filters k-nearest matches. A match's TrainIdx points into the model (template) key points and
    /// its QueryIdx into the observed (scene) key points; the mask holds one byte per query row.
    /// </summary>
    public static class Features2DToolbox
    {
        /// <summary>
        /// Clears each row whose best distance is not below uniquenessThreshold times the second best.
        /// </summary>
        public static void VoteForUniqueness(VectorOfVectorOfDMatch matches, double uniquenessThreshold, Mat mask)
        {
            byte[] rows = MaskRows(mask);
            for (int i = 0; i < rows.Length; i++)
            {
                Cv.DMatch[] row = matches.Matches[i];
                if (row.Length < 2 || row[0].Distance >= uniquenessThreshold * row[1].Distance)
                    rows[i] = 0;
            }
            mask.Native.SetArray(rows);
        }

        /// <summary>
        /// Votes each set row into a scale step (log of the size ratio, in steps of scaleIncrement) and
        /// a rotation bin (angle difference, rotationBins to a turn); keeps only the rows in the most
        /// voted pair and returns how many rows stay set.
        /// </summary>
        public static int VoteForSizeAndOrientation(VectorOfKeyPoint modelKeyPoints, VectorOfKeyPoint observedKeyPoints, VectorOfVectorOfDMatch matches, Mat mask, double scaleIncrement, int rotationBins)
        {
            byte[] rows = MaskRows(mask);
            var votes = new Dictionary<int, Tuple<int, int>>();
            for (int i = 0; i < rows.Length; i++)
            {
                if (rows[i] == 0)
                    continue;
                Cv.KeyPoint model = modelKeyPoints.KeyPoints[matches.Matches[i][0].TrainIdx];
                Cv.KeyPoint observed = observedKeyPoints.KeyPoints[matches.Matches[i][0].QueryIdx];
                int scale = (int)Math.Round(Math.Log(observed.Size / model.Size) / Math.Log(scaleIncrement));
                double rotation = ((observed.Angle - model.Angle) % 360 + 360) % 360;
                votes[i] = Tuple.Create(scale, (int)Math.Round(rotation * rotationBins / 360) % rotationBins);
            }
            if (votes.Count == 0)
                return 0;
            Tuple<int, int> best = votes.Values.GroupBy(v => v).OrderByDescending(g => g.Count()).First().Key;
            foreach (var vote in votes)
                if (!vote.Value.Equals(best))
                    rows[vote.Key] = 0;
            mask.Native.SetArray(rows);
            return rows.Count(r => r != 0);
        }

        /// <summary>
        /// RANSAC homography from the model to the observed points of the set rows, or null where
        /// there are fewer than four or none is found.
        /// </summary>
        public static Mat GetHomographyMatrixFromMatchedFeatures(VectorOfKeyPoint model, VectorOfKeyPoint observed, VectorOfVectorOfDMatch matches, Mat mask, double ransacReprojThreshold)
        {
            byte[] rows = MaskRows(mask);
            var set = Enumerable.Range(0, rows.Length).Where(i => rows[i] != 0).Select(i => matches.Matches[i][0]).ToArray();
            if (set.Length < 4)
                return null;
            Cv.Mat homography = Cv.Cv2.FindHomography(
                set.Select(m => new Cv.Point2d(model.KeyPoints[m.TrainIdx].Pt.X, model.KeyPoints[m.TrainIdx].Pt.Y)),
                set.Select(m => new Cv.Point2d(observed.KeyPoints[m.QueryIdx].Pt.X, observed.KeyPoints[m.QueryIdx].Pt.Y)),
                Cv.HomographyMethods.Ransac, ransacReprojThreshold);
            return homography.Empty() ? null : new Mat(homography);
        }

        private static byte[] MaskRows(Mat mask)
        {
            mask.Native.GetArray(out byte[] rows);
            return rows;
        }
    }
}

namespace Emgu.CV.Flann
{
    public class KdTreeIndexParams
    {
        internal Cv.Flann.IndexParams Native;
        public KdTreeIndexParams(int trees = 4) { Native = new Cv.Flann.KDTreeIndexParams(trees); }
    }

    public class SearchParams
    {
        internal Cv.Flann.SearchParams Native;
        public SearchParams(int checks = 32, double eps = 0, bool sorted = true) { Native = new Cv.Flann.SearchParams(checks, (float)eps, sorted); }
    }
}

namespace Emgu.CV.Tracking
{
    /// <summary>
    /// An OpenCV single object tracker: Init on the first frame, Update on each next one.
    /// </summary>
    public abstract class Tracker : IDisposable
    {
        internal Cv.Tracker Native;

        public void Init(IInputArray image, Rectangle boundingBox)
        {
            Native.Init(image.GetMat(), new Cv.Rect(boundingBox.X, boundingBox.Y, boundingBox.Width, boundingBox.Height));
        }

        public bool Update(IInputArray image, out Rectangle boundingBox)
        {
            var box = new Cv.Rect();
            bool found = Native.Update(image.GetMat(), ref box);
            boundingBox = new Rectangle(box.X, box.Y, box.Width, box.Height);
            return found;
        }

        public void Dispose() => Native.Dispose();
    }

    public class TrackerCSRT : Tracker
    {
        public TrackerCSRT() { Native = Cv.Tracking.TrackerCSRT.Create(); }
    }

    public class TrackerKCF : Tracker
    {
        public TrackerKCF() { Native = Cv.Tracking.TrackerKCF.Create(); }
    }
}
