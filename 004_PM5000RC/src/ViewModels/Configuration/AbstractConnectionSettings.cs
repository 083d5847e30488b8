using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Xml.Serialization;
using LightMVVM.Helpers;
using PM5000ET.Core.Chanels;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels.Configuration
{
    /// <summary>
    /// Абстрактный класс настройки канала связи в приложении
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SerialPortConnectionSettings))]
    [XmlInclude(typeof(TcpConnectionSettings))]
    public abstract class AbstractConnectionSettings : NotificationObject
    {
        /// <summary>
        /// Конструктор абстрактного класса
        /// </summary>
        protected AbstractConnectionSettings(Action<AbstractConnectionSettings> delete = null)
        {
            Id = Guid.NewGuid();
            NameConnection = Resources.AbstractConnectionSettings_AbstractConnectionSettings_New_Connection;
            DeleteAction = delete;
            Profiles = new List<int>();
            // Every property change, including Description, Profiles and derived fields, calls
            // SaveAction, so each setter persists the whole configuration once per raised
            // notification.
            PropertyChanged += (sender, args) =>
            {
                if (SaveAction != null)
                    SaveAction();
            };
        }

        /// <summary>
        /// Уникальный идентификатор, соответствующий имени настройки
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// Not serialized, so a deserialized instance has no delete callback and the Delete command
        /// stays disabled until the owner assigns one.
        /// </summary>
        [XmlIgnore]
        public Action<AbstractConnectionSettings> DeleteAction { get; set; }

        /// <summary>
        /// Not serialized; stays null after construction and deserialization until the owner sets
        /// it, and until then property changes are not saved.
        /// </summary>
        [XmlIgnore]
        public Action SaveAction { get; set; }

        /// <summary>
        /// Фабричный метод создания настройки канала связи
        /// </summary>
        public static AbstractConnectionSettings NewInstance(EChannels ch, Action<AbstractConnectionSettings> del)
        {
            // Only TCP and RS232 have settings classes; any other channel value throws instead of
            // returning null.
            switch (ch)
            {
                case EChannels.TCP:
                    return new TcpConnectionSettings(del);
                case EChannels.RS232:
                    return new SerialPortConnectionSettings(del);
                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        /// <summary>
        /// Переменная инкапсуляции имени соединения
        /// </summary>
        protected string _nameConnection;

        /// <summary>
        /// Наименование настройки соединения. Выбирается пользователем программы
        /// </summary>
        [XmlAttribute]
        public string NameConnection
        {
            get { return _nameConnection; }
            set
            {
                _nameConnection = value;
                // Description is derived from ToString, so it is raised alongside the name to
                // refresh bound displays.
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => NameConnection);
            }
        }

        /// <summary>
        /// Only the property getter Does not participate in the serialization.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Переменная инкапсуляции профилей для записи на датчики
        /// </summary>
        protected List<int> _profiles;

        /// <summary>
        /// Свойство контейнера профилей для записи на датчики
        /// </summary>
        [XmlElement]
        public List<int> Profiles
        {
            get { return _profiles; }
            // Replacing the list raises a change, but adding to or removing from the existing list
            // raises nothing and so does not trigger SaveAction.
            set
            {
                _profiles = value;
                RaisePropertyChanged(() => Profiles);
            }
        }

        /// <summary>
        /// Определяет текстовое представление экземпляра класса настройки
        /// </summary>
        public override string ToString()
        {
            return NameConnection;
        }

        /// <summary>
        /// Удаление конфигурации
        /// </summary>
        public ICommand Delete
        {
            get
            {
                // A new command object is built on every read, so bindings must re-read the
                // property to see a changed CanExecute.
                return new DelegateCommand(OnDelete, OnCanDelete);
            }
        }

        /// <summary>
        /// Метод возможности работы команды удаления
        /// </summary>
        private bool OnCanDelete()
        {
            return DeleteAction != null;
        }

        /// <summary>
        /// Обработчик команды удаления данного экземпляра
        /// </summary>
        private void OnDelete()
        {
            // Only reachable when OnCanDelete returned true, so DeleteAction is non-null here
            // unless cleared in between.
            DeleteAction(this);
        }

        /// <summary>
        /// Метод возвращает приспособленый к параметрам connection settings канал связи
        /// </summary>
        public abstract IChanel GetChannel();
    }
}
