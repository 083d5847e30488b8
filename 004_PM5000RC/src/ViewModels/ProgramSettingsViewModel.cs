/*
 * Binds the program settings page to the process-wide Settings.Default. Each property reads the
 * shared settings object, writes back to it and raises its own change notice, so an edit takes
 * effect in memory at once. Nothing is written to disk until the Save command runs.
 */
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// The program's own settings, opened from the connection list: connect at start, saving the
    /// daily lines and where, and the language of numbers and dates.
    /// </summary>
    public class ProgramSettingsViewModel : BaseViewModel
    {
        public ProgramSettingsViewModel(BaseViewModel parent) : base(parent)
        {
        }

        public override string DisplayName => "Program settings";

        public bool AutoConnection
        {
            get { return Settings.Default.AutoConnection; }
            set
            {
                // The setter does not compare the old and new values, so every set raises
                // PropertyChanged, even when the value is unchanged.
                Settings.Default.AutoConnection = value;
                RaisePropertyChanged(() => AutoConnection);
            }
        }

        public bool DaylySaveEnabled
        {
            get { return Settings.Default.DaylySaveEnabled; }
            set
            {
                Settings.Default.DaylySaveEnabled = value;
                RaisePropertyChanged(() => DaylySaveEnabled);
            }
        }

        public string DailyPath
        {
            get { return Settings.Default.DailyPath; }
            set
            {
                Settings.Default.DailyPath = value;
                RaisePropertyChanged(() => DailyPath);
            }
        }

        public string CurrentLanguage
        {
            get { return Settings.Default.CurrentLanguage; }
            set
            {
                Settings.Default.CurrentLanguage = value;
                RaisePropertyChanged(() => CurrentLanguage);
            }
        }

        public ICommand Save
        {
            // A new command object is built on each read. Save writes every user setting of
            // Settings.Default, including changes that other view models made, not only the four
            // shown here.
            get { return new DelegateCommand(() => Settings.Default.Save()); }
        }
    }
}
