/*
 * Lists the tracking methods the test application can select.
 */
namespace Testovaci_aplikace_diplomka
{
    enum TrackingMethod
    {
        OpenCV,
        FeatureMatching,
        Markers
    }
}
