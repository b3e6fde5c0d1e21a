/*
 * Tests the TCP client against a loopback TcpListener on a free port, taking the controller side
 * either by hand in Exchange or with Controller.Serve on a background thread. Each test waits on
 * the read event that the client's DataRead handler sets, then checks RecBlock. The test's
 * synchronization context is set before the client is built, because keep-alive sends are posted
 * to it. Dispose closes the client, stops the listener and restores the culture that some tests
 * change.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EpsonC3Com;
using RobotController;
using Xunit;

namespace Tests
{
    public class TcpC3ComTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; the constructor reads it back from
        /// LocalEndpoint, so tests can run side by side.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Starts unset. Only the DataRead handler sets it, and Send resets it, so each wait ends
        /// on the next completed receive.
        /// </summary>
        private readonly ManualResetEvent read = new ManualResetEvent(false);
        /// <summary>
        /// Saved here and restored in Dispose, because tests such as the motion one switch the
        /// thread to cs-CZ.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly TcpC3Com com;

        public TcpC3ComTests()
        {
            // Must come before the client is built: the keep-alive test shows the client posts its
            // timer work to the context current at construction. A plain SynchronizationContext
            // runs posts on the thread pool, so keep-alive sends go out without a message loop.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            listener.Start();
            com = new TcpC3Com("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // Both message kinds are set to None here; the keep-alive context test sets the same
            // values on its own client.
            com.ErrMessage = com.InfoMessage = TcpC3Com.MessType.None;
            com.DataRead += () => read.Set();
        }

        public void Dispose()
        {
            com.Close();
            listener.Stop();
            Thread.CurrentThread.CurrentCulture = culture;
        }

        // peer v testu: přečte jeden požadavek, pošle answer (null = mlčí), počká na DataRead
        private string Exchange(Func<bool> send, string answer)
        {
            // Connect is asserted before AcceptTcpClient, so the accept returns the client's own
            // connection at once.
            Assert.True(com.Connect());
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                NetworkStream s = peer.GetStream();
                Assert.True(send());
                byte[] buf = new byte[180];
                // One Read of up to 180 bytes is taken as the whole request; the method returns
                // its text so tests can compare it exactly.
                int n = s.Read(buf, 0, buf.Length);
                // The byte count is answer.Length, which matches because ASCII encodes each
                // character as one byte.
                if (answer != null) s.Write(Encoding.ASCII.GetBytes(answer), 0, answer.Length);
                // The wait is asserted even when answer is null: the no-answer test shows DataRead
                // also fires when the client times out.
                Assert.True(read.WaitOne(5000));
                return Encoding.ASCII.GetString(buf, 0, n);
            }
        }

        // peer je stand-in řadiče (stubs/RobotController)
        private void StartStandIn()
        {
            // IsBackground keeps this serving thread from holding the test process open after the
            // test ends.
            new Thread(() => new Controller().Serve(listener)) { IsBackground = true }.Start();
            Assert.True(com.Connect());
        }

        private void Send(Func<bool> send)
        {
            // Reset before sending, so a signal left over from the previous command cannot satisfy
            // this wait.
            read.Reset();
            Assert.True(send());
            Assert.True(read.WaitOne(5000));
            Assert.Equal(TcpC3Com.ReceiveBlock.RecState.ValOK, com.RecBlock.State);
        }

        [Fact]
        public void Motion_WritesInvariantTextAndAnswerGivesValOK()
        {
            // cs-CZ formats 1.5 as "1,5", so the expected "1.5" proves the numbers are written
            // culture-invariantly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
            string sent = Exchange(() => com.SendMove(new RobCoord.XYZ(1.5, 300, 20.25)), "<Move\r\n");
            // Three coordinates were given, yet six numbers are sent; the last three are 0.
            Assert.Equal("!Move\n1.5 300 20.25 0 0 0\n", sent);
            Assert.Equal(TcpC3Com.ReceiveBlock.RecState.ValOK, com.RecBlock.State);
        }

        [Fact]
        public void PositionAnswers_LandInReceivedXYZAndJntAngl()
        {
            StartStandIn();
            Send(() => com.SendGo(new RobCoord.XYZ(100, 300.5, 50)));
            Send(com.SendCurPosP);
            // The y of 300.5 sent with Go comes back in the CurPosP answer.
            Assert.Equal(300.5, com.RecBlock.ReceivedXYZ.y.Real);
            Send(() => com.SendGoJnt(new RobCoord.JntAngl(1, -2.5, 3, 4, 5, 6)));
            Send(com.SendCurPosJ);
            Assert.Equal(-2.5, com.RecBlock.ReceivedJntAngl.J2.Real);
        }

        [Fact]
        public void BoolAnswers_LandInRecBool()
        {
            StartStandIn();
            Send(() => com.SendDO(3, true));
            Send(() => com.SendDI(3));
            // Output 3 was set true just before, so reading input 3 gives true.
            Assert.True(com.RecBlock.RecBool);
            Send(() => com.SendDOR(4));
            Assert.False(com.RecBlock.RecBool);
            Send(() => com.SendGoM(true, new RobCoord.XYZ(0, 300, 20)));
            Assert.True(com.RecBlock.RecBool);
            // GetGoM gave true above; this PullM answer must give false, so RecBool holds the
            // latest answer and not the earlier value.
            Send(() => com.SendPullM(new RobCoord.XYZ(0, 300, 20), new RobCoord.XYZ(10, 300, 20), 50, TcpC3Com.PullType.GetAndLeave));
            Assert.False(com.RecBlock.RecBool);
        }

        [Fact]
        public void ErrorAnswer_GivesErrorWithNumber()
        {
            // "<E_" followed by 7 gives the Error state with RecError set to 7.
            Exchange(com.SendHome, "<E_7\r\n");
            Assert.Equal(TcpC3Com.ReceiveBlock.RecState.Error, com.RecBlock.State);
            Assert.Equal(7, com.RecBlock.RecError);
        }

        [Theory]
        [InlineData("CurPosP: 1 2 3 4 5 6")]     // bez "<"
        [InlineData("<CurPosJ: 1 2 3 4 5 6")]    // odpověď na jiný příkaz
        [InlineData("<CurPosP: 1 2 3")]          // málo hodnot
        [InlineData("<CurPosP: 1 2 x 4 5 6")]    // nečíselná hodnota
        public void BadAnswer_GivesValError(string answer)
        {
            Exchange(com.SendCurPosP, answer);
            // Each answer fails in a different way (no leading "<", another command's name, three
            // values instead of six, a non-numeric value), and every one must give ValError.
            Assert.Equal(TcpC3Com.ReceiveBlock.RecState.ValError, com.RecBlock.State);
        }

        [Fact]
        public void Connect_NobodyListening_ReturnsFalse()
        {
            // With the listener stopped, Connect must return false instead of throwing.
            listener.Stop();
            Assert.False(com.Connect());
        }

        [Fact]
        public void NoAnswer_GivesTimeoutAndCloses()
        {
            // The peer reads the request but never answers, so after this timeout the state is
            // Timeout and the client has disconnected.
            com.TimeoutVal = 200;
            Exchange(com.SendInit, null);
            Assert.Equal(TcpC3Com.ReceiveBlock.RecState.Timeout, com.RecBlock.State);
            Assert.False(com.Connected);
        }

        [Fact]
        public void KeepAlive_PeerGone_ClosesWithClosingConnection()
        {
            var closed = new ManualResetEvent(false);
            com.ClosingConnection += () => closed.Set();
            com.TryAlive = true;
            com.TryAliveVal = 100;
            Assert.True(com.Connect());
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                byte[] buf = new byte[16];
                // The first thing the client sends on its own is the keep-alive "!L\n"; leaving
                // the using block then closes the peer.
                Assert.Equal("!L\n", Encoding.ASCII.GetString(buf, 0, peer.GetStream().Read(buf, 0, buf.Length)));
            }
            // After the peer closes, a later keep-alive fails, which must raise ClosingConnection
            // and leave Connected false.
            Assert.True(closed.WaitOne(5000));
            Assert.False(com.Connected);
        }

        [Fact]
        public void CloseDuringRead_GivesValErrorNotTheLastAnswer()
        {
            Assert.True(com.Connect());
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                // The first command is answered normally, so RecBlock holds a valid answer before
                // the second command.
                Assert.True(com.SendHome());
                peer.GetStream().Read(new byte[180], 0, 180);
                peer.GetStream().Write(Encoding.ASCII.GetBytes("<Home\r\n"), 0, 7);
                Assert.True(read.WaitOne(5000));
                read.Reset();
                Assert.True(com.SendHome());
                // Closing while the second answer is awaited must still fire DataRead, and the
                // state must be ValError, not the ValOK left from the first answer.
                com.Close();
                Assert.True(read.WaitOne(5000));
                Assert.Equal(TcpC3Com.ReceiveBlock.RecState.ValError, com.RecBlock.State);
            }
        }

        [Fact]
        public void PeerReset_SendFailsAndCloses()
        {
            var closed = new ManualResetEvent(false);
            com.ClosingConnection += () => closed.Set();
            Assert.True(com.Connect());
            using (TcpClient peer = listener.AcceptTcpClient())
                peer.LingerState = new LingerOption(true, 0);
            Thread.Sleep(200);
            Assert.False(com.SendHome());
            Assert.True(closed.WaitOne(5000));
            Assert.False(com.Connected);
        }

        [Fact]
        public void KeepAlive_SwitchedOff_SendsNoMore()
        {
            com.TryAlive = true;
            com.TryAliveVal = 200;
            Assert.True(com.Connect());
            // Keep-alive is switched off right after connecting; 600 ms covers three 200 ms
            // intervals, and the peer must have received no bytes.
            com.TryAliveSet(false, 0);
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                Thread.Sleep(600);
                Assert.Equal(0, peer.Available);
            }
        }

        // kontext, jehoz Post ceka ve fronte, dokud ho test nespusti (jako smycka zprav okna)
        class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Post only queues the callback; nothing runs until the test takes it out and calls
            /// it, as a window's message loop would.
            /// </summary>
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) => Posted.Add(() => d(state));
        }

        [Fact]
        public void KeepAlive_SendsOnTheOwnersContext()
        {
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            var owned = new TcpC3Com("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port) { ErrMessage = TcpC3Com.MessType.None, InfoMessage = TcpC3Com.MessType.None, TryAlive = true, TryAliveVal = 100 };
            Assert.True(owned.Connect());
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                // The keep-alive timer must post to this context within 5 s; nothing has been sent
                // yet because the callback has not run.
                Assert.True(context.Posted.TryTake(out Action keepAlive, 5000));
                Assert.Equal(0, peer.Available); // casovac sam nic neposlal
                keepAlive();
                byte[] buf = new byte[16];
                Assert.Equal("!L\n", Encoding.ASCII.GetString(buf, 0, peer.GetStream().Read(buf, 0, buf.Length)));
            }
            // Keep-alive is switched off before Close, so no further callbacks are posted to the
            // queue.
            owned.TryAliveSet(false, 0);
            owned.Close();
        }

        [Fact]
        public void CheckSendCoord_NormalisesPointBeforeSending()
        {
            com.CheckSendCoord = true;
            // With CheckSendCoord on, x = 500 goes out as 0 while y and z stay unchanged.
            Assert.Equal("!Go\n0 300 20 0 0 0\n", Exchange(() => com.SendGo(new RobCoord.XYZ(500, 300, 20)), "<Go"));
        }
    }
}
