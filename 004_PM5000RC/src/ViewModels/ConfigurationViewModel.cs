/*
 * Builds the workspace shown once a device is connected. It queries the channel for detectors,
 * builds the list of configuration blocks that the settings page edits, and creates the child
 * pages. The constructor throws if the channel is not connected, once before the list is built and
 * once before the firmware and test pages are created. UnLockModeVoid and LockModeVoid address the
 * children by position, so the order in which the constructor adds them matters. The SelectedItem
 * setter guards navigation: choosing an inactive page shows a LoginViewModel for it instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;
using PM5000RC.ViewModels.Configuration;

namespace PM5000RC.ViewModels
{
    /// <summary>
    ///     Модель представления для конфигурации.
    /// </summary>
    public class ConfigurationViewModel : BaseViewModel
    {
        #region Поля

        private BaseViewModel _selectedItem;
        private readonly AutoResetEvent _are;
        /// <summary>
        /// Handed to every LoginViewModel that the SelectedItem setter creates for an inactive
        /// page.
        /// </summary>
        private String _loginReason;
        private List<BConfiguration> _configuration;

        #endregion

        #region Конструкторы

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="parent">Родительская модель представления.</param>
        /// <param name="daily">Модель представления для всех суточных файлов.</param>
        /// <param name="status">Модель представления для панели состояния.</param>
        /// <param name="cs">Текущие сохраненные настроки соединения</param>
        public ConfigurationViewModel(BaseViewModel parent, DailyFile daily,
                                      StatusViewModel status, AbstractConnectionSettings cs)
            : base(parent)
        {
            // Active must be set before SelectedItem, because the setter only accepts an active
            // item; in the other order the view would open on a login page for itself.
            Active = true;
            SelectedItem = this;

            // Status text shown while the detector query below runs over the channel.
            CurrentOperation = Resources.HostFormViewModel__channel_OnOpen_Initialising_components___;
            // Queries the device through the channel; the connection status is tested right after
            // it.
            PM5000ET.Core.Commands.FindDetectors(daily.Channel);

            // A monitor that stopped responding aborts construction here, before any configuration
            // entry or child page exists.
            if (daily.Channel.Status != ChanelStatus.Connected)
                throw new Exception(Resources.ConfigurationViewModel_ConfigurationViewModel_Monitor_not_response_);

            // The four General entries at address 0 are added for every connection type; the
            // network, CAS, alarm, camera and detector entries follow only for TCP settings.
            Configuration = new List<BConfiguration>();
            Configuration.Add(new BConfiguration
                                  {
                                      Address = 0,
                                      Modul = ECategory.General,
                                      Name = Resources.General_Settings_Category,
                                      Category = ECategory.General,
                                      Filename = Resources.ControllerFile
                                  });
            Configuration.Add(new BConfiguration
            {
                Address = 0,
                Modul = ECategory.General,
                Name = Resources.HostFormViewModel__channel_OnOpen_Gamma_Channel,
                Category = ECategory.General,
                Filename = Resources.GammaChannelFile
            });
            Configuration.Add(new BConfiguration
            {
                Address = 0,
                Modul = ECategory.General,
                Name = Resources.HostFormViewModel__channel_OnOpen_Neutrone_Channel,
                Category = ECategory.General,
                Filename = Resources.NeutronChannelFile
            });
            Configuration.Add(new BConfiguration
            {
                Address = 0,
                Modul = ECategory.General,
                Name = Resources.HostFormViewModel__channel_OnOpen_Traffic_Light,
                Category = ECategory.General,
                Filename = Resources.TrafficLightFile
            });


            if (cs is TcpConnectionSettings)
            {
                // The K1 network block uses address 1 and the main network block uses 0. Both have
                // Category Network while Modul stays General.
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 1,
                                          Modul = ECategory.General,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Network_K1_Settings,
                                          Category = ECategory.Network,
                                          Filename = Resources.IPSettingsFileK1
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 0,
                                          Modul = ECategory.General,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Network_Settings,
                                          Category = ECategory.Network,
                                          Filename = Resources.IPSettingsFile
                                      });
                // The three CAS blocks share one file and differ only by Address 0, 1 and 2, so
                // the address is what tells them apart.
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 0,
                                          Modul = ECategory.General,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_CAS_0,
                                          Category = ECategory.Network,
                                          Filename = Resources.CASFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 1,
                                          Modul = ECategory.General,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_CAS_1,
                                          Category = ECategory.Network,
                                          Filename = Resources.CASFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 2,
                                          Modul = ECategory.General,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_CAS_2,
                                          Category = ECategory.Network,
                                          Filename = Resources.CASFile
                                      });
                // Alarm units 0 to 2 and camera units 0 to 3 follow the same shared-file pattern,
                // but here Modul equals Category.
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 0,
                                          Modul = ECategory.Alarm,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Alarm_0,
                                          Category = ECategory.Alarm,
                                          Filename = Resources.AlarmFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 1,
                                          Modul = ECategory.Alarm,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Alarm_1,
                                          Category = ECategory.Alarm,
                                          Filename = Resources.AlarmFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 2,
                                          Modul = ECategory.Alarm,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Alarm_2,
                                          Category = ECategory.Alarm,
                                          Filename = Resources.AlarmFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 0,
                                          Modul = ECategory.Camera,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Camera_0,
                                          Category = ECategory.Camera,
                                          Filename = Resources.CameraFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 1,
                                          Modul = ECategory.Camera,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Camera_1,
                                          Category = ECategory.Camera,
                                          Filename = Resources.CameraFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 2,
                                          Modul = ECategory.Camera,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Camera_2,
                                          Category = ECategory.Camera,
                                          Filename = Resources.CameraFile
                                      });
                Configuration.Add(new BConfiguration
                                      {
                                          Address = 3,
                                          Modul = ECategory.Camera,
                                          Name = Resources.HostFormViewModel__channel_OnOpen_Camera_3,
                                          Category = ECategory.Camera,
                                          Filename = Resources.CameraFile
                                      });
                // One entry per detector byte, using the byte as Address and in the name. For
                // example, detector 5 gives Address 5 and a name from the Detector format string
                // with 5 filled in.
                foreach (byte d in PM5000ET.Core.Commands._detectors)
                {
                    Configuration.Add(new BConfiguration
                                          {
                                              Address = d,
                                              Category = ECategory.Detector,
                                              Modul = ECategory.Detector,
                                              Name =
                                                  string.Format(Resources.HostFormViewModel__channel_OnOpen_Detector__0_,
                                                                d),
                                              Filename = Resources.DetectorFile
                                          });
                }

            }


            // This order fixes the indexes used by UnLockModeVoid and LockModeVoid: 0 online view,
            // 1 history, 2 settings, 3 firmware, 4 detector test, 5 false alarm test. Only the
            // first two start active.
            Children.Add(new OnlineGeneralViewModel(this, status, cs){Icon = "/PM5000RC;component/IMG/Interface/monitor.png", Active = true});
            Children.Add(new HistoryViewModel(this, daily.Channel, status){Icon = "/PM5000RC;component/IMG/Menu/History.png", Active = true});
            // The settings page gets the Configuration list built above, and because it starts
            // inactive, selecting it first goes through login.
            Children.Add(new SettingPageViewModel(this, daily.Channel, Configuration, status){Icon = "/PM5000RC;component/IMG/Menu/Setting.png", Active = false});

            // The channel is checked again before the pages that take the whole DailyFile. A
            // failure here throws with only the first three children added.
            if (daily.Channel.Status != ChanelStatus.Connected)
                throw new Exception(Resources.ConfigurationViewModel_ConfigurationViewModel_Monitor_not_response_);

            // The firmware and detector test pages read the same detector list that produced the
            // detector entries.
            Children.Add(new FirmwareViewModel(this, daily, PM5000ET.Core.Commands._detectors){Icon = "/PM5000RC;component/IMG/Menu/Firmware.png", Active = false});
            Children.Add(new DetectorsTestViewModel(this, daily, PM5000ET.Core.Commands._detectors){Icon = "/PM5000RC;component/IMG/Menu/DetectorTest.png", Active = false});
            Children.Add(new FalseAlarmTestViewModel(this, daily){Icon = "/PM5000RC;component/IMG/Menu/AlarmTest.png", Active = false});

            // Refreshing starts last, after every check has passed, so a constructor that throws
            // never leaves it running.
            daily.StartRefreshing();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Список имен параметров конфигурации.
        /// </summary>
        public List<BConfiguration> Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;
                RaisePropertyChanged(() => Configuration);
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Activates pages 1 to 5, then raises IsAdmin so that commands depending on it, such as
        /// Login, are evaluated again. With fewer than six children, the indexing throws part way
        /// through: pages already changed stay changed, and the error is only written to the
        /// console.
        /// </summary>
        public void UnLockModeVoid()
        {
            try
            {
                Children[1].Active = true;
                Children[2].Active = true;
                Children[3].Active = true;
                Children[4].Active = true;
                Children[5].Active = true;
            }
            catch (Exception)
            {
                Console.WriteLine("UnLockModeVoid Error");
            }

            RaisePropertyChanged(() => IsAdmin);
        }

        /// <summary>
        /// Marks pages 1 to 5 inactive again, the reverse of UnLockModeVoid; IsAdmin is not raised.
        /// </summary>
        public void LockModeVoid()
        {
            try
            {
                Children[1].Active = false;
                Children[2].Active = false;
                Children[3].Active = false;
                Children[4].Active = false;
                Children[5].Active = false;
            }
            catch (Exception)
            {
                Console.WriteLine("LockModeVoid Error");
            }
        }

        #endregion

        #region Члены BaseViewModel

        /// <summary>
        ///     Имя вкладки конфигурации.
        /// </summary>
        public override string DisplayName
        {
            get { return Resources.DisplayNameConfiguration; }
        }

        #endregion

        #region Конфигурация

        /// <summary>
        ///     Выбранный элемент главного меню конфигурации.
        /// </summary>
        public BaseViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning the current item again does nothing and raises no notification.
                if (_selectedItem == value)
                    return;

                // Null clears the selection. An inactive page is not shown directly; a
                // LoginViewModel that holds the requested page is stored instead, so afterwards
                // _selectedItem is the login page and not the page that was asked for.
                if ((value == null) || (value.Active))
                {
                    _selectedItem = value;
                }
                else
                    _selectedItem = new LoginViewModel(this, value, _loginReason);

                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        ///     Освобождает все ресурсы, используемые данной моделью представления (<see cref="T:LightMVVM.ViewModels.BaseViewModel" />).
        /// </summary>
        public override void Dispose()
        {
            // The selection is cleared before the children are disposed, so it does not keep
            // pointing at a disposed page.
            SelectedItem = null;
            // Children are disposed and removed front to back until the collection is empty, so
            // each child is disposed exactly once.
            while (Children.Any())
            {
                Children[0].Dispose();
                Children.RemoveAt(0);
            }
            Configuration = null;
            base.Dispose();
        }

        /// <summary>
        /// Aborts the page that is showing and returns to the configuration menu, doing the same
        /// steps as the SwitchToConf command.
        /// </summary>
        public void TurnBack()
        {
            if (SelectedItem != null)
                SelectedItem.Abort();
            SelectedItem = this;
        }

        #region Команды

        #region Команда SwitchToConf

        /// <summary>
        ///     Команда, переключающая на страницу конфигурации.
        /// </summary>
        public ICommand SwitchToConf
        {
            get { return new DelegateCommand(OnSwConf, OnCanSwConf); }
        }

        private bool OnCanSwConf()
        {
            // Disabled while the menu itself is showing.
            return SelectedItem != this;
        }

        private void OnSwConf()
        {
            if (SelectedItem != null)
                SelectedItem.Abort();
            SelectedItem = this;
        }

        #endregion

        #region Команда Login

        /// <summary>
        ///     Команда, переключающая на страницу логина.
        /// </summary>
        public ICommand Login
        {
            get { return new DelegateCommand(OnLogin, OnCanLogin); }
        }

        private bool OnCanLogin()
        {
            // Login is offered only to a user who is not an admin, and only while no action is in
            // progress.
            return !IsAdmin && ActionInNotProgress;
        }

        private void OnLogin()
        {
            // The current page is passed so the login view has it to hand; unlike the SelectedItem
            // setter, no login reason is given.
            SelectedItem = new LoginViewModel(this, SelectedItem, null);
        }

        #endregion

        #endregion

        #endregion
    }
}
