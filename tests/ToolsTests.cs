/*
 * Tests the Tools helpers: an appSettings XML file read and written by key, saving and loading a
 * two-dimensional double array, grey-scale conversion of a bitmap, converting ScanModes to and
 * from letter strings, and the executable and data paths.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static RoScanTools;

namespace Tests
{
    public class ToolsTests
    {
        [Fact]
        public void Settings_ReadWriteAndAddKeys()
        {
            string path = Path.GetTempFileName();
            // The file holds a single key, so any other key must read as an empty string.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"RobotIP\" value=\"127.0.0.1\" /></appSettings></configuration>");
            var settings = new Tools.Settings(path);
            Assert.Equal("127.0.0.1", settings["RobotIP"]);
            Assert.Equal("", settings["Missing"]);

            settings["RobotIP"] = "127.0.0.2";
            // An apostrophe in a key must survive the write, and a prefix of that key ("Key with")
            // must not match it.
            settings["Key with 'quote'"] = "x";
            // A second Settings object reads the file again, proving that the writes through the
            // indexer were saved to disk.
            var again = new Tools.Settings(path);
            Assert.Equal("127.0.0.2", again["RobotIP"]);
            Assert.Equal("x", again["Key with 'quote'"]);
            Assert.Equal("", again["Key with"]);
        }

        /// <summary>
        /// Under a decimal-comma culture too: the ',' between the terms stays the only separator.
        /// </summary>
        [Fact]
        public void SaveToFile_LoadFromFile_RoundTrip()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
            try
            {
                string path = Path.GetTempFileName();
                // Negative, zero, tiny and exponent values are included, and Assert.Equal compares
                // exactly, so the text form must round-trip each double without loss.
                var array = new double[,] { { 1.5, -2, 0 }, { 3e-5, 4, 1e10 } };
                array.SaveToFile(path);
                var loaded = new double[2, 3];
                loaded.LoadFromFile(path);
                Assert.Equal(array, loaded);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave cs-CZ on the thread for
                // later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetGrayscale_GivesGreyPixelsOfSameSize()
        {
            using (var bitmap = new Bitmap(8, 6))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.FromArgb(200, 40, 40));
                Bitmap gray = bitmap.GetGrayscale();
                Assert.Equal(bitmap.Size, gray.Size);
                Color c = gray.GetPixel(4, 3);
                Assert.True(c.R == c.G && c.G == c.B, c.ToString());
            }
        }

        [Fact]
        public void ScanModes_ParseAndFormat()
        {
            // The letters are case-insensitive: l, C and t give MODEL, COLOR and THERMO. "LX"
            // gives null because of the unknown X.
            Assert.Equal(ScanModes.MODEL | ScanModes.COLOR | ScanModes.THERMO, "lCt".ToScanModes());
            Assert.Equal(ScanModes.NONE, "n".ToScanModes());
            Assert.Null("LX".ToScanModes());
            // Formatting writes upper-case letters, so MODEL | THERMO becomes "LT".
            Assert.Equal("LT", (ScanModes.MODEL | ScanModes.THERMO).ToStringInvariant());
            Assert.Equal("N", ScanModes.NONE.ToStringInvariant());
        }

        [Fact]
        public void ExePathAndDataPath_UnderMono()
        {
            // ExePath must equal the folder of Application.ExecutablePath, and DataPath its "data"
            // subfolder.
            Assert.Equal(Path.GetDirectoryName(Application.ExecutablePath), Tools.ExePath);
            Assert.Equal(Path.Combine(Tools.ExePath, "data"), Tools.DataPath);
        }
    }
}
