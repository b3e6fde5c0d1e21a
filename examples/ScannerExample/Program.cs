/*
 * Example: lists the Ethernet scanners, connects to the address given on the command line, prints
 * the settings, changes the X range, reads one profile and disconnects.
 * Usage: mono examples/ScannerExample/bin/Debug/net48/ScannerExample.exe 127.0.0.1
 */
using System;
using Sensors.Scanners.MicroEpsilon;

namespace ScannerExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Exactly one argument, the scanner's address, is expected. Any other count prints the
            // usage and exits with code 2; a failed connection exits with 1 and a full run with 0.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: ScannerExample.exe <IP address>");
                return 2;
            }
            Console.WriteLine("Ethernet devices: " + string.Join(", ", scanCONTROL2750.GetAvailableDevices(InterfaceType.INTF_TYPE_ETHERNET)));

            var scanner = new scanCONTROL2750();
            if (!scanner.ConnectETH(args[0]))
            {
                Console.WriteLine("Cannot connect to " + args[0]);
                // The scanner is disposed on this path too, because the Disconnect and Dispose
                // calls at the end are reached only after a successful connection.
                scanner.Dispose();
                return 1;
            }
            Console.WriteLine("Connected to " + args[0] + ", settings:");
            object settings = scanner.Params;
            // Reflection over the public fields of whatever object Params returns prints every
            // setting without naming any. A uint array is joined with dots, so {1, 2, 3} prints as
            // 1.2.3.
            foreach (var field in settings.GetType().GetFields())
            {
                object value = field.GetValue(settings);
                Console.WriteLine("  " + field.Name + " = " + (value is uint[] array ? string.Join(".", array) : value));
            }

            scanner.XRange = XRanges.PLUSMINUS_20;
            Console.WriteLine("XRange set to " + scanner.XRange);

            if (scanner.StartMeas())
            {
                // A null result from GetValues becomes an empty array, so the count still prints
                // and the loop runs zero times.
                XZpoint[] points = scanner.GetValues() ?? new XZpoint[0];
                Console.WriteLine("Points: " + points.Length);
                // Only every 160th point is printed, at indices 0, 160, 320 and so on. A profile
                // of 640 points gives four lines.
                for (int i = 0; i < points.Length; i += 160)
                    Console.WriteLine($"  [{i}] X = {points[i].X:F3} mm, Z = {points[i].Z:F3} mm, intensity = {points[i].Intensity}, width = {points[i].Width}");
                // StopMeas is called only when StartMeas returned true.
                scanner.StopMeas();
            }
            scanner.Disconnect();
            scanner.Dispose();
            return 0;
        }
    }
}
