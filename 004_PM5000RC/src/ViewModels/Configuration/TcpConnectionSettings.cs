/*
 * Holds the TCP/IP address, port, timeouts and retry count for one connection and is serialized to
 * XML as an element per value, with the address written as text through Ip. Setters that change
 * what ToString shows also raise Description, so any list that shows the setting by its text
 * updates. Any raised change also reaches the base class handler, which calls SaveAction.
 * GetChannel copies the current values into a new TCPChanel.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using PM5000ET.Core.Chanels;
using PM5000ET.Core.Interfaces;

namespace PM5000RC.ViewModels.Configuration
{
    /// <summary>
    /// Класс инкапсулирующий параметры подключения к TCP/IP
    /// </summary>
    [Serializable]
    public class TcpConnectionSettings : AbstractConnectionSettings
    {
        /// <summary>
        /// Конструктор класса инкапсулирующего параметры TCP/IP
        /// </summary>
        public TcpConnectionSettings(Action<AbstractConnectionSettings> del):base(del){}

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. It passes a null delete action,
        /// so the Delete command stays disabled until DeleteAction is assigned.
        /// </summary>
        public TcpConnectionSettings():base(null){}

        /// <summary>
        /// Переменная инкапсуляции IP-адреса
        /// </summary>
        private IPAddress _ipAddress = new IPAddress(new Byte[] { 127, 0, 0, 1 });

        /// <summary>
        /// IP адрес устройства
        /// </summary>
        [XmlElement]
        public string Ip
        {
            get { return IpAddress.ToString(); }
            // IPAddress.Parse throws on null or malformed text. Setting Ip raises no
            // PropertyChanged, so it does not trigger SaveAction; IpAddress is the notifying path.
            set { _ipAddress = IPAddress.Parse(value); }
        }

        [XmlIgnore]
        public IPAddress IpAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                // Description is raised because ToString is built from the address and the port.
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => IpAddress);
            }
        }

        /// <summary>
        /// Переменная инкапсуляции порта
        /// </summary>
        private ushort _port = 4000;

        /// <summary>
        /// Порт устройства
        /// </summary>
        [XmlElement]
        public ushort Port
        {
            get { return _port; }
            set
            {
                _port = value;
                // A ushort accepts every TCP port from 0 to 65535.
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => Port);
            }
        }

        /// <summary>
        /// Таймаут чтения
        /// </summary>
        private int _readTimeout = 5000;

        [XmlElement]
        public int ReadTimeout
        {
            get { return _readTimeout; }
            set
            {
                _readTimeout = value;
                // The timeouts and retry count do not appear in ToString, so these setters raise
                // only their own property.
                RaisePropertyChanged(()=>ReadTimeout);
            }
        }

        /// <summary>
        /// Таймаут записи
        /// </summary>
        private int _writeTimeout = 5000;

        [XmlElement]
        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set
            {
                _writeTimeout = value;
                RaisePropertyChanged(() => WriteTimeout);
            }
        }

        /// <summary>
        /// Таймаут соединения
        /// </summary>
        private short _connectionTimeout = 30000;

        /// <summary>
        /// Stored as a short, which tops out at 32767, so the default of 30000 fits.
        /// </summary>
        [XmlElement]
        public short ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set
            {
                _connectionTimeout = value;
                RaisePropertyChanged(() => ConnectionTimeout);
            }
        }

        /// <summary>
        /// Количество перезапросов
        /// </summary>
        private int _countRepeate = 5;

        [XmlElement]
        public int CountRepeate
        {
            get { return _countRepeate; }
            set
            {
                _countRepeate = value;
                RaisePropertyChanged(() => CountRepeate);
            }
        }

        /// <summary>
        /// Метод возвращает приспособленый к параметрам tcp/ip settings канал связи TCP/IP
        /// </summary>
        public override IChanel GetChannel()
        {
            // Each call builds a new channel from the values current at that moment.
            return new TCPChanel
            {
                Address = IpAddress,
                Port = Port,
                ConnectionTimeout = ConnectionTimeout,
                ReadTimeout = ReadTimeout,
                WriteTimeout = WriteTimeout,
                CountRepeate = CountRepeate
            };
        }

        /// <summary>
        /// Определяет текстовое представление экземпляра класса настройки
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}", IpAddress, Port);
        }
    }
}
