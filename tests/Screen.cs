using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Frames drawn in the test and read through the camera (VideoCapture) as the application reads
    /// them, and the SelectROI window driven with xdotool on the X display (Xvfb).
    /// </summary>
    static class Screen
    {
        static int count;

        public static string Save(Action<Graphics> draw)
        {
            string path = Path.Combine(Path.GetTempPath(), "frame" + Interlocked.Increment(ref count) + "_" + Process.GetCurrentProcess().Id + ".png");
            using (var bitmap = new Bitmap(640, 480))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(20, 20, 20));
                draw(g);
                bitmap.Save(path);
            }
            return path;
        }

        public static Image<Bgr, byte> Frame(Action<Graphics> draw)
        {
            using (var camera = new VideoCapture(Save(draw)))
                return camera.QueryFrame().ToImage<Bgr, byte>();
        }

        /// <summary>
        /// A textured object (random shapes) drawn at the given place.
        /// </summary>
        public static Action<Graphics> Texture(int x, int y)
        {
            return g =>
            {
                var random = new Random(7);
                g.FillRectangle(Brushes.White, x, y, 160, 120);
                for (int i = 0; i < 70; i++)
                    using (var brush = new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))))
                        g.FillPolygon(brush, Enumerable.Range(0, 3).Select(_ => new Point(x + random.Next(160), y + random.Next(120))).ToArray());
            };
        }

        /// <summary>
        /// Waits for the SelectROI window, drags the rectangle (image coordinates) and presses Enter; again
        /// while the window stays (the window of a previous selection may still be going away).
        /// </summary>
        public static Task Select(string windowName, Rectangle r) => Task.Run(() =>
        {
            string search = "search --sync --onlyvisible --name \"^" + windowName + "$\"";
            for (int attempt = 0; attempt < 5; attempt++)
            {
                Thread.Sleep(500);
                // xdotool hleda bez ohledu na velikost pismen (tlacitko "Select object" take): okno s obrazkem je to velke
                var windows = Xdotool(search).Split('\n').Select(w => (w, geometry: Xdotool("getwindowgeometry --shell " + w).Split('\n').Where(l => l.Contains("=")).ToDictionary(l => l.Split('=')[0], l => int.Parse(l.Split('=')[1]))));
                var (window, geometry) = windows.FirstOrDefault(c => c.geometry.TryGetValue("WIDTH", out int width) && width >= r.Right);
                if (window == null)
                    continue;
                int x = geometry["X"], y = geometry["Y"];
                Xdotool($"mousemove {x + r.Left} {y + r.Top} mousedown 1 mousemove {x + r.Left + 5} {y + r.Top + 5} mousemove {x + r.Right} {y + r.Bottom} mouseup 1");
                Thread.Sleep(200);
                Xdotool("key Return");
                Thread.Sleep(500);
                if (!Xdotool(search.Replace("--sync ", "")).Split('\n').Contains(window))
                    return;
            }
        });

        // ceka na ulohu a mezitim obsluhuje zpravy okna
        public static void Pump(Task task)
        {
            var watch = Stopwatch.StartNew();
            while (!task.IsCompleted && watch.ElapsedMilliseconds < 10000)
                Application.DoEvents();
            Assert.True(task.IsCompleted);
        }

        static string Xdotool(string args)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }
    }
}
