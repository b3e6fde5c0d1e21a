/*
 * Replacement of Emgu CV on OpenCvSharp4: the window of CvInvoke.SelectROI. It shows the image and
 * lets the user drag a rectangle on it, as OpenCV's selectROI does, but as a Windows Forms window,
 * since OpenCV's GTK 3 windows cannot share a Mono Windows Forms process (that loads GTK 2).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    internal class SelectionWindow : Form
    {
        private readonly Bitmap image;
        private readonly bool showCrosshair;
        private readonly bool fromCenter;
        private Point anchor;
        private bool dragging;

        public Rectangle Selection { get; private set; }

        public SelectionWindow(string windowName, Cv.Mat img, bool showCrosshair, bool fromCenter)
        {
            image = ToBitmap(img);
            this.showCrosshair = showCrosshair;
            this.fromCenter = fromCenter;
            Text = windowName;
            ClientSize = image.Size;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            StartPosition = FormStartPosition.CenterScreen;
            DoubleBuffered = true;
            Console.WriteLine("Select a ROI and then press SPACE or ENTER; c cancels the selection.");
        }

        /// <summary>
        /// A BGR or gray 8-bit matrix as a 24-bit bitmap.
        /// </summary>
        internal static Bitmap ToBitmap(Cv.Mat mat)
        {
            using (Cv.Mat bgr = mat.Channels() == 1 ? mat.CvtColor(Cv.ColorConversionCodes.GRAY2BGR) : mat.Clone())
            {
                var bitmap = new Bitmap(bgr.Width, bgr.Height, PixelFormat.Format24bppRgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bgr.Width, bgr.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                using (var target = Cv.Mat.FromPixelData(bgr.Height, bgr.Width, Cv.MatType.CV_8UC3, data.Scan0, data.Stride))
                    bgr.CopyTo(target);
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        /// <summary>
        /// Any mouse button starts a drag here, while OpenCV's selectROI reacts only to the left
        /// button.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            anchor = e.Location;
            dragging = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!dragging)
                return;
            int dx = Math.Abs(e.X - anchor.X), dy = Math.Abs(e.Y - anchor.Y);
            Rectangle dragged = fromCenter
                ? new Rectangle(anchor.X - dx, anchor.Y - dy, 2 * dx, 2 * dy)
                : new Rectangle(Math.Min(anchor.X, e.X), Math.Min(anchor.Y, e.Y), dx, dy);
            Selection = Rectangle.Intersect(dragged, new Rectangle(Point.Empty, image.Size));
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            OnMouseMove(e);
            dragging = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C || e.KeyCode == Keys.Escape)
                Selection = Rectangle.Empty;
            if (e.KeyCode == Keys.C || e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
                Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            if (Selection.IsEmpty)
                return;
            e.Graphics.DrawRectangle(Pens.Blue, Selection);
            if (showCrosshair)
            {
                int x = Selection.X + Selection.Width / 2, y = Selection.Y + Selection.Height / 2;
                e.Graphics.DrawLine(Pens.Blue, Selection.Left, y, Selection.Right, y);
                e.Graphics.DrawLine(Pens.Blue, x, Selection.Top, x, Selection.Bottom);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                image.Dispose();
            base.Dispose(disposing);
        }
    }
}
