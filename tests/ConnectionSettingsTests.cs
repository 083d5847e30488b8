using System.Net;
using MonitorStandIn;
using PM5000ET.Core;
using PM5000ET.Core.Chanels;
using PM5000ET.Core.Interfaces;
using PM5000RC.ViewModels;
using PM5000RC.ViewModels.Configuration;
using Xunit;

namespace PM5000RC.Tests
{
    public class ConnectionSettingsTests
    {
        [Fact]
        public void ATcpProfileGivesALinkToItsMonitor()
        {
            // Port 0 lets the system pick a free port, which monitor.Port then reports.
            using (var monitor = new MonitorServer(0))
            {
                monitor.Start();
                var profile = AbstractConnectionSettings.NewInstance(EChannels.TCP, null);
                ((TcpConnectionSettings)profile).Port = (ushort)monitor.Port;
                var channel = profile.GetChannel();
                channel.Open();
                Assert.Equal(ChanelStatus.Connected, channel.Status);
                Commands.FindDetectors(channel);
                Assert.Equal(4, Commands._detectors.Count);
                channel.Dispose();
                Assert.Equal(ChanelStatus.Disconnected, channel.Status);
            }
        }

        [Fact]
        public void AnRs232ProfileGivesASerialLinkOnItsPort()
        {
            var profile = AbstractConnectionSettings.NewInstance(EChannels.RS232, null);
            ((SerialPortConnectionSettings)profile).Port = "COM3";
            ((SerialPortConnectionSettings)profile).ReadTimeout = 1500;
            // GetChannel only builds the SerialChanel and the test never opens it, so no COM3
            // device is needed.
            var channel = Assert.IsType<SerialChanel>(profile.GetChannel());
            Assert.Equal("COM3", channel.Address);
            Assert.Equal(1500, channel.ReadTimeout);
            Assert.Equal("COM3", profile.Description);
        }
    }
}
