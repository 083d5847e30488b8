/*
 * Drives the view shown while no device is connected, switching Context between the
 * saved-connections list and the program settings page. Each switch command is enabled only while
 * the other page is showing, so the two commands work as a toggle.
 */
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;

namespace PM5000RC.ViewModels.Configuration
{
    /// <summary>
    /// Модель представления для не подключенного состояния
    /// </summary>
    public class DisconnectedViewModel : BaseViewModel
    {
        private BaseViewModel _context;
        /// <summary>
        /// Активное окно
        /// </summary>
        public BaseViewModel Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged(()=>Context);
            }
        }
        /// <summary>
        /// Команда переключения на окно настроек программы.
        /// </summary>
        public ICommand ShowSettings { get { return new DelegateCommand(OnShowSettings, OnCanShowSettings); } }

        private bool OnCanShowSettings()
        {
            return Context is ConnectionSettingsViewModel;
        }

        private void OnShowSettings()
        {
            // A fresh settings page is created on every switch; no earlier instance is reused.
            Context = new ProgramSettingsViewModel(this);
        }

        public DisconnectedViewModel(BaseViewModel parent) : base(parent)
        {
            // The view opens on the list of saved connections.
            OnSwConf();
        }
        /// <summary>
        /// Команда переключения на окно сохраненных стндексов подключения.
        /// </summary>
        public ICommand SwitchToConf { get { return new DelegateCommand(OnSwConf, OnCanSwConf); } }

        private bool OnCanSwConf()
        {
            return Context is ProgramSettingsViewModel;
        }

        private void OnSwConf()
        {
            // The list is reloaded from stored settings each time and receives this view model's
            // parent, not this one, because its Connect command casts that parent to
            // HostFormViewModel.
            Context = ConnectionSettingsViewModel.NewInstance(Parent);
        }
    }
}
