/*
 * Holds login preferences and the saved account, and notifies bindings when they change. Turning
 * RememberUser off clears the stored username, and turning AutoLogin off clears the stored
 * password; turning either back on restores nothing.
 */
using CPU_Benchmark.ViewModels;

namespace CPU_Benchmark.Models
{
    public class Settings : ViewModelBase
    {
        private bool _autoLogin;
        public bool RememberUser 
        {
            get => _rememberUser;       
            set
            {
                _rememberUser = value;
                if (!value)
                {
                    AccountInfo.Username = null;
                }
                OnPropertyChanged(nameof(RememberUser));
            }
        }
        public bool AutoLogin
        {
            get => _autoLogin;
            set
            {
                _autoLogin = value;
                if (!value)
                {
                    AccountInfo.Password = null;
                }
                OnPropertyChanged(nameof(AutoLogin));
            }
        }
        public AccountInfo AccountInfo { get; set; } = new AccountInfo();
        /// <summary>
        /// Remembering the user defaults to on, while automatic login defaults to off.
        /// </summary>
        private bool _rememberUser = true;
    }
}
