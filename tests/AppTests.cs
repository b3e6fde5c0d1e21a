/*
 * Runs the test application end to end against a TCP peer that answers as the robot. The form
 * reads a drawn frame, connects and gets the Init reply, and takes the object from a drag in the
 * SelectROI window. One tracking step must then ask for the current position and send a Go whose
 * target follows the object. The peer's reads and the ROI drag run on other tasks, while the test
 * thread keeps the form's messages flowing with Screen.Pump.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Testovaci_aplikace_diplomka;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        /// <summary>
        /// The test application's own settings file with the robot on a peer of the test, the camera a
        /// drawn frame and the OpenCV tracker: selected object → tracking step → Go sent to the robot.
        /// </summary>
        [Fact]
        public void TrackingStep_SendsRobotAfterSelectedObject()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // the settings are filled.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string config = Path.GetTempFileName();
            // GetTempFileName has already created an empty file, so the copy has to overwrite it.
            File.Copy(typeof(MainForm).Assembly.Location + ".config", config, true);
            var settings = new Tools.Settings(config);
            settings["RobotPort"] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            settings["TrackingMethod"] = "OpenCV";
            settings["Camera"] = Screen.Save(Screen.Texture(200, 150));

            var form = new MainForm(settings);
            form.Show();
            try
            {
                form.NextFrame();
                form.Connect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(peer.GetStream());
                    var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
                    Assert.Equal("!Init", reader.ReadLine());
                    writer.Write("<Init\r\n");

                    // The drag must be started on another task before SelectObject opens the
                    // window it waits for. Pump then waits up to ten seconds for it while handling
                    // window messages. The rectangle is the drawn object: Texture(200, 150) fills
                    // 160 by 120 pixels from that corner.
                    var selecting = Screen.Select("Select Object", new Rectangle(200, 150, 160, 120));
                    form.SelectObject();
                    Screen.Pump(selecting);
                    Assert.NotNull(form.tracker);

                    form.tracking = true;
                    form.NextFrame();
                    Assert.Equal("?CurPosP", reader.ReadLine());
                    // efektor otoceny jen v U (o 30 stupnu kolem Z)
                    writer.Write("<CurPosP: 0 0 0 30 0 0\r\n");
                    // Both lines are read on a task so this thread stays free to pump messages; a
                    // Go is two lines, the command and then its six numbers.
                    var go = Task.Run(() => reader.ReadLine() + "\n" + reader.ReadLine());
                    // odpoved robota prijde pres smycku zprav okna
                    Screen.Pump(go);
                    string[] lines = go.Result.Split('\n');
                    Assert.Equal("!Go", lines[0]);
                    double[] target = lines[1].Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    Assert.Equal(6, target.Length);
                    // otoceni zustava v U a posun objektu se otaci s nim
                    Assert.InRange(target[3], 29.9, 30.1);
                    Assert.InRange(target[5], -0.1, 0.1);
                    // Rotating the target by -30 degrees undoes the U rotation and gives the
                    // offset in image axes. The object's centre (280, 210) lies (-40, -30) pixels
                    // from the 640 by 480 frame's centre (320, 240), and the ranges allow 4 pixels
                    // either way, scaled to millimetres.
                    double a = -30 * Math.PI / 180;
                    double x = target[0] * Math.Cos(a) - target[1] * Math.Sin(a), y = target[0] * Math.Sin(a) + target[1] * Math.Cos(a);
                    Assert.InRange(x, (280 - 320 - 4) * TrackerTests.MmPerPixelX, (280 - 320 + 4) * TrackerTests.MmPerPixelX);
                    Assert.InRange(y, (210 - 240 - 4) * TrackerTests.MmPerPixelY, (210 - 240 + 4) * TrackerTests.MmPerPixelY);
                }
            }
            finally
            {
                form.Close();
                listener.Stop();
            }
        }
    }
}
