// STAND-IN of the robot controller, not the controller: a plain TCP server on 127.0.0.1 that answers
// what TcpC3Com (src/EpsonC3Com) sends, so its callers can be tried without a robot. Nothing moves;
// it only keeps the point, the joints and the outputs that the commands set.
// Start: mono stubs/RobotController/bin/Debug/net48/RobotController.exe [port]   (port default 2000)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RobotController
{
    public class Controller
    {
        // počet hodnot na řádku argumentů (0 = příkaz nemá řádek argumentů)
        private static readonly Dictionary<string, int> argCount = new Dictionary<string, int>
        {
            { "L", 0 }, { "Init", 0 }, { "Exit", 0 }, { "Home", 0 }, { "CurPosP", 0 }, { "CurPosJ", 0 },
            { "InitS", 7 }, { "Power", 1 }, { "Tool", 1 }, { "ToolS", 7 }, { "HomeS", 6 },
            { "DI", 1 }, { "DO", 2 }, { "DOR", 1 },
            { "Go", 6 }, { "Move", 6 }, { "Arc", 12 }, { "GoM", 7 }, { "PullM", 11 },
            { "GoJnt", 6 }, { "MoveJnt", 6 }, { "RotAll", 6 }, { "RotJnt", 2 }
        };

        private readonly object lockObj = new object();
        private double[] point = new double[6];
        private double[] joints = new double[6];
        private double[] home = new double[6];
        private bool[] outputs = new bool[256];

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Int32.Parse(args[0], CultureInfo.InvariantCulture) : 2000;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Robot controller stand-in listening on 127.0.0.1:" + port);
            new Controller().Serve(listener);
        }

        // přijímá klienty, dokud listener neskončí
        public void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Thread t = new Thread(() => Handle(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void Handle(TcpClient client)
        {
            Console.WriteLine("Client connected");
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (!line.StartsWith("!") && !line.StartsWith("?"))
                        {
                            // zbytek po neznámém příkazu - odpověď už odešla
                            Console.WriteLine("skipped: " + line);
                            continue;
                        }
                        string name = line.Substring(1);
                        string args = "";
                        string answer;
                        int n;
                        if (!argCount.TryGetValue(name, out n)) answer = "E_1";
                        else
                        {
                            if (n > 0) args = reader.ReadLine() ?? "";
                            double[] v = ParseArgs(args, n);
                            lock (lockObj)
                            {
                                answer = v == null ? "E_2" : Answer(name, v);
                            }
                        }
                        Console.WriteLine(line + (args == "" ? "" : " " + args.Trim()) + " -> <" + answer);
                        byte[] bytes = Encoding.ASCII.GetBytes("<" + answer + "\r\n");
                        stream.Write(bytes, 0, bytes.Length);
                        if (name == "Exit") break;
                    }
                }
            }
            catch (IOException) { }
            Console.WriteLine("Client disconnected");
        }

        // n čísel oddělených mezerou (invariantní kultura), jinak null
        private static double[] ParseArgs(string args, int n)
        {
            string[] parts = args.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != n) return null;
            double[] v = new double[n];
            for (int i = 0; i < n; i++)
            {
                if (!Double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return null;
            }
            return v;
        }

        private static bool IsIndex(double d, int min, int max)
        {
            return d == Math.Floor(d) && d >= min && d <= max;
        }

        private static string Join(double[] v)
        {
            return String.Join(" ", v.Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }

        // vrací odpověď bez "<"; stav mění jen příkazy, které robotem hýbou nebo něco nastavují
        private string Answer(string name, double[] v)
        {
            switch (name)
            {
                case "CurPosP": return "CurPosP: " + Join(point);
                case "CurPosJ": return "CurPosJ: " + Join(joints);
                case "HomeS": home = v; break;
                case "Home": joints = (double[])home.Clone(); break;
                case "Go":
                case "Move":
                case "Arc":                     // cílový bod je první, průchozí druhý
                    point = v.Take(6).ToArray(); break;
                case "GoM":                     // příznak magnetu, pak bod; odpověď: drží magnet?
                    point = v.Skip(1).ToArray();
                    return "GoM: " + (v[0] != 0);
                case "PullM":                   // typ, bod A, výška, bod B x y z; odpověď: drží magnet na konci?
                    point = new double[] { v[8], v[9], v[10], v[4], v[5], v[6] };
                    return "PullM: " + (v[0] == 1);
                case "GoJnt":
                case "MoveJnt":
                case "RotAll":
                    joints = v; break;
                case "RotJnt":
                    if (!IsIndex(v[0], 1, 6)) return "E_2";
                    joints[(int)v[0] - 1] = v[1]; break;
                case "DO":
                    if (!IsIndex(v[0], 0, 255) || !IsIndex(v[1], 0, 1)) return "E_2";
                    outputs[(int)v[0]] = v[1] == 1; break;
                case "DOR":
                case "DI":                      // vstupy jsou zapojeny zpět na výstupy stejného čísla
                    if (!IsIndex(v[0], 0, 255)) return "E_2";
                    return name + ": " + outputs[(int)v[0]];
            }
            return name;
        }
    }
}
