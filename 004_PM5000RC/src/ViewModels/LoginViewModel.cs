/*
 * Handles the login form that unlocks protected configuration pages. The Login command takes the
 * PasswordBox itself as its parameter, hashes its password with MD5 over UTF-16 bytes, and
 * compares the resulting hyphenated hex string with the stored Password setting. Only the user
 * name Root is accepted. On success the parent ConfigurationViewModel is unlocked and switched to
 * the page kept from the constructor; otherwise AccessDenied carries a message for the view.
 * Cancel asks the parent configuration view model to turn back.
 */
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using FirstFloor.ModernUI.Presentation;
using System;
using System.Text;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Timers;

namespace PM5000RC.ViewModels
{
    public class LoginViewModel: BaseViewModel
    {
        private string _login;
        /// <summary>
        /// Page that the parent switches to after a successful login.
        /// </summary>
        private BaseViewModel _selectedItem;
        private string _reasonOfLogin;
        private string _accessDenied;

        public string Login { get { return _login; } set { _login = value; this.RaisePropertyChanged(() => Login); } }

        public string ReasonOfLogin { get { return _reasonOfLogin; } set { _reasonOfLogin = value; this.RaisePropertyChanged(() => ReasonOfLogin); } }

        /// <summary>
        /// The can-execute check always returns true, so the button is never disabled.
        /// </summary>
        public ICommand LoginCommand { get { return new RelayCommand(OnLogin, OnCanLogin); } }

        public ICommand CancelCommand { get { return new DelegateCommand(OnCancel, null); } }

        public string AccessDenied
        {
            get { return _accessDenied; }
            set { _accessDenied = value; this.RaisePropertyChanged(() => AccessDenied); }
        }

        /// <summary>
        /// Обработчик события нажатия кнопки отмены
        /// </summary>
        private void OnCancel()
        {
            ConfigurationViewModel cvm = Parent as ConfigurationViewModel;
            // Cancel does nothing when the parent is not a ConfigurationViewModel.
            if (cvm != null)
            {
                cvm.TurnBack();
                    }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="si"></param>
        /// <param name="reason"></param>
        public LoginViewModel(BaseViewModel parent, BaseViewModel si, string reason = null)
            : base(parent)
        {
            _selectedItem = si;
            _reasonOfLogin = reason;
            // The view model is marked active as soon as it is created.
            Active = true;

        }

        /// <summary>
        /// Проверяет возможность регистрации
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private bool OnCanLogin(object o)
        {
            return true;
        }

        /// <summary>
        /// Обработчик события нажатия кнопки Вход
        /// </summary>
        /// <param name="o"></param>
        private void OnLogin(object o)
        {
            // The password is read straight from the control passed as the command parameter. Any
            // other parameter, or null, makes the method return without doing anything.
            PasswordBox pbox = o as PasswordBox;
            if (pbox == null)
                return;

            var hash = MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(pbox.Password));
            var sshash = BitConverter.ToString(hash);
            
            // The user name is compared exactly, including case.
            if (Login == "Root")
            {
                var pass = Properties.Settings.Default.Password;
                // Because && binds tighter than ||, login succeeds either when the setting is
                // empty and the password matches a built-in default, or when the hash equals the
                // stored setting.
                if (String.IsNullOrEmpty(pass) && sshash == BitConverter.ToString(MD5.Create().ComputeHash(Encoding.Unicode.GetBytes("1")))
                                                || sshash == pass)
                {
                    ConfigurationViewModel cvm = Parent as ConfigurationViewModel;
                    if (cvm != null)
                    {
                        cvm.UnLockModeVoid();
                        cvm.SelectedItem = _selectedItem;
                    }
                    // Clears any earlier denial message after a successful login.
                    AccessDenied = null;
                }
                else
                    AccessDenied = Properties.Resources.LoginViewModel_OnLogin_Access_denied___;
            }
            else
                AccessDenied = Properties.Resources.LoginViewModel_OnLogin_Access_denied___;
        }

        public override void Dispose()
        {
            // The entered login name is cleared before base disposal runs.
            Login = null;
            base.Dispose();
            
        }
    }
}
