using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MonitorStandIn;
using PM5000ET.Core;
using PM5000ET.Core.Chanels;
using PM5000ET.Core.Daily.EventFactory;
using PM5000ET.Core.Interfaces;
using PM5000ET.Core.Types;
using Xunit;

namespace PM5000RC.Tests
{
    /// <summary>
    /// PM5000ET.Core over a TCPChanel, with the monitor stand-in as the monitor.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        private readonly MonitorServer _monitor;
        private readonly TCPChanel _channel;

        public MonitorTests()
        {
            _monitor = new MonitorServer(0);
            _monitor.Start();
            _channel = Open(_monitor.Port);
        }

        public void Dispose()
        {
            _channel.Dispose();
            _monitor.Dispose();
        }

        private static TCPChanel Open(int port)
        {
            // Address, port, timeouts and repeat count are set before Open, which connects at
            // once.
            var channel = new TCPChanel { Address = IPAddress.Loopback, Port = port, ReadTimeout = 2000, ConnectionTimeout = 2000, CountRepeate = 2 };
            channel.Open();
            return channel;
        }

        [Fact]
        public void FindDetectorsFindsTheMonitorsDetectors()
        {
            Commands.FindDetectors(_channel);
            Assert.Equal(new byte[] { 0, 1, 4, 5 }, Commands._detectors.ToArray());
            Assert.Equal(ChanelStatus.Connected, _channel.Status);
        }

