/*
 * A single TCP channel is opened first and passed to every later call. It stays open until the
 * daily reader has been stopped and disposed, and it is closed last. Parameters go through a
 * Commands table built from an XML description; the table is read in full, changed, written back
 * in full and read again.
 */
using System;
using System.Net;
using System.Threading;
using PM5000ET.Core;
using PM5000ET.Core.Chanels;
using PM5000ET.Core.Types;

namespace Example
{
    /// <summary>
    /// Talks to a monitor on this machine (the stand-in by default, port 4000): finds its detectors,
    /// reads and writes the controller parameters, prints the daily events for a few seconds.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument, if given, is the port and must be a whole number, or int.Parse
            // throws; with no arguments the port is 4000.
            var channel = new TCPChanel { Address = IPAddress.Loopback, Port = args.Length > 0 ? int.Parse(args[0]) : 4000 };
            channel.Open();

            Commands.FindDetectors(channel);
            Console.WriteLine("Detectors: {0}", string.Join(", ", Commands._detectors));

            var controller = new Commands("Data/Controller.xml", 0, "Controller", channel);
            controller.ReadAll();
            foreach (var row in controller.ListCommands)
                Console.WriteLine("{0} {1} = {2}{3}", row.Num, row.Name, row.Value, row.Error ? " (refused)" : "");

            // FindByNum looks up the row numbered P68, and its Value is used as an ICustomType.
            // The value printed after the change comes from a fresh ReadAll that follows WriteAll.
            var interval = (ICustomType)controller.ListCommands.FindByNum("P68").Value;
            interval.Value = 250;
            controller.WriteAll();
            controller.ReadAll();
            Console.WriteLine("P68 written and read back: {0}", interval.Value);

            var daily = Commands.GetDailyFile(channel);
            daily.OnGetData += (sender, e) => Console.WriteLine("{0:HH:mm:ss.fff} {1} status {2:X8}: {3}", e.TimeLabel, e, e.Status, e.DailyString);
            daily.StartRefreshing();
            // Events are printed only between StartRefreshing and StopRefreshing, so this
            // five-second sleep sets how long they are shown.
            Thread.Sleep(5000);
            daily.StopRefreshing();
            daily.Dispose();

            channel.Close();
            Console.WriteLine("Closed.");
        }
    }
}
