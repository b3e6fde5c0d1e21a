/*
 * Option sets for configuring trackers: feature detector, descriptor matcher, tracker algorithm
 * and marker type.
 */
namespace RoboticManipulatorTracking
{
    enum FeatureDetectorMetod
    {
        AKAZE,
        BRISK,
        KAZE,
        MSER,
        ORB,
        SIFT,
        DEFAULT,

    }
    enum MatchMakingMetod{
        BRUTEFORCE,
        FLANN
    }

    enum Trackers
    {
        CSRT,
        KCF
    }
    enum markersType
    {
        Circles,
        Biggest
    }
}
