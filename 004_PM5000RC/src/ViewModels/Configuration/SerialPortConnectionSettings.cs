using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Xml.Serialization;
using PM5000ET.Core.Chanels;
using PM5000ET.Core.Interfaces;

namespace PM5000RC.ViewModels.Configuration
{
    /// <summary>
    /// Класс инкапсулирующий параметры подключения к коммуникационному порту
    /// </summary>
    [Serializable]
    public class SerialPortConnectionSettings : AbstractConnectionSettings
    {
        /// <summary>
        /// Конструктор класса инкапсулирующего параметры коммуникационного порта
        /// </summary>
        public SerialPortConnectionSettings(Action<AbstractConnectionSettings> del):base(del){}

        /// <summary>
        /// Parameterless constructor is needed by XmlSerializer; instances built this way have no
        /// delete callback.
        /// </summary>
        public SerialPortConnectionSettings():base(null){}

        /// <summary>
        /// Переменная инкапсуляции имени порта
        /// </summary>
        private string _port = "COM1";

        /// <summary>
        /// Id порта
        /// </summary>
        [XmlElement]
        public string Port
        {
            get { return _port; }
            // Description for a serial profile is the port name, so changing the port must refresh
            // it.
            set
            {
                _port = value;
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => Port);
            }
        }

        /// <summary>
        /// Время ожидания данных из порта при чтении
        /// </summary>
        private int _readTimeout = 5000;

        

        [XmlElement]
        public int ReadTimeout
        {
            get { return _readTimeout; }
            // Description does not depend on the timeout; the extra notification only causes an
            // extra save via the base handler.
            set
            {
                _readTimeout = value;
                RaisePropertyChanged(()=>Description);
                RaisePropertyChanged(() => ReadTimeout);
            }
        }

        /// <summary>
        /// Время ожидания данных из порта при записи
        /// </summary>
        private int _writeTimeout = 5000;

        [XmlElement]
        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set
            {
                _writeTimeout = value;
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => WriteTimeout);
            }
        }

        /// <summary>
        /// Время соединения
        /// </summary>
        private short _connectionTimeout = 30000;

        [XmlElement]
        public short ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set
            {
                _connectionTimeout = value;
                RaisePropertyChanged(() => Description);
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
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => CountRepeate);
            }
        }

        /// <summary>
        /// Метод возвращает приспособленый к параметрам port settings канал связи SERIAL_PORT
        /// </summary>
        public override IChanel GetChannel()
        {
            // Each call builds a fresh channel from the current values; later edits do not reach
            // channels already created.
            return new SerialChanel
            {
                Address = Port,
                ConnectionTimeout = ConnectionTimeout,
                CountRepeate = CountRepeate,
                ReadTimeout = ReadTimeout,
                WriteTimeout = WriteTimeout
            };
        }

        /// <summary>
        /// Определяет текстовое представление экземпляра класса настройки
        /// </summary>
        public override string ToString()
        {
            // Overrides the base display so a serial profile is shown by port, for example "COM1",
            // rather than by its user name.
            return Port;
        }


        /// <summary>
        /// Список доступных коммуникационных портов компьютера
        /// </summary>
        public string[] ComPorts
        {
            get
            {
                // Queried on every read, so the list reflects ports present at that moment and may
                // omit a saved Port.
                return SerialPort.GetPortNames();
            }
        }
    }
}
