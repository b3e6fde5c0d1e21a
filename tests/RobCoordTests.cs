/*
 * Checks RobCoord's range check and tool conversion on Cartesian points and joint angles.
 * CheckCoord returns false while any axis is out of range. Only when passed true does it set the
 * out-of-range axes to zero, so the next check passes.
 */
using EpsonC3Com;
using Xunit;

namespace Tests
{
    public class RobCoordTests
    {
        [Fact]
        public void CheckCoord_FlagsEveryAxisOut_NormalisesOnlyWhenAsked()
        {
            // x 500 and w 200 lie beyond the 400 and 180 that the bounds test accepts; y and z are
            // in range, since the check passes once only those two are zeroed.
            RobCoord.XYZ p = new RobCoord.XYZ(500, 300, 20, 0, 0, 200);
            Assert.False(p.CheckCoord(false));
            Assert.Equal(500, p.x.Real);
            Assert.False(p.CheckCoord(true));
            Assert.Equal(0, p.x.Real);
            Assert.Equal(0, p.w.Real);
            Assert.True(p.CheckCoord(false));

            // J6 400 is beyond the 360 accepted below, so only J6 is zeroed while J1 keeps 10.
            RobCoord.JntAngl j = new RobCoord.JntAngl(10, 0, 0, 0, 0, 400);
            Assert.False(j.CheckCoord(true));
            Assert.Equal(0, j.J6.Real);
            Assert.Equal(10, j.J1.Real);
        }

        [Fact]
        public void CheckCoord_BoundsAndRestPointAreIn()
        {
            Assert.True(new RobCoord.XYZ().CheckCoord(false)); // klidovy bod: y a z na svem minimu
            Assert.True(new RobCoord.XYZ(400, 450, 400, -180, 180, 180).CheckCoord(false));
            Assert.True(new RobCoord.JntAngl(-170, 65, 225, -200, 135, 360).CheckCoord(false));
        }

        [Fact]
        public void ConvertTool_MirrorsXAndV()
        {
            RobCoord.XYZ p = new RobCoord.XYZ(1, 2, 3, 4, 5, 6);
            RobCoord.XYZ t = p.ConvertTool();
            Assert.Equal(new double[] { -1, 2, 3, 4, -5, 6 }, new[] { t.x.Real, t.y.Real, t.z.Real, t.u.Real, t.v.Real, t.w.Real });
            Assert.Equal(1, p.x.Real);
        }
    }
}
