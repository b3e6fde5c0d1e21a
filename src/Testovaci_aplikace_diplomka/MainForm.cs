/*
 * Main window of the test application: shows the camera frames, offers the tracking methods,
 * connects to the robot, lets the user select the object and tracks it, sending the robot after it.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using EpsonC3Com;
using RoboticManipulatorTracking;

namespace Testovaci_aplikace_diplomka
{
    /// <summary>
    /// A 40 ms timer shows frames. While tracking, it asks the robot for its position whenever the
    /// robot is not waiting for an answer. The reply reaches RobotDataRead, which passes the pose
    /// to TrackStep, and TrackStep sends the robot to the computed target. The loop is therefore
    /// paced by both the timer and the robot's replies.
    /// </summary>
    class MainForm : Form
    {
        private readonly Tools.Settings settings;
        private readonly VideoCapture camera;
        private readonly PictureBox view = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly ComboBox method = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 24 };
        private readonly Timer frameTimer = new Timer { Interval = 40 };
        internal TcpC3Com robot;
        internal TrackerInterface tracker;
        internal Image<Bgr, byte> frame;
        internal bool tracking;

        public MainForm(Tools.Settings settings)
        {
            this.settings = settings;
            Text = "Testovaci aplikace diplomka";
            ClientSize = new Size(800, 600);

            var connect = new Button { Text = "Connect", AutoSize = true };
            var select = new Button { Text = "Select object", AutoSize = true };
            var track = new Button { Text = "Track", AutoSize = true };
            connect.Click += (s, e) => Connect();
            select.Click += (s, e) => SelectObject();
            track.Click += (s, e) => { tracking = !tracking; track.Text = tracking ? "Stop" : "Track"; };
            method.Items.AddRange(Enum.GetValues(typeof(TrackingMethod)).Cast<object>().ToArray());
            // The setting must name a TrackingMethod member exactly. Enum.Parse is case-sensitive
            // and throws on any other text, which fails the window's construction.
            method.SelectedItem = Enum.Parse(typeof(TrackingMethod), settings["TrackingMethod"]);

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { method, connect, select, track });
            // view is added before bar and status. Docking lays out later-added controls first, so
            // view's Fill takes only the space the top bar and the status line leave.
            Controls.Add(view);
            Controls.Add(bar);
            Controls.Add(status);

            // kamera: cislo zarizeni nebo soubor
            string cam = settings["Camera"];
            // A value that parses as an integer, such as "0", is a device index; anything else is
            // opened as a file path.
            camera = int.TryParse(cam, out int index) ? new VideoCapture(index) : new VideoCapture(cam);
            frameTimer.Tick += (s, e) => NextFrame();
            frameTimer.Start();
            // The timer stops before the camera is disposed, so no tick reads a disposed capture.
            // robot is null if Connect was never used.
            FormClosed += (s, e) => { frameTimer.Stop(); robot?.Close(); camera.Dispose(); };
        }

        /// <summary>
        /// Shows the next camera frame (the last one stays when there is none); while tracking, asks the robot for its position when it is free.
        /// </summary>
        internal void NextFrame()
        {
            Mat next = camera.QueryFrame();
            if (next != null)
            {
                // Each tick disposes the previous frame and bitmap, because ToImage and ToBitmap
                // each create a new object.
                frame?.Dispose();
                frame = next.ToImage<Bgr, byte>();
                next.Dispose();
                view.Image?.Dispose();
                view.Image = frame.ToBitmap();
            }
            else if (frame == null)
            {
                // Until a first frame has been read, ticks return here without tracking. Once a
                // frame exists, a missing frame keeps the old one, and tracking goes on with it.
                status.Text = "No camera frame (setting Camera: " + settings["Camera"] + ")";
                return;
            }

            // No new position request goes out while the robot's receive state is Waiting.
            if (tracking && tracker != null && robot != null && robot.Connected && robot.RecBlock.State != TcpC3Com.ReceiveBlock.RecState.Waiting)
                robot.SendCurPosP();
        }

        internal void Connect()
        {
            // Closes any earlier connection before a new one replaces it.
            robot?.Close();
            // na vlakne okna: TcpC3Com potrebuje SynchronizationContext
            robot = new TcpC3Com(settings["RobotIP"], int.Parse(settings["RobotPort"], CultureInfo.InvariantCulture));
            // The handlers are attached before Connect, so the reply to SendInit reaches
            // RobotDataRead. int.Parse throws if RobotPort is not a number.
            robot.DataRead += RobotDataRead;
            robot.ClosingConnection += () => status.Text = "Robot connection closed";
            if (robot.Connect())
            {
                robot.SendInit();
                status.Text = "Connected to " + robot.IP_Addr + ":" + robot.PortNum;
            }
            else
                status.Text = "Robot not reachable at " + robot.IP_Addr + ":" + robot.PortNum;
        }

        internal void SelectObject()
        {
            // Nothing happens before the first camera frame.
            if (frame == null)
                return;
            // frame.Copy() gives the tracker its own image. The timer keeps disposing and
            // replacing frame while the modal selection window is open.
            tracker = CreateTracker((TrackingMethod)method.SelectedItem);
            // The camera angles are passed on without any degree conversion, unlike the robot
            // angles in TrackStep.
            tracker.SetEfectorCameraMatrix(Number("CameraRoll"), Number("CameraPitch"), Number("CameraYaw"), Number("CameraX"), Number("CameraY"), Number("CameraZ"));
            status.Text = tracker.initialize(frame.Copy()) ? "Object selected" : "Object not selected";
        }

        internal TrackerInterface CreateTracker(TrackingMethod trackingMethod)
        {
            // Any method other than FeatureMatching or Markers gives an OpenCVTracker.
            switch (trackingMethod)
            {
                case TrackingMethod.FeatureMatching:
                    return new FeatureMatchingTracker(Setting<FeatureDetectorMetod>("Detector"), Setting<MatchMakingMetod>("Matcher"));
                case TrackingMethod.Markers:
                    var markers = new MarkersTracker { mType = Setting<markersType>("MarkersType") };
                    // The markers tracker takes its HSV limits from a copy of the current frame
                    // when it is created, before the camera matrix is set and the object is
                    // selected.
                    markers.GetHsvLimitsFromPicture(frame.Copy());
                    return markers;
                default:
                    return new OpenCVTracker(Setting<Trackers>("OpenCVTracker"));
            }
        }

        private void RobotDataRead()
        {
            // Runs once for each robot reply. Only a ValOK reply to CurPosP while tracking is on
            // drives a step. A ValOK reply to any command other than CurPosP or Init leaves the
            // status unchanged.
            switch (robot.RecBlock.State)
            {
                case TcpC3Com.ReceiveBlock.RecState.ValOK:
                    // If tracking was switched off while a position request was outstanding, its
                    // reply is dropped here.
                    if (robot.SentData == "CurPosP" && tracking)
                        TrackStep(robot.RecBlock.ReceivedXYZ);
                    else if (robot.SentData == "Init")
                        status.Text = "Robot initialised";
                    break;
                case TcpC3Com.ReceiveBlock.RecState.Error:
                    status.Text = "Robot error E_" + robot.RecBlock.RecError;
                    break;
                default:
                    status.Text = "Robot answer: " + robot.RecBlock.State;
                    break;
            }
        }

        /// <summary>
        /// One tracking step: the robot's pose (U, V, W in degrees, the turns about Z, Y and X, which are the
        /// trackers' roll, pitch and yaw) and the current frame give the new effector coordinates, and the robot goes there.
        /// </summary>
        internal void TrackStep(RobCoord.XYZ pose)
        {
            // Robot angles arrive in degrees, so 90 becomes about 1.5708. The positions are passed
            // through unchanged.
            const double toRadians = Math.PI / 180;
            // ObjectDistance is parsed on each step. The pose is paired with the last shown frame,
            // which can be older than the pose.
            if (tracker.GetNewEfectorCoordiantes(frame, double.Parse(settings["ObjectDistance"], CultureInfo.InvariantCulture),
                (float)(pose.u.Real * toRadians), (float)(pose.v.Real * toRadians), (float)(pose.w.Real * toRadians),
                (float)pose.x.Real, (float)pose.y.Real, (float)pose.z.Real, out RobCoord.XYZ target))
            {
                // A target is sent only when the tracker reports success.
                robot.SendGo(target);
                // Prints x y z u v w with at most two decimals, so 12.345 prints as 12.35 and 3 as
                // 3.
                status.Text = "Go " + string.Join(" ", new[] { target.x, target.y, target.z, target.u, target.v, target.w }.Select(c => c.Real.ToString("0.##", CultureInfo.InvariantCulture)));
            }
            else
                status.Text = "Object not found";
        }

        /// <summary>
        /// Invariant culture makes the point the decimal separator whatever the system locale. A
        /// missing or malformed value throws.
        /// </summary>
        private float Number(string key) => float.Parse(settings[key], CultureInfo.InvariantCulture);

        /// <summary>
        /// The settings value must match a member name of T exactly. An unknown name throws
        /// ArgumentException.
        /// </summary>
        private T Setting<T>(string key) => (T)Enum.Parse(typeof(T), settings[key]);
    }
}
