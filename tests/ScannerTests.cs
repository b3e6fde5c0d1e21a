/*
 * Exercises scanCONTROL2750 on a driver whose only device is 127.0.0.1. It covers connecting by
 * address or through Open, the events raised, grouped settings that must not disturb one another,
 * resolution, measuring and reading profiles, and the device list and name. It also covers
 * disconnecting and disposing. Each test makes its own scanner, mostly through Connected, and
 * disposes it at the end; tuples let several related values be compared in one assert.
 */
using System;
using Sensors.Scanners.MicroEpsilon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// scanCONTROL2750 on the stand-in driver (stubs/ScannerDriver), whose one device is 127.0.0.1.
    /// </summary>
    public class ScannerTests
    {
        const string Address = "127.0.0.1";

        /// <summary>
        /// Most tests start here; the assert stops the test at once if the device cannot be
        /// reached.
        /// </summary>
        static scanCONTROL2750 Connected()
        {
            var scanner = new scanCONTROL2750();
            Assert.True(scanner.ConnectETH(Address));
            return scanner;
        }

        [Fact]
        public void ConnectETH_ToDevice_ConnectsOnceAndSetsDefaultXRange()
        {
            var scanner = new scanCONTROL2750();
            int connected = 0;
            scanner.OnConnected += (o, e) => connected++;
            Assert.True(scanner.ConnectETH(Address));
            // A second connect on a connected scanner returns false and raises no second
            // OnConnected, which the count of 1 checks.
            Assert.False(scanner.ConnectETH(Address));
            Assert.Equal((true, 1), (scanner.Connected, connected));
            Assert.Equal(XRanges.PLUSMINUS_50, scanner.XRange);
            scanner.Dispose();
        }

        [Fact]
        public void Open_ConnectsToScannerIPSetting()
        {
            var scanner = new scanCONTROL2750();
            // Open takes no address, so it passes only if the address it uses reaches the driver's
            // device.
            scanner.Open();
            Assert.True(scanner.Connected);
            scanner.Dispose();
        }

        [Fact]
        public void ConnectETH_OtherAddress_Fails()
        {
            var scanner = new scanCONTROL2750();
            int connected = 0;
            scanner.OnConnected += (o, e) => connected++;
            Assert.False(scanner.ConnectETH("127.0.0.2"));
            Assert.Equal((false, 0), (scanner.Connected, connected));
            scanner.Dispose();
        }

        [Fact]
        public void PackedSettings_ChangeOnlyTheirOwnBits()
        {
            var s = Connected();
            Func<(uint, bool, bool)> threshold = () => (s.ReflectionThreshold, s.AmbientLightSupression, s.VideoFilter);
            // 0x1FF sets every bit of the threshold before the flags are set, so writing the
            // smaller 0x55 afterwards shows whether a threshold write clears the flags.
            s.ReflectionThreshold = 0x1FF;
            s.AmbientLightSupression = true;
            s.VideoFilter = true;
            s.ReflectionThreshold = 0x55;
            Assert.Equal((0x55u, true, true), threshold());
            s.AmbientLightSupression = false;
            Assert.Equal((0x55u, false, true), threshold());
            s.VideoFilter = false;
            Assert.Equal((0x55u, false, false), threshold());
            // 0x400 shares no bit with 0x1FF and reads back as 0 while both flags stay false, so a
            // too large value does not spill into the neighbouring settings.
            s.ReflectionThreshold = 0x400;
            Assert.Equal((0u, false, false), threshold());

            // ShutterTime and AutoShutter are checked the same way: each change must leave the
            // other value as it was.
            s.ShutterTime = 300;
            s.AutoShutter = true;
            Assert.Equal((300u, true), (s.ShutterTime, s.AutoShutter));
            s.ShutterTime = 200;
            Assert.Equal((200u, true), (s.ShutterTime, s.AutoShutter));
            s.AutoShutter = false;
            Assert.Equal((200u, false), (s.ShutterTime, s.AutoShutter));

            Func<(XRanges, NumSamples, NumSamples, bool)> filter = () => (s.XRange, s.MedianFilter, s.AverageFilter, s.InvalidPointsFilter);
            // The four filter settings are first set together, then changed one at a time, with
            // each step checking that the other three kept their values.
            s.XRange = XRanges.PLUSMINUS_100;
            s.MedianFilter = NumSamples.SAMPLES_7;
            s.AverageFilter = NumSamples.SAMPLES_7;
            s.InvalidPointsFilter = true;
            Assert.Equal((XRanges.PLUSMINUS_100, NumSamples.SAMPLES_7, NumSamples.SAMPLES_7, true), filter());
            s.XRange = XRanges.PLUSMINUS_4;
            Assert.Equal((XRanges.PLUSMINUS_4, NumSamples.SAMPLES_7, NumSamples.SAMPLES_7, true), filter());
            s.MedianFilter = NumSamples.SAMPLES_3;
            Assert.Equal((XRanges.PLUSMINUS_4, NumSamples.SAMPLES_3, NumSamples.SAMPLES_7, true), filter());
            s.AverageFilter = NumSamples.SAMPLES_5;
            Assert.Equal((XRanges.PLUSMINUS_4, NumSamples.SAMPLES_3, NumSamples.SAMPLES_5, true), filter());
            s.InvalidPointsFilter = false;
            Assert.Equal((XRanges.PLUSMINUS_4, NumSamples.SAMPLES_3, NumSamples.SAMPLES_5, false), filter());
            s.Dispose();
        }

        [Fact]
        public void Resolution_Change_SizesGetValues()
        {
            var s = Connected();
            s.Resolution = 320;
            s.Resolution = 333; // refused by the device, so 320 stays
            Assert.Equal(320u, s.Resolution);
            // Values are read only while measuring, so StartMeas comes first; the profile then
            // holds one point per resolution step, 320 here.
            Assert.True(s.StartMeas());
            Assert.Equal(320, s.GetValues().Length);
            s.Dispose();
        }

        [Fact]
        public void StartMeas_ThenGetValues_GivesResolutionPoints()
        {
            var s = Connected();
            int started = 0;
            s.OnMeasureStart += (o, e) => started++;
            Assert.Null(s.GetValues()); // not measuring yet; the link stays up
            Assert.True(s.Connected);
            s.XRange = XRanges.PLUSMINUS_20;
            Assert.True(s.StartMeas());
            XZpoint[] points = s.GetValues();
            Assert.Equal((1, (int)s.Resolution), (started, points.Length));
            // With the ±20 range, the first and last points sit at X -20 and 20, compared to 6
            // decimal places.
            Assert.Equal(-20, points[0].X, 6);
            Assert.Equal(20, points[points.Length - 1].X, 6);
            s.Dispose();
        }

        [Fact]
        public void StartMeas_Unconnected_Fails()
        {
            var s = Connected();
            s.Disconnect();
            int started = 0;
            s.OnMeasureStart += (o, e) => started++;
            // After Disconnect, starting fails, Measuring stays false and OnMeasureStart is not
            // raised.
            Assert.False(s.StartMeas());
            Assert.Equal((false, 0), (s.Measuring, started));
            s.Dispose();
        }

        [Fact]
        public void GetAvailableDevices_ListsFoundDevicesOnly()
        {
            // Each interface type lists only what the driver reports: one address for Ethernet and
            // the single entry "3" for serial.
            Assert.Equal(new[] { "127.0.0.1" }, scanCONTROL2750.GetAvailableDevices(InterfaceType.INTF_TYPE_ETHERNET));
            Assert.Equal(new[] { "3" }, scanCONTROL2750.GetAvailableDevices(InterfaceType.INTF_TYPE_SERIAL));
        }

        [Fact]
        public void DeviceName_EndsAtTerminator()
        {
            var s = new scanCONTROL2750();
            Assert.Equal("", s.DeviceName); // no device yet
            Assert.True(s.ConnectETH(Address));
            // Exact equality shows the name is cut at the driver's terminator, with no trailing
            // characters from the buffer.
            Assert.Equal("Stand-in laser profile scanner", s.DeviceName);
            s.Dispose();
        }

        [Fact]
        public void Disconnect_StopsMeasuringAndCloses()
        {
            var s = Connected();
            int closed = 0, stopped = 0;
            s.OnClosed += (o, e) => closed++;
            s.OnMeasureStop += (o, e) => stopped++;
            Assert.True(s.StartMeas());
            // Disconnecting while measuring stops the measurement too, raising OnMeasureStop and
            // OnClosed exactly once each.
            Assert.True(s.Disconnect());
            Assert.Equal((false, false, 1, 1), (s.Connected, s.Measuring, closed, stopped));
            // A second Disconnect has nothing to close and returns false.
            Assert.False(s.Disconnect());
            Assert.True(s.ConnectETH(Address)); // the same handle connects again
            s.Dispose();
        }

        [Fact]
        public void Dispose_DisconnectsAndReleasesTheHandle()
        {
            var s = Connected();
            int closed = 0;
            s.OnClosed += (o, e) => closed++;
            s.Dispose();
            // Dispose disconnects and raises OnClosed once, yet the object can still connect
            // afterwards, so it is disposed a second time.
            Assert.Equal((false, 1), (s.Connected, closed));
            Assert.True(s.ConnectETH(Address)); // a new handle is made
            s.Dispose();
        }
    }
}
