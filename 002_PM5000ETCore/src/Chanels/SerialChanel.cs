using System.IO;
using System.IO.Ports;

namespace PM5000ET.Core.Chanels
{
    /// <summary>
    /// Link to the monitor over an RS232 port.
    /// </summary>
    public class SerialChanel : StreamChanel
    {
        private SerialPort _port;

        /// <summary>
        /// The port's name, for example "COM1".
        /// </summary>
        public string Address { get; set; }

        protected override Stream OpenStream()
        {
            _port = new SerialPort(Address) { ReadTimeout = ReadTimeout, WriteTimeout = WriteTimeout };
            _port.Open();
            return _port.BaseStream;
        }

        protected override void DiscardInput()
        {
            _port.DiscardInBuffer();
        }

        protected override void CloseStream()
        {
            if (_port != null)
                _port.Close();
            _port = null;
        }
    }
}