        [Fact]
        public void ReadAllFillsValuesAndFlagsRefusedRowsWriteAllSendsOnlyChangedRows()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, File.ReadAllText("Data/Controller.xml").Replace("<Num>P10</Num>", "<Num>P999</Num>"));
            var sent = new List<string>();
            try
            {
                var cmd = new Commands(file, 0, "Controller", _channel);
                _monitor.Answer("P68,S,0,250");
                cmd.ReadAll();
                Assert.Equal(250, ((ICustomType)cmd.ListCommands.FindByNum("P68").Value).Value);
                Assert.True(cmd.ListCommands.FindByNum("P999").Error);
                Assert.False(cmd.ListCommands.FindByNum("P68").Error);
                // One refused row sets ReadError for the whole table while the good rows still get
                // their values.
                Assert.True(cmd.ReadError);
                // Values fetched by ReadAll do not count as edits.
                Assert.False(cmd.HasChanges());

                ((ICustomType)cmd.ListCommands.FindByNum("P68").Value).Value = 400;
                // Subscribing only now keeps the read queries out of sent.
                _channel.OnSended += (s, p) => sent.Add(p.Query);
                cmd.WriteAll();

                // Only the edited row goes out, in the form number, S, unit, value.
                Assert.Equal(new[] { "P68,S,0,400" }, sent);
                Assert.False(cmd.HasChanges());
                // A G query answers with the number, a # and the value, so the monitor now holds
                // 400.
                Assert.Equal("P68#400", _monitor.Answer("P68,G,0"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TablesOfSeveralUnitsOnOneLinkTakeOnlyTheirOwnUnitsReplies()
        {
            // Both tables load the same file and share one link; only their unit numbers, 0 and 1,
            // tell them apart.
            var first = new Commands("Data/Detector.xml", 0, "Detector 0", _channel);
            var second = new Commands("Data/Detector.xml", 1, "Detector 1", _channel);
            _monitor.Answer("P43,S,1,1200");
            first.ReadAll();
            second.ReadAll();
            Assert.Equal(900, ((ICustomType)first.ListCommands.FindByNum("P43").Value).Value);
            Assert.Equal(1200, ((ICustomType)second.ListCommands.FindByNum("P43").Value).Value);
        }

        [Fact]
        public void AStaticCommandTheMonitorRefusesThrowsToItsCaller()
        {
            Commands.StartDetectorsTest(_channel);
            // The monitor's status shows the detector-test bit once the command is accepted.
            Assert.NotEqual(0u, _monitor.Status & MonitorServer.DetectorTestBit);
            // No firmware has been uploaded, so the monitor answers "Er".
            Assert.Throws<Exception>(() => Commands.StartDetectorRewriting(_channel, 0));
        }

        [Fact]
        public void DailyFilePollingTurnsTheMonitorsLinesIntoEvents()
        {
            // DailyFile's parsing worker runs for the file's life; outside xunit's context, the test
            // does not wait for it to end.
            SynchronizationContext.SetSynchronizationContext(null);
            var events = new List<AbstractDailyEvent>();
            // The monitor has made its first lines by the first poll.
            Thread.Sleep(1100);
            var daily = Commands.GetDailyFile(_channel);
            Assert.Equal(3135, daily.GAlgoritm);
            daily.Period = 300;
            daily.OnGetData += (s, e) => { lock (events) events.Add(e); };
            daily.StartRefreshing();
            // Waits up to about ten seconds, in 100 ms steps, for both a measurement event and a
            // line numbered 1.
            for (int i = 0; i < 100; i++)
            {
                // Events arrive on the parsing worker's thread, so every access to the list takes
                // its lock.
                lock (events)
                    if (events.OfType<MDataEvent>().Any() && events.Any(e => e.DailyString.StartsWith("1,"))) break;
                Thread.Sleep(100);
            }
            daily.StopRefreshing();
            daily.Dispose();
            lock (events)
            {
                Assert.Contains(events, e => e.DailyString.StartsWith("1,"));
                var data = events.OfType<MDataEvent>().First();
                Assert.Equal(7, data.Values.Length);
                Assert.True(data.Values[0] > 0);
                // The clock-only time in the line is placed on the date nearest now.
                Assert.True((DateTime.Now - data.TimeLabel).Duration() < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void OpeningWhereNothingListensRaisesOnErrorAndStaysDisconnected()
        {
            var port = _monitor.Port;
            // Closing the channel and the monitor frees the port, so nothing listens there any
            // more.
            _channel.Dispose();
            _monitor.Dispose();
            var channel = new TCPChanel { Address = IPAddress.Loopback, Port = port, ConnectionTimeout = 2000 };
            Exception error = null;
            channel.OnError += (s, e) => error = e;
            // By the time Open throws, the OnError handler has already run, so error is set when
            // checked.
            Assert.ThrowsAny<Exception>(() => channel.Open());
            Assert.NotNull(error);
            Assert.Equal(ChanelStatus.Disconnected, channel.Status);
        }

        [Fact]
        public void NoReplyAfterTheRepeatsClosesTheLink()
        {
            // A listener that accepts the connection but never answers.
            var silent = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var channel = new TCPChanel { Address = IPAddress.Loopback, Port = ((IPEndPoint)silent.LocalEndpoint).Port, ReadTimeout = 200, CountRepeate = 2 };
            int timeouts = 0, notReplied = 0, closed = 0;
            channel.OnTimeout += (s, e) => timeouts++;
            channel.OnNotReply += (s, e) => notReplied++;
            channel.OnClose += (s, e) => closed++;
            channel.Open();
            // With ReadTimeout 200 and CountRepeate 2 the command times out twice, then OnNotReply
            // fires once and the link closes once; the counts are checked right after SendCommand
            // returns, so all three have fired by then.
            channel.SendCommand(new DataPack("P68,G,0", ReplyType.Single, CommandMode.Read));
            silent.Stop();
            Assert.Equal(new[] { 2, 1, 1 }, new[] { timeouts, notReplied, closed });
            Assert.Equal(ChanelStatus.Disconnected, channel.Status);
        }

        [Fact]
        public void GetHistoryReadsTheMonitorsRecordsAndDeleteHistoryClearsThem()
        {
            var history = new History(_channel);
            history.GetHistory();
            var on = history.Buffer.First();
            Assert.Equal(EventType.On, on.Event);
            Assert.Equal(TypeChanel.Gamma, on.Type);
            Assert.True((DateTime.Now - on.TimeLabel).Duration() < TimeSpan.FromMinutes(1));
            Assert.Equal(4, on.Values.Length);

            // read keeps the first Buffer, which stays full after the second GetHistory, so
            // GetHistory puts a new collection in Buffer rather than clearing the old one.
            var read = history.Buffer;
            history.DeleteHistory();
            history.GetHistory();
            Assert.Empty(history.Buffer);
            Assert.NotEmpty(read);
        }

        [Fact]
        public void AbortStopsAHistoryReadUnderWay()
        {
            var history = new History(_channel);
            var pages = 0;
            // Aborting from the first history reply stops further pages, so exactly one page
            // arrives and its records stay in Buffer.
            _channel.OnReceived += (s, p) =>
            {
                if (p.TypeCommand != ReplyType.History) return;
                pages++;
                history.Abort();
            };
            history.GetHistory();
            Assert.Equal(1, pages);
            Assert.NotEmpty(history.Buffer);
        }
    }
}
