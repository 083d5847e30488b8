/*
 * Checks PM5000ET.Core's Commands parameter tables and value types without a monitor. It covers
 * loading the shipped Data XML files, tracking which rows an edit changes, and refusing reads and
 * writes that have no link or nothing to send. It also covers unpacking zlib-packed firmware text
 * and carrying ICustomType values through XmlSerializer under a culture that writes decimals with
 * a comma. Two helpers build the inputs: RoundTrip serializes and reloads a list of values, and
 * Zlib packs bytes in the form UnpackFirmware accepts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using PM5000ET.Core;
using PM5000ET.Core.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PM5000RC.Tests
{
    /// <summary>
    /// Test classes in this assembly run one at a time, as the assembly attribute above sets,
    /// because ConnectionSettingsTests and MonitorTests both fill the static Commands._detectors
    /// list.
    /// </summary>
    public class CommandsTests
    {
        [Fact]
        public void AShippedParameterFileLoadsAndAnEditMarksOnlyItsRow()
        {
            // The arguments are the parameter file, the unit number the table addresses on its
            // link (MonitorTests gives two detector tables units 0 and 1), a name and the channel,
            // null here so nothing can be read or written.
            var cmd = new Commands("Data/Controller.xml", 0, "Controller", null);
            Assert.Equal(5, cmd.ListCommands.Count);
            var interval = cmd.ListCommands.FindByNum("P68");
            var value = Assert.IsType<IntValue>(interval.Value);
            Assert.Equal(200, value.Value);
            Assert.Equal(1000, value.MaxValue);
            Assert.IsType<DetectorMaskValue>(cmd.ListCommands.FindByNum("P32").Value);
            Assert.False(cmd.ListCommands.FindByNum("P10").Write);
            // Nothing has been edited yet, so a fresh load reports no changes even though every
            // row already holds its file value.
            Assert.False(cmd.HasChanges());

            // Setting the typed value is enough to mark the row; no call on cmd is needed for
            // HasChanges and GetChanges to see it.
            value.Value = 300;

            Assert.True(value.IsModified);
            Assert.True(cmd.HasChanges());
            // GetChanges returns a CommandSet holding just the modified rows, here P68 alone with
            // its new value 300.
            var changes = (CommandSet)cmd.GetChanges();
            Assert.Equal(new[] { "P68" }, changes.ListCommands.Select(x => x.Num).ToArray());
            Assert.Equal(300, ((ICustomType)changes.ListCommands.Single().Value).Value);
        }

        [Fact]
        public void ReadingOrWritingWithoutALinkOrChangesIsRefused()
        {
            var cmd = new Commands("Data/Controller.xml", 0, "Controller", null);
            // With no channel, both directions fail with DataException.
            Assert.Throws<System.Data.DataException>(() => cmd.ReadAll());
            Assert.Throws<System.Data.DataException>(() => cmd.WriteAll());
            // Once a channel is set, even one never opened, WriteAll gets past the link check and
            // fails instead because no row has changed.
            cmd.Channel = new PM5000ET.Core.Chanels.TCPChanel();
            Assert.Equal("No changes detected.", Assert.Throws<System.Data.DataException>(() => cmd.WriteAll()).Message);
        }

        [Fact]
        public void EveryShippedParameterFileLoadsWithTypedValues()
        {
            // Data is resolved against the current directory, the same place the other tests load
            // Controller.xml and Detector.xml from; each file is loaded under its own path as its
            // name.
            foreach (var file in Directory.GetFiles("Data", "*.xml"))
            {
                var cmd = new Commands(file, 0, file, null);
                Assert.True(cmd.ListCommands.Count > 0, file);
                Assert.All(cmd.ListCommands, row => Assert.IsAssignableFrom<ICustomType>(row.Value));
            }
        }

        [Fact]
        public void AMissingParameterFileThrowsFileNotFound()
        {
            Assert.Throws<FileNotFoundException>(() => new Commands("Data/None.xml", 0, "None", null));
        }

        [Fact]
        public void UnpackFirmwareSplitsDetectorSectionsInto47CharacterRecords()
        {
            // The first two body lines together fill exactly one record: 20 characters, a joining
            // space and 26 characters make 47, while c and d are already 47 long and pass through
            // alone; "@G" and "@N" head sections and come back unchanged.
            string a = new string('A', 20), b = new string('B', 26), c = new string('C', 47), d = new string('D', 47);
            var text = "@G\r\n" + a + "\r\n" + b + "\r\n" + c + "\r\n@N\r\n" + d + "\r\n";
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, Zlib(Encoding.ASCII.GetBytes(text)));
            try
            {
                // ToList drains the result inside the try, so the temporary file still exists
                // while it is read.
                var lines = Commands.UnpackFirmware(file).ToList();
                Assert.Equal(new[] { "@G", a + " " + b, c, "@N", d }, lines);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UnpackFirmwareRefusesAFileThatIsNotPacked()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "not packed at all");
            try
            {
                // ToList forces the whole read inside the lambda, so the exception is raised there
                // even if UnpackFirmware yields its lines lazily.
                Assert.Throws<ArgumentException>(() => Commands.UnpackFirmware(file).ToList());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ValuesReadFromTheMonitorAndWrittenToXmlUnderACommaLocaleReadBackAsTheyWere()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes one half as 0,5, so any parsing or printing below that followed the
            // current culture instead of a fixed one would alter the values on their way through
            // XML.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "274", "300" }, RoundTrip(() => new VersionValue(), "274", "300"));
                Assert.Equal(new[] { "5", "7" }, RoundTrip(() => new IntValue(), "5", "7"));
                Assert.Equal(new[] { "Lane", "Gate" }, RoundTrip(() => new StringValue(), "Lane", "Gate"));
                Assert.Equal(new[] { "192.168.1.100", "192.168.1.101" }, RoundTrip(() => new IPAddressValue(), "192.168.1.100", "192.168.1.101"));
                // With Accuracy 2 the monitor's integer text is scaled by 100: 50 reads as 0.5 and
                // 125 as 1.25.
                Assert.Equal(new[] { "0.5", "1.25" }, RoundTrip(() => new FixedPointValue { Accuracy = 2 }, "50", "125"));
                // The monitor's text gives day, month, year, hour, minute and second separated by
                // dots; printed under the invariant culture the value comes back month first.
                Assert.Equal(new[] { "12/14/2026 15:30:45" }, RoundTrip(() => new DateTimeValue(), "14.12.2026.15.30.45"));
            }
            finally
            {
                // The culture is restored so later tests on this thread see the original one.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ArgumentsForTheMonitorFollowTheTypesRules()
        {
            var gain = new FixedPointValue { Accuracy = 2, MaxValue = 2 };
            // With Accuracy 2, 29 stands for 0.29, under the MaxValue of 2, and the argument built
            // for the monitor keeps the unscaled form 29.
            gain.SetValue("29");
            Assert.Equal("29", gain.GetArgument());

            ICustomType mask = new IPMaskValue();
            mask.SetValue("255.0.255.0");
            Assert.False(mask.Verify());
            mask.SetValue("255.255.0.0");
            Assert.True(mask.Verify());

            // An address that was never set prints as an empty string.
            Assert.Equal("", new IPAddressValue().ToString());
        }

        /// <summary>
        /// Sets each value from the monitor's text, writes the list with XmlSerializer and reads it
        /// back.
        /// </summary>
        private static string[] RoundTrip<T>(Func<T> make, params string[] texts) where T : ICustomType
        {
            // One serializer handles the whole list, so each element goes out and comes back as
            // its concrete type T.
            var serializer = new XmlSerializer(typeof(List<T>));
            var xml = new StringWriter();
            serializer.Serialize(xml, texts.Select(text => { var value = make(); value.SetValue(text); return value; }).ToList());
            var read = (List<T>)serializer.Deserialize(new StringReader(xml.ToString()));
            // Values are printed with the invariant culture so the expected strings hold whatever
            // culture the test runs under.
            return read.Select(x => Convert.ToString(x.Value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The zlib format: a two-byte header, the deflated data and the Adler-32 of the input.
        /// </summary>
        private static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            // 0x78 0x9C is the usual zlib header for deflate with a 32 KB window and default
            // compression; as a 16-bit number, 30876, it is a multiple of 31 as the format
            // requires.
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            // leaveOpen is true, so disposing the DeflateStream flushes the last block without
            // closing output, which still has to take the checksum.
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            // Adler-32 keeps two sums modulo 65521, a starting at 1 and b at 0; for the single
            // byte 65 both become 66, giving 0x00420042.
            uint a = 1, b = 0;
            foreach (var x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            var adler = (b << 16) | a;
            // The checksum is appended most significant byte first, as zlib stores it.
            output.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            return output.ToArray();
        }
    }
}
