/*
 * Runs a line-based ASCII command protocol with a remote controller over one TCP connection. Each
 * Send method builds a command as a "!" or "?" prefix, a name and a newline, then space-separated
 * arguments and another newline, and writes it synchronously; when GetResponse is set,
 * ReadResponse stores the command name in SentData and starts a single asynchronous read. The
 * reply completes in ReadCallback on a pool thread, ReceiveParser checks it against SentData and
 * fills RecBlock, and DataRead is posted to the SynchronizationContext captured at construction. A
 * read timer closes the link if no reply comes, and an optional keep-alive timer posts an "L"
 * probe to that same context whose replies raise no event. RecBlock.ReceivedState, guarded by
 * RecBlock.lockObj, decides whether the callback or the timeout handles each read.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Collections.Generic;       //kontejnery jako List<..>
using System.Linq;                      //Last();
using System.Globalization;



namespace EpsonC3Com
{
    public class TcpC3Com
    {

        /// <summary>
        /// Selects where InfoShow and ErrorShow write a message: None suppresses it, and both other
        /// values write it with Console.WriteLine.
        /// </summary>
        public enum MessType {None=0,Console,MessBox};
        /// <summary>
        /// Sent as its integer value by SendPower and SendInitS: Off is 0, Low is 1 and High is 2.
        /// </summary>
        public enum PowerState { Off=0,Low,High};
        /// <summary>
        /// Sent as its integer value by SendPullM: GetAndLeave is 0 and LeaveAndGet is 1.
        /// </summary>
        public enum PullType { GetAndLeave, LeaveAndGet };

        /// <summary>
        /// Six motion values that SendInitS writes in declaration order with invariant culture; any
        /// value left unset is sent as 0.
        /// </summary>
        public class InitPar
        {
            public double Speed=0;
            public double Accel=0;
            public double Decel=0;

            public double SpeedS=0;
            public double AccelS=0;
            public double DecelS=0;
        }

        /// <summary>
        /// The one receive state shared by every command; it is assigned only in the constructors,
        /// so DataRead handlers read their results here.
        /// </summary>
        public TcpC3Com.ReceiveBlock RecBlock;
        public delegate void DataReadHandler();
        /// <summary>
        /// Posted to the captured context after each processed reply or read timeout, except while
        /// SentData is "L".
        /// </summary>
        public event DataReadHandler DataRead;

        public delegate void CloseHandler();
        /// <summary>
        /// Posted to the captured context by every Close call that finds Connected true, on both
        /// its success and its error path.
        /// </summary>
        public event CloseHandler ClosingConnection;
        /// <summary>
        /// Each constructor increments it and the finalizer decrements it; the finalizer never
        /// takes it below zero.
        /// </summary>
        private static int numInst=0;

        private TcpClient clientInst;
        private NetworkStream streamInst;
        /// <summary>
        /// Keep-alive timer created by TryAliveSet; Read stops it while a reply is pending, and
        /// Received restarts it after a processed reply.
        /// </summary>
        private System.Timers.Timer trAliveTimer;
        /// <summary>
        /// Created on the first Read with GetTimeout set and reused afterwards; Read resets its
        /// interval before each start.
        /// </summary>
        private System.Timers.Timer trReadTimeout;
        /// <summary>
        /// Context of the constructing thread; every event and every keep-alive send is posted
        /// here, so handlers run on that thread.
        /// </summary>
        private System.Threading.SynchronizationContext contextThread;


       //public properties
        public string IP_Addr = "10.0.41.10";
        public int PortNum = 2000;
        /// <summary>
        /// Reply timeouts in milliseconds (System.Timers.Timer units): TimeoutValLTransp applies
        /// when SentData is "L", and TimeoutVal applies to every other command.
        /// </summary>
        public double TimeoutVal = 25000;
        public double TimeoutValLTransp = 2000;
        /// <summary>
        /// Connect passes these to TryAliveSet, so set them before Connect; TryAliveVal is the
        /// probe interval in milliseconds.
        /// </summary>
        public bool TryAlive = false;
        public double TryAliveVal = 10000;
        /// <summary>
        /// When true, most coordinate sends call CheckCoord(true) on their coordinates before
        /// formatting them.
        /// </summary>
        public bool CheckSendCoord = false;
        /// <summary>
        /// When false, sends only write: no read starts, SentData keeps its old value, and DataRead
        /// is not raised.
        /// </summary>
        public bool GetResponse = true;
        /// <summary>
        /// When false, Read starts no timer and waits for the reply without limit.
        /// </summary>
        public bool GetTimeout = true;
        public TcpC3Com.MessType ErrMessage = TcpC3Com.MessType.MessBox;
        public TcpC3Com.MessType InfoMessage = TcpC3Com.MessType.Console;

        /// <summary>
        /// Set by Connect and Close, and refreshed from the socket on each keep-alive tick.
        /// </summary>
        public bool Connected = false;
        /// <summary>
        /// Set after the write by Init, InitS, Power, DI, DO and DOR, whatever the reply; only the
        /// success path of Close clears it.
        /// </summary>
        public bool Initialized = false;
        /// <summary>
        /// ReceiveParser sets this true once a reply contains '&lt;' and false when the payload
        /// does not start with SentData.
        /// </summary>
        public bool Validated= false;
        /// <summary>
        /// Set when a read for "L" starts. If another command is sent before that probe's reply is
        /// processed, ReadCallback sees the flag with SentData no longer "L", skips EndRead, clears
        /// the flag and raises no event.
        /// </summary>
        private bool nValidatedTransp = false;
        /// <summary>
        /// Name of the command whose reply is awaited; Read compares it with "L", and ReceiveParser
        /// requires the reply payload to start with it.
        /// </summary>
        public string SentData = String.Empty;


        /// <summary>
        /// dEnd ends the command-name line and the argument line; dDel separates arguments, so
        /// "Tool" with set 3 is sent as "!Tool\n3\n".
        /// </summary>
        private string dEnd = "\n";
        private string dDel = " ";

        /// <summary>
        /// Holds the read buffer and the parsed results of the latest reply. State is the outcome
        /// that handlers read; ReceivedState arbitrates between the callback and the timeout.
        /// </summary>
        public class ReceiveBlock
        {
            /// <summary>
            /// Read sets Waiting; ReceiveParser returns ValOK, ValError or Error; the timeout path
            /// sets Timeout, or Disconnect when the probe "L" was pending.
            /// </summary>
            public enum RecState { Done, Waiting, ValOK, ValError, Error, Timeout, Disconnect};
            public TcpC3Com.ReceiveBlock.RecState State;
            public IAsyncResult asyncResult;
            /// <summary>
            /// One BeginRead fills at most this buffer, so the text parsed for a reply is limited
            /// to the bytes that single read returns.
            /// </summary>
            public byte[] ReadBuffer;
            public string ReceiveData= String.Empty;
            /// <summary>
            /// Replaced only when a CurPosP or CurPosJ reply parses; otherwise these keep their
            /// previous value, which starts as null.
            /// </summary>
            public RobCoord.XYZ ReceivedXYZ = null;
            public RobCoord.JntAngl ReceivedJntAngl = null;
            /// <summary>
            /// Set from the boolean reply to DI, DOR, GoM or PullM.
            /// </summary>
            public bool RecBool = false;
            /// <summary>
            /// Numeric code parsed from an "E_" reply.
            /// </summary>
            public int RecError = 0;
            public int ReceiveLength = 0;
            /// <summary>
            /// A boxed object created once per block, so every lock statement on it uses the same
            /// instance.
            /// </summary>
            public object lockObj = 0;
            /// <summary>
            /// 0 while a read is pending, 1 once the callback has taken it, 2 once the timeout
            /// fired; changed under lockObj.
            /// </summary>
            public byte ReceivedState= 0;

            public ReceiveBlock()
            {
                // Fixed at 180 bytes; ReceiveLength records how many of them the last read filled.
                ReadBuffer = new byte[180];
            }
        }


        //Konstuktor
        public TcpC3Com()
        {
            // numInst is incremented before CreateContext, so it is already counted if the
            // constructor throws.
            numInst++;
            RecBlock = new TcpC3Com.ReceiveBlock();
            trReadTimeout = null;
            CreateContext();
        }
        /// <summary>
        /// Same as the parameterless constructor but sets the endpoint; it still throws when the
        /// thread has no SynchronizationContext.
        /// </summary>
        public TcpC3Com(string inIP, int inPort)
        {
            numInst++;
            IP_Addr = inIP;
            PortNum = inPort;
            RecBlock = new TcpC3Com.ReceiveBlock();
            trReadTimeout = null;
            CreateContext();
        }

        /// <summary>
        /// Only adjusts the instance counter; it does not close the socket or the timers.
        /// </summary>
        ~TcpC3Com()                     //destruktor
        {
            if (numInst > 0)
            {
                numInst--;
            }
        }

        //Private method

        private void CreateContext()
        {
            // On a thread with no installed context (a plain console or pool thread) Current is
            // null, and the constructor fails with a generic Exception.
            contextThread = SynchronizationContext.Current;
            if (contextThread == null)
            {
                throw new Exception("SynchronizationContext Err");
            }
        }

        //Public methods

        public bool Connect()
        {
            // The TcpClient(host, port) constructor connects synchronously; a SocketException
            // yields false, and the keep-alive timer starts only after the stream is obtained.
            try
            {
                clientInst = new TcpClient(IP_Addr, PortNum);
                streamInst = clientInst.GetStream();
                TryAliveSet(TryAlive, TryAliveVal);
                InfoShow("Communication channel opened");
                Connected = true; return true;
            }
            catch (SocketException s)
            {
                // With MessBox only a short text is printed, with Console the whole exception, and
                // with None nothing.
                if (ErrMessage == TcpC3Com.MessType.MessBox) Console.WriteLine("Chyba soketu");
                else if (ErrMessage == TcpC3Com.MessType.Console) Console.WriteLine("SocketException: {0}", s);
                Connected = false; return false;
            }
        }

        /// <summary>
        /// Returns false without raising ClosingConnection when Connected is already false, so a
        /// close from both the timeout and an error path reports only once.
        /// </summary>
        public bool Close()
        {
            if (!Connected) return false;
            try
            {
                // Closing the client also releases its stream, so a pending BeginRead completes
                // and ReadCallback meets an IOException or ObjectDisposedException, which it
                // catches.
                if (clientInst != null)   clientInst.Close();
                // The timer is only stopped, not disposed, so the next Connect restarts the same
                // instance through TryAliveSet.
                if (trAliveTimer != null)   trAliveTimer.Stop();
                InfoShow("Communication channel closed");
                Connected = false;
                Initialized = false;
                InvokeCloseEvent();
                return true;
            }
            catch (SocketException w)
            {
                ErrorShow("SocketException during closing: " + w.Message);
                Connected = false;
                InvokeCloseEvent();
                return false;
            }
           
        }

        /// <summary>
        /// Post is asynchronous: the handler runs later on the context thread, and copying the
        /// delegate first means a handler removed in the meantime is not a null call.
        /// </summary>
        private void InvokeCloseEvent()
        {
            contextThread.Post(new SendOrPostCallback(delegate (object state)
            {
                CloseHandler cb = ClosingConnection;
                if (cb != null)
                {
                    cb();
                }
            }), null);
        }

        private void InfoShow(string message)
        {
            if (InfoMessage == TcpC3Com.MessType.Console)   Console.WriteLine(message);
            else if(InfoMessage == TcpC3Com.MessType.MessBox)  Console.WriteLine(message);
        }

        private void ErrorShow(string message)
        {
            if (ErrMessage == TcpC3Com.MessType.Console)   Console.WriteLine(message);
            else if(ErrMessage == TcpC3Com.MessType.MessBox)  Console.WriteLine(message);
        }

        /// <summary>
        /// Closing here also posts ClosingConnection, so a failed write reports both the error and
        /// the close.
        /// </summary>
        private void SendingError(Exception err)
        {
            ErrorShow("Error during sending: " + err.Message);
            Close();
        }

        /// <summary>
        /// Clears the previous reply text before the write, so a handler never sees an old reply
        /// attached to a new command.
        /// </summary>
        private void StartSendingProc( string from)
        {
            RecBlock.ReceiveData = String.Empty;
        }

        /// <summary>
        /// SentData is set before Read because Read chooses the timeout and the "L" handling from
        /// it.
        /// </summary>
        private void ReadResponse(string from)
        {
            if (GetResponse)
            {
                SentData = from;
                Read();
            }
        }

        /// <summary>
        /// Always returns an empty string; the reply arrives only through RecBlock and DataRead.
        /// </summary>
        public string Read()
        {
            if (!Connected) return "";
            try
            {
                // Reset before the timer starts, so the first of the callback and the timeout to
                // take lockObj sees 0 and handles the read.
                RecBlock.ReceivedState = 0;
                RecBlock.State = TcpC3Com.ReceiveBlock.RecState.Waiting; //Proměná v objektu ReceiveBlock - uložena informace o stavu odpovědi - momentálně vyhodnocuju pro oznámení události, jestli je nová data nebo timeout nebo chyba validace.
                // Marks a pending probe so ReadCallback can recognise its completion if another
                // command overtakes it.
                if (SentData == "L") nValidatedTransp = true;
                if (GetTimeout)
                {
                    if (trReadTimeout == null)
                    {
                        // For example, with the default values a probe waits 2000 ms and any other
                        // command waits 25000 ms.
                        if (SentData == "L") trReadTimeout = new System.Timers.Timer(TimeoutValLTransp);
                        else trReadTimeout = new System.Timers.Timer(TimeoutVal);
                        trReadTimeout.Elapsed += new System.Timers.ElapsedEventHandler(trReadTimeout_Elapsed);
                    }
                    else
                    {
                        if (SentData == "L") trReadTimeout.Interval = TimeoutValLTransp;
                        else trReadTimeout.Interval = TimeoutVal;
                    }
                    trReadTimeout.Start();
                }
                // Pausing keep-alive stops an "L" probe from being written while this reply is
                // outstanding.
                if (trAliveTimer != null)    trAliveTimer.Stop();
                // BeginRead completes as soon as any bytes arrive, up to 180; ReadCallback then
                // runs on a pool thread with no state object.
                RecBlock.asyncResult = streamInst.BeginRead(RecBlock.ReadBuffer, 0, RecBlock.ReadBuffer.Length, new AsyncCallback(ReadCallback), null); //argumenty(pole, offset, velikost pole, metoda která bude volána v okamžiku kdy je načtena odpoveď, objekt který je předán asynchronní metodě)

            }
            catch (SocketException s)
            {
                ErrorShow("Error during sending: " + s.Message);
                Close();
            }
            // The caller gets no data here; the read result comes through DataRead.
            return String.Empty;
        }

        /// <summary>
        /// Runs on a pool thread. Under lockObj only a still-pending read (state 0) is failed, so a
        /// reply that lands after TimeoutVal sees state 2 and is ignored.
        /// </summary>
        private void trReadTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (RecBlock.lockObj)
            {
                if (RecBlock.ReceivedState == 0)
                {
                    // Close runs first, so ClosingConnection is posted before the DataRead that
                    // Received(1) posts.
                    Close();
                    RecBlock.ReceiveLength = 0;
                    RecBlock.ReceiveData = String.Empty;
                    // State 2 makes any later ReadCallback skip its main processing.
                    RecBlock.ReceivedState = 2;
                    // Timers default to AutoReset, so without this stop the handler would fire
                    // again every interval.
                    trReadTimeout.Stop();
                    ErrorShow("Timeout");
                    // Received(1) marks the outcome Timeout, or Disconnect when the probe "L" was
                    // pending.
                    Received(1);
                }
            }
        }

        /// <summary>
        /// Every completion of BeginRead comes here under lockObj; only a read still in state 0 is
        /// decoded.
        /// </summary>
        private void ReadCallback(IAsyncResult ar)
        {
            lock (RecBlock.lockObj)
            {
                if (ar.IsCompleted && RecBlock.ReceivedState == 0)
                {
                    try
                    {
                        if (SentData != "L" && nValidatedTransp) { }
                        else if (streamInst != null)   RecBlock.ReceiveLength = streamInst.EndRead(ar);
                    }
                    catch (Exception s) when (s is SocketException || s is System.IO.IOException || s is ObjectDisposedException)
                    {
                        ErrorShow("Error during recieving: " + s.Message);
                        RecBlock.ReceiveLength = 0;
                        Close();
                    }
                    // Stopped under the lock, so the timeout cannot also handle this read.
                    if (trReadTimeout != null)   trReadTimeout.Stop();

                    lock (RecBlock.ReadBuffer)
                    {
                        RecBlock.ReceivedState = 1;
                        // For example, 12 bytes received decode to a 12-character string; bytes
                        // above 127 become '?'.
                        RecBlock.ReceiveData = Encoding.ASCII.GetString(RecBlock.ReadBuffer, 0, RecBlock.ReceiveLength);
                    }

                    // A stale probe completion is dropped silently; every other completion goes to
                    // Received(0).
                    if (SentData != "L" && nValidatedTransp) nValidatedTransp = false;
                    else Received(0);
                }
                if (ar.IsCompleted && RecBlock.ReceivedState == 2)
                {
                    try
                    {
                    }
                    catch (SocketException s)
                    {
                        ErrorShow("Socket error during timeout: " + s.Message);
                    }
                }

            }
        }

        /// <summary>
        /// callFrom 0 processes a received reply, 1 handles a read timeout; either way DataRead
        /// follows unless SentData is "L".
        /// </summary>
        private void Received(int callFrom)//0= ok, 1 = ošibka
        {
            if (callFrom == 0)
            {
                // Removes the trailing newline and any other trailing whitespace before parsing.
                RecBlock.ReceiveData =RecBlock.ReceiveData.TrimEnd();
                nValidatedTransp = false;
                // An empty reply to the probe means the peer closed, so the link is closed with no
                // DataRead; a probe with any text is still parsed but raises no event.
                if (SentData == "L")
                {
                    if (RecBlock.ReceiveData == "")
                    {
                        Close();
                        return;
                    }
                }
                else InfoShow("Recieved data:\n" + RecBlock.ReceiveData);

                // The parser outcome becomes the State that DataRead handlers read.
                RecBlock.State = ReceiveParser();
                // Keep-alive resumes only after a processed reply; after a timeout it stays
                // stopped.
                if (trAliveTimer != null && TryAlive)
                {
                    trAliveTimer.Start();
                }

            }
            else if (callFrom == 1)
            {
                if (SentData == "L") RecBlock.State = TcpC3Com.ReceiveBlock.RecState.Disconnect;
                else RecBlock.State = TcpC3Com.ReceiveBlock.RecState.Timeout;
            }

            // Probe traffic never raises DataRead, so handlers see only replies to their own
            // commands.
            if (SentData != "L") InvokeReceiveEvent();
        }

        private void InvokeReceiveEvent()
        {
            contextThread.Post(new SendOrPostCallback(delegate (object state)
            {
                DataReadHandler cb = DataRead;
                if (cb != null)
                {
                    cb();
                }
            }), null);
        }

        //analyzuje přijatá data (zatím jen string)
        private TcpC3Com.ReceiveBlock.RecState ReceiveParser()
        {
            string resp = RecBlock.ReceiveData;
               
             // LastIndexOf means text before the final '<', including earlier '<' characters, is
             // ignored.
             int l = resp.LastIndexOf("<");
                if (l == -1)
                {
                    ErrorShow("Bad answer recieved [E1]");
                    return TcpC3Com.ReceiveBlock.RecState.ValError;
                }
                resp = resp.Substring(l + 1);
                // Set as soon as '<' is found, even if the payload later reports an error or fails
                // to parse.
                Validated = true;

                // Error replies are checked before the command match. For example, "E_12" puts 12
                // in RecError and returns Error.
                if (resp.StartsWith("E_"))
                {
                    ErrorShow("Recieved error: " + resp);
                    string rs = resp.Replace("E_", "");
                    RecBlock.RecError = Convert.ToInt32(rs, CultureInfo.InvariantCulture);
                    return TcpC3Com.ReceiveBlock.RecState.Error;
                }

                // Only a prefix is compared, and commands without a branch below return ValOK as
                // soon as it matches.
                if (resp.StartsWith(SentData)) // kontroluje, jestli podle požadavku byl dostán odpovídající respons
                {
                    if (SentData == "CurPosP" || SentData == "CurPosJ")
                    {
                        // Six copies of the space act as one separator; Split keeps empty entries,
                        // so a doubled space adds an item and fails the count of seven.
                        char[] charSeparators = new char[] { ' ', ' ', ' ', ' ', ' ', ' '};
                        string[] values = resp.Split(charSeparators);
                        // A valid position is the name with its colon plus six numbers, for
                        // example "CurPosJ:", "0", "90", "-45", "0", "30", "0".
                        if (values.Length == 7)
                        {
                            // If the first item matches neither name with a colon, neither branch
                            // runs and the result is ValOK with no coordinates updated.
                            if (values[0] == "CurPosP:")
                            {
                                try
                                {
                                    // The six numbers go to the RobCoord.XYZ constructor in reply
                                    // order, parsed with '.' as the decimal separator.
                                    RecBlock.ReceivedXYZ = new RobCoord.XYZ(Double.Parse(values[1],CultureInfo.InvariantCulture), Double.Parse(values[2],CultureInfo.InvariantCulture), Double.Parse(values[3],CultureInfo.InvariantCulture), Double.Parse(values[4],CultureInfo.InvariantCulture), Double.Parse(values[5],CultureInfo.InvariantCulture), Double.Parse(values[6],CultureInfo.InvariantCulture));
                                }
                                catch (FormatException)
                                {
                                    ErrorShow("Bad answer recieved [E3] - bad format of values");
                                    return TcpC3Com.ReceiveBlock.RecState.ValError;
                                }
                                catch (OverflowException)
                                {
                                    ErrorShow("Bad answer recieved [E4] - long values");
                                    return TcpC3Com.ReceiveBlock.RecState.ValError;
                                }
                            }
                            else if (values[0] == "CurPosJ:")
                            {
                                try
                                {
                                    // The same six-number parse as CurPosP, here filling
                                    // RecBlock.ReceivedJntAngl.
                                    RecBlock.ReceivedJntAngl = new RobCoord.JntAngl(Double.Parse(values[1],CultureInfo.InvariantCulture), Double.Parse(values[2],CultureInfo.InvariantCulture), Double.Parse(values[3],CultureInfo.InvariantCulture), Double.Parse(values[4],CultureInfo.InvariantCulture), Double.Parse(values[5],CultureInfo.InvariantCulture), Double.Parse(values[6],CultureInfo.InvariantCulture));
                                }
                                catch (FormatException)
                                {
                                    ErrorShow("Bad answer recieved [E3] - bad format of values");
                                    return TcpC3Com.ReceiveBlock.RecState.ValError;
                                }
                                catch (OverflowException)
                                {
                                    ErrorShow("Bad answer recieved [E4] - long values");
                                    return TcpC3Com.ReceiveBlock.RecState.ValError;
                                }
                            }
                        }
                        else
                        {
                            ErrorShow("Bad answer recieved [E2] - bad values");
                            return TcpC3Com.ReceiveBlock.RecState.ValError;
                        }
                    }
                    else if (SentData == "DI")
                    {
                        // Every "DI:" is removed and leading spaces trimmed; Convert.ToBoolean
                        // accepts "True" or "false" in any case, but "1" throws FormatException
                        // and gives ValError.
                        string rs = resp.Replace("DI:", "");
                        rs =rs.TrimStart();
                        try
                        {
                            RecBlock.RecBool = Convert.ToBoolean(rs, CultureInfo.InvariantCulture);
                        }
                        catch (FormatException)
                        {
                            ErrorShow("Bad answer recieved [E3] - bad format of values");
                            return TcpC3Com.ReceiveBlock.RecState.ValError;
                        }
                    }
                    else if (SentData == "DOR")
                    {
                        // Same boolean parsing as DI, after removing "DOR:".
                        string rs = resp.Replace("DOR:", "");
                        rs =rs.TrimStart();
                        try
                        {
                            RecBlock.RecBool = Convert.ToBoolean(rs, CultureInfo.InvariantCulture);
                        }
                        catch (FormatException)
                        {
                            ErrorShow("Bad answer recieved [E3] - bad format of values");
                            return TcpC3Com.ReceiveBlock.RecState.ValError;
                        }

                    }
                    else if (SentData == "GoM")
                    {
                        // Same boolean parsing as DI, after removing "GoM:".
                        string rs = resp.Replace("GoM:", "");
                        rs =rs.TrimStart();
                        try
                        {
                            RecBlock.RecBool = Convert.ToBoolean(rs, CultureInfo.InvariantCulture);
                        }
                        catch (FormatException)
                        {
                            ErrorShow("Bad answer recieved [E3] - bad format of values");
                            return TcpC3Com.ReceiveBlock.RecState.ValError;
                        }

                    }
                    else if (SentData == "PullM")
                    {
                        // Same boolean parsing as DI, after removing "PullM:".
                        string rs = resp.Replace("PullM:", "");
                        rs =rs.TrimStart();
                        try
                        {
                           RecBlock.RecBool = Convert.ToBoolean(rs, CultureInfo.InvariantCulture);
                        }
                        catch (FormatException)
                        {
                            ErrorShow("Bad answer recieved [E3] - bad format of values");
                            return TcpC3Com.ReceiveBlock.RecState.ValError;
                        }

                    }
                }
                else
                {
                    // A reply for another command is rejected without an error message, and
                    // Validated is cleared.
                    Validated = false;
                    return TcpC3Com.ReceiveBlock.RecState.ValError;
                }
                // Reached by every matching reply whose branch parsed or which has no branch.
                return TcpC3Com.ReceiveBlock.RecState.ValOK;


              
        }

        /// <summary>
        /// The interval is applied only when the timer is first created; a later call with another
        /// time restarts the existing timer at its old interval. Passing false disposes the timer,
        /// and the next true creates a new one.
        /// </summary>
        public void TryAliveSet(bool stat, double time)
        {
            if (stat)
            {
                if (trAliveTimer == null)
                {
                    trAliveTimer = new System.Timers.Timer(time);
                    trAliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(trAliveTimer_Elapsed);
                }
                trAliveTimer.Enabled = true;
                trAliveTimer.Start();
                TryAlive = true;
            }
            else
            {
                if (trAliveTimer != null)   trAliveTimer.Dispose();
                trAliveTimer = null;
                TryAlive = false;
            }

        }
        /// <summary>
        /// Writes the probe "!L\n" with no InfoShow line and no Connected check; ReadResponse sets
        /// SentData to "L", so the shorter timeout and the silent reply handling apply.
        /// </summary>
        private bool SendL()
        {
            try
            {
                string s = "L";
                string data = "!" + s + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Elapsed runs on a pool thread; posting the probe to the owner's context keeps it from
        /// interleaving with the owner's own sends.
        /// </summary>
        private void trAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //"L" se posila na vlakne vlastnika (jako udalosti), aby se neprekrylo s jeho prikazy
            contextThread.Post(new SendOrPostCallback(delegate (object state)
            {
                // Refreshes Connected from the socket so a link lost without a read error stops
                // the probes.
                Connected = clientInst.Connected;
                // Skips the probe while a reply is still awaited.
                if (Connected && !(RecBlock.State == TcpC3Com.ReceiveBlock.RecState.Waiting))
                    SendL();
            }), null);

        }

        /// <summary>
        /// Every Send method follows the same order: clear old reply text, write synchronously,
        /// then start the read. A SocketException or IOException closes the link and returns false.
        /// </summary>
        public bool SendInit()
        {
            if (!Connected) return false;
            try
            {
                string s = "Init";
                string data = "!" + s + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                Initialized = true;
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// For example, High with Speed 50 and the rest 0 sends "!InitS\n2 50 0 0 0 0 0\n": the
        /// power value and six parameters, with the name on its own line.
        /// </summary>
        public bool SendInitS(TcpC3Com.PowerState power, TcpC3Com.InitPar parameters)
        {
            if (!Connected) return false;
            try
            {
                string s = "InitS";
                string data = "!" + s + dEnd;
                data += ((int)power).ToString(CultureInfo.InvariantCulture) + dDel;
                data += parameters.Speed.ToString(CultureInfo.InvariantCulture) + dDel;
                data += parameters.Accel.ToString(CultureInfo.InvariantCulture) + dDel + parameters.Decel.ToString(CultureInfo.InvariantCulture) + dDel;
                data += parameters.SpeedS.ToString(CultureInfo.InvariantCulture) + dDel;
                data += parameters.AccelS.ToString(CultureInfo.InvariantCulture) + dDel + parameters.DecelS.ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                Initialized = true;
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }

        }

        /// <summary>
        /// For example, Low sends "!Power\n1\n".
        /// </summary>
        public bool SendPower(TcpC3Com.PowerState power)
        {
            if (!Connected) return false;
            try
            {
                string s = "Power";
                string data = "!" + s + dEnd;
                data = data + ((int)power).ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                Initialized = true;
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }

        }

        /// <summary>
        /// Only asks the peer to exit and awaits its reply; the socket stays open until Close.
        /// </summary>
        public bool SendClose()
        {
            if (!Connected) return false;
            try
            {
                string s = "Exit";
                string data = "!" + s + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;
            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// A query uses the "?" prefix: input 3 sends "?DI\n3\n", and the reply sets RecBool.
        /// </summary>
        public bool SendDI(byte inputNum)
        {
            if (!Connected) return false;
            try
            {
                string s = "DI";
                string data = "?" + s + dEnd;
                data = data + inputNum.ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                Initialized = true;
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Convert.ToByte(bool) gives 1 or 0, so setting output 4 on sends "!DO\n4 1\n".
        /// </summary>
        public bool SendDO(byte outputNum, bool outputVal)
        {
            if (!Connected) return false;
            try
            {
                string s = "DO";
                string data = "!" + s + dEnd;
                data = data + outputNum.ToString(CultureInfo.InvariantCulture) + dDel;
                data = data + Convert.ToByte(outputVal).ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                Initialized = true;
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Reads an output back: output 4 sends "?DOR\n4\n", and the reply sets RecBool.
        /// </summary>
        public bool SendDOR(byte outputNum)
        {
            if (!Connected) return false;
            try
            {
                string s = "DOR";
                string data = "?" + s + dEnd;
                data = data + outputNum.ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                Initialized = true;
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Sends the six coordinate Str values x y z u v w, separated by single spaces.
        /// </summary>
        public bool SendGo(RobCoord.XYZ inCoord)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord) inCoord.CheckCoord(true);
                string s = "Go";
                string data = "!" + s + dEnd;
                data = data + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// The magnet flag goes first as 1 or 0, followed by the six coordinates.
        /// </summary>
        public bool SendGoM(bool magnet, RobCoord.XYZ inCoord)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord) inCoord.CheckCoord(true);
                string s = "GoM";
                string data = "!" + s + dEnd;
                data = data + Convert.ToByte(magnet).ToString(CultureInfo.InvariantCulture) + dDel;
                data = data + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Same layout as SendGo under the name "Move".
        /// </summary>
        public bool SendMove(RobCoord.XYZ inCoord)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord) inCoord.CheckCoord(true);
                string s = "Move";
                string data = "!" + s + dEnd;
                data = data + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Twelve values on one line: destination x..w first, then middle x..w.
        /// </summary>
        public bool SendArc(RobCoord.XYZ destCoord, RobCoord.XYZ middleCoord)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord)
                {
                    destCoord.CheckCoord(true);
                    middleCoord.CheckCoord(true);
                }
                string s = "Arc";
                string data = "!" + s + dEnd;
                data = data + destCoord.x.Str + dDel + destCoord.y.Str + dDel + destCoord.z.Str + dDel + destCoord.u.Str + dDel + destCoord.v.Str + dDel + destCoord.w.Str + dDel;
                data = data + middleCoord.x.Str + dDel + middleCoord.y.Str + dDel + middleCoord.z.Str + dDel + middleCoord.u.Str + dDel + middleCoord.v.Str + dDel + middleCoord.w.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Eleven values: pull type, all six of position A, the height, then only x, y and z of
        /// position B.
        /// </summary>
        public bool SendPullM(RobCoord.XYZ posACoord, RobCoord.XYZ posBCoord, double height, TcpC3Com.PullType pullType)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord)
                {
                }
                string s = "PullM";
                string data = "!" + s + dEnd;
                data = data + ((int)pullType).ToString(CultureInfo.InvariantCulture) + dDel;
                data = data + posACoord.x.Str + dDel + posACoord.y.Str + dDel + posACoord.z.Str + dDel + posACoord.u.Str + dDel + posACoord.v.Str + dDel + posACoord.w.Str + dDel;
                data = data + height.ToString(CultureInfo.InvariantCulture) + dDel + posBCoord.x.Str + dDel + posBCoord.y.Str + dDel + posBCoord.z.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Sends joint values J1 to J6 in order.
        /// </summary>
        public bool SendGoJnt(RobCoord.JntAngl inCoord)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord) inCoord.CheckCoord(true);
                string s = "GoJnt";
                string data = "!" + s + dEnd;
                data = data + inCoord.J1.Str + dDel+ inCoord.J2.Str + dDel+ inCoord.J3.Str + dDel+ inCoord.J4.Str + dDel+ inCoord.J5.Str + dDel+ inCoord.J6.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Same layout as SendGoJnt under the name "MoveJnt".
        /// </summary>
        public bool SendMoveJnt(RobCoord.JntAngl inCoord)
        {
            if (!Connected) return false;
            try
            {
                if (CheckSendCoord) inCoord.CheckCoord(true);
                string s = "MoveJnt";
                string data = "!" + s + dEnd;
                data = data + inCoord.J1.Str + dDel + inCoord.J2.Str + dDel + inCoord.J3.Str + dDel + inCoord.J4.Str + dDel + inCoord.J5.Str + dDel + inCoord.J6.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Same six-joint layout as SendGoJnt but without the CheckSendCoord check.
        /// </summary>
        public bool SendRotAll(RobCoord.JntAngl inCoord)
        {
            if (!Connected) return false;
            try
            {
                string s = "RotAll";
                string data = "!" + s + dEnd;
                data = data + inCoord.J1.Str + dDel + inCoord.J2.Str + dDel + inCoord.J3.Str + dDel + inCoord.J4.Str + dDel + inCoord.J5.Str + dDel + inCoord.J6.Str + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// For example, joint 3 by -45.5 sends "!RotJnt\n3 -45.5\n"; invariant culture keeps '.' as
        /// the decimal point.
        /// </summary>
        public bool SendRotJnt(int inJNum, double inJRot)
        {
            if (!Connected) return false;
            try
            {
                string s = "RotJnt";
                string data = "!" + s + dEnd;
                data = data + inJNum.ToString(CultureInfo.InvariantCulture) + dDel + inJRot.ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Numbers above 15 are reduced to 15 with a message, so 20 sends 15; 0 is refused and
        /// returns false without sending, and negative numbers pass unchanged.
        /// </summary>
        public bool SendToolSet(int setNum, RobCoord.XYZ inCoord)
        {
            if (!Connected) return false;
            try
            {
                if (setNum > 15)
                {
                    setNum = 15;
                    ErrorShow("Unsupported number of tool set:");
                }
                if (setNum != 0)
                {
                    string s = "ToolS";
                    string data = "!" + s + dEnd;
                    data = data + setNum.ToString(CultureInfo.InvariantCulture) + dDel + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;
                    Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                    StartSendingProc(s);
                    streamInst.Write(sendBytes, 0, sendBytes.Length);
                    InfoShow("Sent" + data);
                    ReadResponse(s);
                    return true;
                }
                else ErrorShow("Tool set num. 0 doesn't support any offsets");
            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
            }
            return false;
        }

        /// <summary>
        /// Same limit of 15 as SendToolSet, but set 0 is sent.
        /// </summary>
        public bool SendTool(int setNum)
        {
            if (!Connected) return false;
            try
            {
                if (setNum > 15)
                {
                    setNum = 15;
                    ErrorShow("Unsupported number of tool set:");
                }
                string s = "Tool";
                string data = "!" + s + dEnd;
                data = data + setNum.ToString(CultureInfo.InvariantCulture) + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Uses the first six array elements, space-separated with no trailing delimiter; the array
        /// must hold at least six.
        /// </summary>
        public bool SendHomeSet(double[] inJ)
        {
            if (!Connected) return false;
            try
            {
                string s = "HomeS";
                string data = "!" + s + dEnd;
                for(int i=0;i<6;i++)
                {
                    data += inJ[i].ToString(CultureInfo.InvariantCulture);
                    if (i != 5) data += dDel;
                }
                data += dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Sends "!Home\n" with no arguments.
        /// </summary>
        public bool SendHome()
        {
            if (!Connected) return false;
            try
            {
                string s = "Home";
                string data = "!" + s + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;
            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Query whose reply ReceiveParser turns into RecBlock.ReceivedXYZ.
        /// </summary>
        public bool SendCurPosP()
        {
            if (!Connected) return false;
            try
            {
                string s = "CurPosP";
                string data = "?" + s + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }

        /// <summary>
        /// Query whose reply ReceiveParser turns into RecBlock.ReceivedJntAngl.
        /// </summary>
        public bool SendCurPosJ()
        {
            if (!Connected) return false;
            try
            {
                string s = "CurPosJ";
                string data = "?" + s + dEnd;
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                StartSendingProc(s);
                streamInst.Write(sendBytes, 0, sendBytes.Length);
                InfoShow("Sent" + data);
                ReadResponse(s);
                return true;

            }
            catch (Exception s) when (s is SocketException || s is System.IO.IOException)
            {
                SendingError(s);
                return false;
            }
        }
    }
}
