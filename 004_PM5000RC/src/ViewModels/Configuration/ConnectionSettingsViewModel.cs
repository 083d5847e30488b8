/*
 * Keeps the saved connection profiles and the selected one, and writes the whole view model as XML
 * into the application setting Setting after changes. NewInstance reads it back from that setting,
 * or falls back to an empty model, then attaches the parent and points each profile's delete and
 * save callbacks at this instance. Add creates a profile of the chosen KindOfConnection and
 * selects it. Connect hands the selected profile to the parent, which must be a HostFormViewModel.
 * Delete and Save are reached from the profiles themselves through those callbacks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels.Configuration
{
    /// <summary>
    /// Модель представления для сохраненных настроек соединений
    /// </summary>
    [Serializable]
    public class ConnectionSettingsViewModel:BaseViewModel
    {
        private ObservableCollection<AbstractConnectionSettings> _connections;
        /// <summary>
        /// Only the Id of the selection is stored, and SelectedConnection looks the profile up by
        /// it on every read.
        /// </summary>
        private Guid _selectedId;

        /// <summary>
        /// Коммандв добавленя настроек соединений
        /// </summary>
        [XmlIgnore]
        public System.Windows.Input.ICommand Add { get { return new DelegateCommand(OnAdd, OnCanAdd); } }

        /// <summary>
        /// Все сохраненне соединения
        /// </summary>
        [XmlElement()]
        public ObservableCollection<AbstractConnectionSettings> Connections
        {
            get
            {
                return _connections;
            }
            set
            {
                _connections = value;
                RaisePropertyChanged(() => Connections);
            }
        }

        /// <summary>
        /// Id текущего выбранного значения
        /// </summary>
        [XmlElement()]
        public Guid SelectedId
        {
            get
            {
                return _selectedId;
            }
            set
            {
                _selectedId = value;
                // Every assignment saves at once, including the assignment XmlSerializer makes
                // while NewInstance reads the stored settings.
                Save();
                RaisePropertyChanged(() => SelectedId);
            }
        }

        /// <summary>
        /// Текущие выбранное значение
        /// </summary>
        [XmlIgnore]
        public AbstractConnectionSettings SelectedConnection
        {
            get
            {
                try
                {
                    // First throws when no profile has that Id, for example after the selected
                    // profile was deleted, or when Connections is null. The catch turns both cases
                    // into null, which disables Connect.
                    return Connections.First(x => x.Id == SelectedId);
                }
                catch
                {
                    return null;
                }
            }

        }


        private EChannels _kindOfConnection;
        /// <summary>
        /// Тип добовляемого соединения
        /// </summary>
        [XmlIgnore]
        public EChannels KindOfConnection
        {
            get
            {
                return _kindOfConnection;
            }
            set
            {
                _kindOfConnection = value;
                RaisePropertyChanged(()=>KindOfConnection);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parent"></param>
        public ConnectionSettingsViewModel(BaseViewModel parent)
            : base(parent)
        {
            // Starting with an empty collection keeps Add enabled, because OnCanAdd only tests for
            // null.
            Connections = new ObservableCollection<AbstractConnectionSettings>();
        }

        public ConnectionSettingsViewModel()
            : base(null)
        {
            // XmlSerializer needs this parameterless constructor; the parent and callbacks are
            // attached afterwards by NewInstance.
            Connections = new ObservableCollection<AbstractConnectionSettings>();
        }

        /// <summary>
        /// Комманда Подключиться к выбранному соединению.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Input.ICommand Connect { get { return new DelegateCommand(OnConnect, OnCanConnect); } }
        /// <summary>
        /// Проверка существования выбранного соединения.
        /// </summary>
        /// <returns></returns>
        private bool OnCanConnect()
        {
            return SelectedConnection != null;
        }
        /// <summary>
        /// Подключение.
        /// </summary>
        private void OnConnect()
        {
            // The cast requires the parent to be a HostFormViewModel; any other parent throws
            // InvalidCastException here.
            var hvm = (HostFormViewModel)Parent;
            hvm.CurrentSettings = SelectedConnection;
        }

        /// <summary>
        /// Проверка списка на существования.
        /// </summary>
        /// <returns></returns>
        private bool OnCanAdd()
        {
            return Connections != null;
        }
        /// <summary>
        /// Добавление выбранного профиля в спиок соединений.
        /// </summary>
        private void OnAdd()
        {
            // The factory receives Delete, so the new profile can remove itself from this list;
            // its SaveAction is attached on the next line.
            var newconnection = AbstractConnectionSettings.NewInstance(KindOfConnection, Delete);
            newconnection.SaveAction = Save;
            Connections.Add(newconnection);
            // Setting SelectedId already saves through the setter, so the explicit Save that
            // follows writes the same state again.
            SelectedId = newconnection.Id;
            Save();
        }

        /// <summary>
        /// Метод подтверждения удаления профайла из списка соединеней.
        /// </summary>
        private void Delete(AbstractConnectionSettings fordel)
        {
            // SelectedId keeps the removed profile's Id, so SelectedConnection becomes null and
            // Connect turns disabled.
            Connections.Remove(fordel);
            Save();
        }

        /// <summary>
        /// Метод подтверждения сохранения профайла из списка соединеней.
        /// </summary>
        public void Save()
        {
            System.IO.StringWriter textWriter = null;
            System.Text.StringBuilder sb = null;

            // A serialization error is logged and the stored settings are left as they were.
            try
            {
                sb = new System.Text.StringBuilder();
                textWriter = new System.IO.StringWriter(sb);
                // The serializer works on the runtime type, and members marked XmlIgnore, such as
                // the commands and SelectedConnection, are left out of the XML.
                var s = new XmlSerializer(GetType());
                s.Serialize(textWriter, this);

                Properties.Settings.Default.Setting = sb.ToString();
                // Without this call the new string would live only in memory and be lost when the
                // program exits.
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                AddToLogFile("ERROR", e.Message);
            }
            finally
            {
                if (textWriter != null)
                    textWriter.Close();
            }

        }

        /// <summary>
        /// XmlSerializer does not restore delegates, so every profile read back from XML is pointed
        /// at this instance's Delete and Save here.
        /// </summary>
        private void SetActions()
        {
            foreach (var all in Connections)
            {
                all.DeleteAction = Delete;
                all.SaveAction = Save;
            }
        }

        public static ConnectionSettingsViewModel NewInstance(BaseViewModel parent)
        {
            System.IO.StringReader textReader = null;
            ConnectionSettingsViewModel result = null;
            try
            {
                // A null or malformed setting makes the reader or Deserialize throw, which sends
                // control to the fallback below.
                textReader = new System.IO.StringReader(Properties.Settings.Default.Setting);
                var s = new XmlSerializer(typeof(ConnectionSettingsViewModel));
                result = (ConnectionSettingsViewModel)s.Deserialize(textReader);
            }
            catch
            {
                result = new ConnectionSettingsViewModel();
                // Saving the empty model at once replaces the unreadable setting, so the next
                // start finds valid XML.
                result.Save();
            }
            finally
            {
                if (textReader != null)
                    textReader.Close();
                // Runs for both the loaded and the fallback model, so either one gets its parent
                // and its callbacks.
                if (result != null)
                {
                    result.Parent = parent;
                    result.SetActions();
                }
            }
            return result;
        }
    }
}
