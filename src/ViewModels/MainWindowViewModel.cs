using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using CPU_Benchmark.Commands;
using CPU_Benchmark.Models;
using CPU_Benchmark.Internal;
using CPU_Benchmark.Views;

namespace CPU_Benchmark.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance shares it; the constructor overwrites it from UserIds once
        /// SystemInfo has run.
        /// </summary>
        public static string SystemId { get; private set; }
        /// <summary>
        /// Created once in the constructor, used for the version check and score uploads, and
        /// disposed in OnClosingAsync.
        /// </summary>
        public readonly HttpClient HttpClient;
        /// <summary>
        /// ScoreUploadAsync uploads only when both LoginInfo and UploadToken are non-null; LogOut
        /// clears both.
        /// </summary>
        public AccountInfo LoginInfo { get; set; }
        public UserToken UploadToken { get; set; }
        public SystemIds UserIds { get; set; }
        /// <summary>
        /// Slots are days, hours, minutes and seconds, each padded to two digits; a 90-minute span
        /// gives "00d:01h:30m:00s".
        /// </summary>
        public readonly static string TimeDisplayFormat = "{0:D2}d:{1:D2}h:{2:D2}m:{3:D2}s";
        /// <summary>
        /// Each test start resets its bar to this brush, undoing the red brush that a stopped run
        /// leaves behind.
        /// </summary>
        private readonly static SolidColorBrush DefaultBarColor = new((Color)ColorConverter.ConvertFromString("#FF06B025"));
        
        /// <summary>
        /// Evaluated once at construction; it drives the warning in SelectedTestIndex and blocks
        /// the AVX2 stress test in CanExecuteMultiStress.
        /// </summary>
        private readonly bool Avx2Supported = Native.IsAvx2Runnable();
        
        /// <summary>
        /// One source is shared by every test. ResetCts replaces it only after it has been
        /// cancelled, so a source that was never cancelled is reused across runs.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Kept so OnClosingAsync can await a single-core run that is still in progress.
        /// </summary>
        private Task _singleTask;
        /// <summary>
        /// Starts as an empty array so that OnClosingAsync can await it before any multi run;
        /// MultiTestAsync replaces it with an array of LogicCore slots.
        /// </summary>
        public Task[] MultiTasks { get; private set; }
        /// <summary>
        /// Positions line up with SelectedTestIndex: index 2 is the AVX2 test and index 3 is the
        /// RAM test, which the index checks below rely on.
        /// </summary>
        public ObservableCollection<string> StressTestChoice { get; }
        public ObservableCollection<string> RamTestChoice { get;  }
        public ObservableCollection<Score> Scores { get; set; }
        public ListCollectionView ScoresView { get; }
        public ObservableCollection<Score> OnlineScores { get; set; }
        /// <summary>
        /// Read by CanExecuteDelete, and snapshotted by OnDelClickCommand before removal.
        /// </summary>
        public List<Score> ScoresSelected { get; set; }
        public SolidColorBrush TimeColor { get => _timeColor; set { _timeColor = value; OnPropertyChanged(nameof(TimeColor)); } }
        public Settings Settings { get => _settings; set { _settings = value; OnPropertyChanged(nameof(Settings)); } }
        public ResizeMode Resize { get => _resize; set { _resize = value; OnPropertyChanged(nameof(Resize)); } }
        /// <summary>
        /// Keyed by the header tag that OnSortScoreHeaderClickCommand receives; the CpuModel and
        /// Username entries sort on a nested UserInfo property path.
        /// </summary>
        public readonly Dictionary<string, (SortDescription ascending, SortDescription descending)> SortMap;
        public string Version { get; }
        public string UserAccount { get => _userAccount; set { _userAccount = value; OnPropertyChanged(nameof(UserAccount)); } }
        public string AccountAction { get => _accountAction; set { _accountAction = value; OnPropertyChanged(nameof(AccountAction)); } }
        /// <summary>
        /// Notifies only on a real change, as do the result setters below, so repeated updates from
        /// a running test don't re-raise identical values.
        /// </summary>
        public string TimeDisplay { get => _timeDisplay; set { if (_timeDisplay != value) { _timeDisplay = value; OnPropertyChanged(nameof(TimeDisplay)); } } }
        public string CPUname { get => _cpuName; set { _cpuName = value; OnPropertyChanged(nameof(CPUname)); } }
        public string Ram { get => _ram; set { _ram = value; OnPropertyChanged(nameof(Ram)); } }
        public string GPUname { get => _gpuName; set { _gpuName = value; OnPropertyChanged(nameof(GPUname)); } }
        public string CoreCount { get => _coreCount; set { _coreCount = value; OnPropertyChanged(nameof(CoreCount)); } }
        public string SingleResult { get => _singleResult; set { if (_singleResult != value) { _singleResult = value; OnPropertyChanged(nameof(SingleResult)); } } }
        public string MultiResult { get => _multiResult; set { if (_multiResult != value) { _multiResult = value; OnPropertyChanged(nameof(MultiResult)); } } }
        public string StressMultiResult { get => _stressMultiResult; set { if (_stressMultiResult != value) { _stressMultiResult = value; OnPropertyChanged(nameof(StressMultiResult)); } } }
        public string BtnMultiContent { get => _btnMultiContent; set { _btnMultiContent = value; OnPropertyChanged(nameof(BtnMultiContent)); } }
        public string BtnSingleContent { get => _btnSingleContent; set { _btnSingleContent = value; OnPropertyChanged(nameof(BtnSingleContent)); } }
        public string BtnRunAllContent { get => _btnRunAllContent; set { _btnRunAllContent = value; OnPropertyChanged(nameof(BtnRunAllContent)); } }
        /// <summary>
        /// Holds the stress duration in whole minutes.
        /// </summary>
        public string TextBoxTime
        {
            get => _textBoxTime;
            set
            {
                _textBoxTime = value;
                OnPropertyChanged(nameof(TextBoxTime));
                // An empty box means a zero duration. Any other text goes through int.Parse, so
                // text that is not a whole number throws here.
                if (value == "")
                {
                    _time = TimeSpan.FromMilliseconds(0);
                }
                else
                {
                    _time = TimeSpan.FromMinutes(int.Parse(value));
                }
                // For example, "90" gives TimeSpan 01:30:00, which displays as "00d:01h:30m:00s".
                TimeDisplay = string.Format(TimeDisplayFormat, _time.Days, _time.Hours, _time.Minutes, _time.Seconds);
                // Editing the duration restores gray, replacing the NavajoWhite that
                // MultiTestAsync sets while a stress test runs.
                if (TimeColor != Brushes.LightGray)
                {
                    TimeColor = Brushes.LightGray;
                }
            }
        }
        public string WinName { get => _winName; set { _winName = value; OnPropertyChanged(nameof(WinName)); } }
        public string WinVersion { get => _winVersion; set { _winVersion = value; OnPropertyChanged(nameof(WinVersion)); } }
        public string RamSpeed { get => _ramSpeed; set { _ramSpeed = value; } }
        public string Mobo { get => _mobo; set { _mobo = value; OnPropertyChanged(nameof(Mobo)); } }
        public string MoboBrand { get => _moboBrand; set { _moboBrand = value; OnPropertyChanged(nameof(MoboBrand)); } }
        /// <summary>
        /// Takes the manual RAM size in gigabytes.
        /// </summary>
        public string ManualRamText
        {
            get => _manualRamText;
            set
            {
                _manualRamText = value;
                // Converts gigabytes to bytes with binary units: "2" gives 2 × 1024³ = 2147483648.
                // Text that won't parse gives 0, which CanExecuteMultiStress rejects for the RAM
                // test with manual RAM.
                if (double.TryParse(value, out double gb))
                {
                    RamAmount = (ulong)(gb * 1024 * 1024 * 1024);
                }
                else
                {
                    RamAmount = 0;
                }
            }
        }
        public int BarSingleValue { get => _barSingleValue; set { _barSingleValue = value; OnPropertyChanged(nameof(BarSingleValue)); } }
        public int BarMultiValue { get => _barMultiValue; set { _barMultiValue = value; OnPropertyChanged(nameof(BarMultiValue)); } }
        public int MultiMax { get => _multiMax; set { _multiMax = value; OnPropertyChanged(nameof(MultiMax)); } }
        public int StressBarMultiValue { get => _stressBarMultiValue; set { _stressBarMultiValue = value; OnPropertyChanged(nameof(StressBarMultiValue)); } }
        public int StressMultiMax { get => _stressMultiMax; set { _stressMultiMax = value; OnPropertyChanged(nameof(StressMultiMax)); } }
        public int SingleMax { get => _singleMax; set { _singleMax = value; OnPropertyChanged(nameof(SingleMax)); } }
        public int SelectedRamIndex { get => _selectedRamIndex; set { _selectedRamIndex = value; } }
        /// <summary>
        /// Tab 0 is the benchmark tab, and BenchSelected is true only there; the multi handler and
        /// MultiTestAsync branch on BenchSelected.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                _selectedTabIndex = value;
                BenchSelected = value == 0;
                if (value == 0)
                {
                    TabHeight = _defaultTabHeight;
                    RamVisibility = Visibility.Collapsed;
                }
                // Tab 1 with the RAM test selected grows the tab by 52 to 176 and shows the RAM
                // panel. Other tab values leave the height and visibility unchanged.
                if (value == 1 && SelectedTestIndex == 3)
                {
                    TabHeight = _defaultTabHeight + 52;
                    RamVisibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// The value is stored even when AVX2 is unsupported. The warning only informs the user;
        /// CanExecuteMultiStress is what blocks the run.
        /// </summary>
        public int SelectedTestIndex
        {
            get => _selectedTestIndex;
            set
            {
                _selectedTestIndex = value;
                if (value == 2 && !Avx2Supported)
                {
                    MessageBox.Show($@"AVX2 instructions are not supported by your CPU.{Environment.NewLine}Please choose a different test.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // The RAM test (index 3) resizes the tab and shows the RAM panel whichever tab is
                // active; every other index restores the default height.
                if (value == 3)
                {
                    TabHeight = _defaultTabHeight + 52;
                    RamVisibility = Visibility.Visible;
                }
                else
                {
                    TabHeight = _defaultTabHeight;
                    RamVisibility = Visibility.Collapsed;
                }
            }
        }
        public int LogicCore { get; set; }
        public ulong RamAmount { get; set; }
        /// <summary>
        /// The base tab height; the RAM options add 52 to it.
        /// </summary>
        private const double _defaultTabHeight = 124;
        public double TabHeight { get => _tabHeight; set { _tabHeight = value; OnPropertyChanged(nameof(TabHeight)); } }
        public Visibility ContextUploadVisibility { get => _contextUploadVisibility; set { _contextUploadVisibility = value; OnPropertyChanged(nameof(ContextUploadVisibility)); } }
        public Visibility ImageVisibility { get => _imageVisibility; set { _imageVisibility = value; OnPropertyChanged(nameof(ImageVisibility)); } }
        public Visibility RamVisibility { get => _ramVisibility; set { _ramVisibility = value; OnPropertyChanged(nameof(RamVisibility)); } }
        public bool UiEnable { get => _testUiEnable; set { _testUiEnable = value; OnPropertyChanged(nameof(UiEnable)); } }
        public bool BenchSelected { get; set; }
        public bool StressTime { get => _stressTime; set { _stressTime = value; OnPropertyChanged(nameof(StressTime)); } }
        public bool ManualRam { get => _manualRam; set { _manualRam = value; OnPropertyChanged(nameof(ManualRam)); } }
        public SolidColorBrush SingleBarColor { get => _singleBarColor; set { _singleBarColor = value; OnPropertyChanged(nameof(SingleBarColor)); } }
        public SolidColorBrush MultiBarColor { get => _multiBarColor; set { _multiBarColor = value; OnPropertyChanged(nameof(MultiBarColor)); } }
        public SolidColorBrush StressMultiBarColor { get => _stressMultiBarColor; set { _stressMultiBarColor = value; OnPropertyChanged(nameof(StressMultiBarColor)); } }
        private string _timeDisplay, _cpuName, _ram, _gpuName, _coreCount, _singleResult, _multiResult, _stressMultiResult, _btnMultiContent, _btnSingleContent, _btnRunAllContent, _textBoxTime, _winName, _winVersion, _ramSpeed, _mobo, _moboBrand, _userAccount, _accountAction, _manualRamText;
        /// <summary>
        /// Set when a stop is requested from the multi or run-all handler. It keeps the single and
        /// multi buttons disabled until that handler finishes and clears it.
        /// </summary>
        private bool _testStopping;
        /// <summary>
        /// Guards the upload button while ScoreUploadBtn's upload is awaited.
        /// </summary>
        private bool _isUploading;
        private bool _testUiEnable;
        private bool _stressTime;
        private int _barSingleValue, _barMultiValue, _stressBarMultiValue, _multiMax, _stressMultiMax, _singleMax;
        private int _selectedTabIndex;
        private int _selectedTestIndex;
        private int _selectedRamIndex;
        private double _tabHeight;
        private TimeSpan _time;
        private Visibility _contextUploadVisibility, _imageVisibility, _ramVisibility;
        private ResizeMode _resize;
        private SolidColorBrush _singleBarColor, _multiBarColor, _stressMultiBarColor, _timeColor;
        private Settings _settings;
        /// <summary>
        /// Score from the last completed run-all, set from Logs.AddRunAllLogs. DisableUi clears it,
        /// so the upload button only offers the newest full run.
        /// </summary>
        private Score _currentScoreUpload;
        private bool _manualRam;

        /// <summary>
        /// Settings are loaded first. UserIds is created before SystemInfo(this).GetAllInfo runs
        /// and is read for SystemId afterwards.
        /// </summary>
        public MainWindowViewModel()
        {
            HttpClient = new HttpClient();
            // ToString(3) keeps the major, minor and build numbers and drops the fourth component.
            Version = "v" + Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
            Settings = CollectionManagement.LoadSettings();
            Scores = CollectionManagement.LoadScores();
            ScoresView = new ListCollectionView(Scores);
            ScoresSelected = new List<Score>();
            OnlineScores = new ObservableCollection<Score>();
            UserIds = new SystemIds();
            new SystemInfo(this).GetAllInfo();
            SystemId = UserIds.GetCombinedSystemId();
            StressTestChoice = new ObservableCollection<string> { "L1 cache mix", "L2/L3 cache mix", "AVX2", "RAM bandwidth" };
            RamTestChoice = new ObservableCollection<string> { "25 % of free memory", "50 % of free memory", "75 % of free memory", "90 % of free memory" };
            // The sort handlers apply the ascending item when the list is sorted Descending and the
            // descending one otherwise, also on the first click: the first click shows the highest
            // first, and every click reverses.
            SortMap = new Dictionary<string, (SortDescription ascending, SortDescription descending)>
            {
                ["Date"] = (new SortDescription("Date", ListSortDirection.Ascending), new SortDescription("Date", ListSortDirection.Descending)),
                ["SingleScore"] = (new SortDescription("SingleScore", ListSortDirection.Ascending), new SortDescription("SingleScore", ListSortDirection.Descending)),
                ["MultiScore"] = (new SortDescription("MultiScore", ListSortDirection.Ascending), new SortDescription("MultiScore", ListSortDirection.Descending)),
                ["CpuModel"] = (new SortDescription("UserInfo.CpuModel", ListSortDirection.Ascending), new SortDescription("UserInfo.CpuModel", ListSortDirection.Descending)),
                ["Username"] = (new SortDescription("UserInfo.Username", ListSortDirection.Ascending), new SortDescription("UserInfo.Username", ListSortDirection.Descending)),
            };
            _cts = new CancellationTokenSource();
            MultiTasks = Array.Empty<Task>();
            BtnSingleContent = "Run Single Core Test";
            BtnMultiContent = "Run Multi Core Test";
            BtnRunAllContent = "Run all Tests";
            SingleResult = "Ready";
            MultiResult = "Ready";
            StressMultiResult = "Ready";
            SingleBarColor = DefaultBarColor;
            MultiBarColor = DefaultBarColor;
            StressMultiBarColor = DefaultBarColor;
            // Setting tab 0 makes BenchSelected true before EnableUi runs, so StressTime stays
            // false at startup; it also sets the default tab height.
            SelectedTabIndex = 0;
            UserAccount = "Account";
            AccountAction = "Log In / Register ...";
            ImageVisibility = Visibility.Collapsed;
            EnableUi();

            SingleClickCommand = new RelayCommandAsync(OnSingleClickCommandAsync, CanExecuteSingle);
            MultiClickCommand = new RelayCommandAsync(OnMultiClickCommandAsync, CanExecuteMulti);
            // Shares the multi handler with MultiClickCommand and differs only in its CanExecute;
            // the handler chooses benchmark or stress from BenchSelected.
            MultiStressClickCommand = new RelayCommandAsync(OnMultiClickCommandAsync, CanExecuteMultiStress);
            RunAllClickCommand = new RelayCommandAsync(OnRunAllClickCommandAsync, CanExecuteRunAll);
            AboutClickCommand = new RelayCommand(OnAboutClickCommand);
            DelAllClickCommand = new RelayCommand(OnDelAllClickCommand, CanExecuteDeleteAll);
            DelClickCommand = new RelayCommand(OnDelClickCommand, CanExecuteDelete);
            DonateClickCommand = new RelayCommand(OnDonateClickCommand);
            DiscordClickCommand = new RelayCommand(OnDiscordClickCommand);
            LogClickCommand = new RelayCommand(OnLogClickCommand, CanExecuteLog);
            OnlineScoreClickCommand = new RelayCommandAsync(OnOnlineScoreClickCommandAsync, CanExecuteOpenOnlineScore);
            AccountClickCommand = new RelayCommand(OnAccountClickCommand);
            SortScoreHeaderClickCommand = new RelayCommand(OnSortScoreHeaderClickCommand);
            ScoreUploadContextClickCommand = new RelayCommandAsync(OnScoreUploadContextClickCommandAsync);
            ScoreUploadBtnClickCommand = new RelayCommandAsync(OnScoreUploadBtnClickCommandAsync, CanExecuteScoreUploadBtn);
        }

        /// <summary>
        /// Meant to run after construction. Auto login runs only when it is enabled and an account
        /// is saved, and the version check always runs after it.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (Settings.AutoLogin && Settings.AccountInfo != null)
            {
                await AutoLoginAsync();
            }
            await OnlineCheck.VersionUpdateAsync(HttpClient, Version);
        }

        public ICommand SingleClickCommand { get; }
        public ICommand MultiClickCommand { get; }
        public ICommand MultiStressClickCommand { get; }
        public ICommand RunAllClickCommand { get; }
        public ICommand AboutClickCommand { get; }
        public ICommand DelAllClickCommand { get; }
        public ICommand DelClickCommand { get; }
        public ICommand DonateClickCommand { get; }
        public ICommand DiscordClickCommand { get; }
        public ICommand LogClickCommand { get; }
        public ICommand OnlineScoreClickCommand { get; }
        public ICommand AccountClickCommand { get; }
        public ICommand SortScoreHeaderClickCommand { get; }
        public ICommand ScoreUploadContextClickCommand { get; }
        public ICommand ScoreUploadBtnClickCommand { get; }

        /// <summary>
        /// A second collection after the finalizers have run reclaims objects those finalizers
        /// released, so that less collection work falls inside a measured run.
        /// </summary>
        private static void ForceGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        /// <summary>
        /// Only the "connection" result produces a message; any other login result passes silently.
        /// </summary>
        private async Task AutoLoginAsync()
        {
            string loginResult = await OnlineCheck.Login(Settings.AccountInfo, this);
            if (loginResult == "connection")
            {
                MessageBox.Show("Auto Log in failed. There may be a connection issue with the login server or your internet connection.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Header tags not in SortMap are ignored.
        /// </summary>
        private void OnSortScoreHeaderClickCommand(object headerTag)
        {
            if (SortMap.TryGetValue(((string)headerTag)!, out var map))
            {
                var sorts = ScoresView.SortDescriptions;
                // The new direction is the opposite of the current first sort, whichever column
                // that sort was on. With no sort the first click gives descending, the next gives
                // ascending, and so on; after a descending sort on Date, clicking MultiScore gives
                // ascending.
                if (sorts.Count > 0)
                {
                    bool isDesc = sorts[0].Direction == ListSortDirection.Descending;
                    sorts.Clear();
                    if (isDesc)
                    {
                        sorts.Add(map.ascending);
                    }
                    else
                    {
                        sorts.Add(map.descending);
                    }
                }
                else
                {
                    sorts.Add(map.descending);
                }
                // Refresh re-applies the view after the sort descriptions change.
                ScoresView.Refresh();
            }
        }
        private bool CanExecuteLog()
        {
            return UiEnable;
        }
        /// <summary>
        /// Deletion needs both an enabled UI and at least one selected score.
        /// </summary>
        private bool CanExecuteDelete()
        {
            if (UiEnable == false)
            {
                return UiEnable;
            }
            if (ScoresSelected.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Delete-all is disabled while tests run or when the list is already empty.
        /// </summary>
        private bool CanExecuteDeleteAll()
        {
            if (UiEnable == false)
            {
                return UiEnable;
            }
            if (Scores.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Doesn't check its own caption, so the button stays enabled showing "Stop Tests" during a
        /// full run, which lets it cancel. It is disabled while a single or multi test runs alone.
        /// </summary>
        private bool CanExecuteRunAll()
        {
            return (BtnMultiContent == "Run Multi Core Test" && BtnSingleContent == "Run Single Core Test");
        }
        /// <summary>
        /// The single button's own caption isn't checked, so it stays enabled as "Stop Test" during
        /// its own run. It is disabled while multi or run-all is running or a stop is pending.
        /// </summary>
        private bool CanExecuteSingle()
        {
            if (_testStopping)
            {
                return ! _testStopping;
            }
            return (BtnMultiContent == "Run Multi Core Test" && BtnRunAllContent == "Run all Tests");
        }
        private bool CanExecuteMulti()
        {
            if (_testStopping)
            {
                return ! _testStopping;
            }
            // Same pattern as CanExecuteSingle: blocked by a pending stop or by a running single
            // or run-all test, but not by its own run.
            return (BtnRunAllContent == "Run all Tests" && BtnSingleContent == "Run Single Core Test");
        }
        private bool CanExecuteMultiStress()
        {
            // && binds before ||, so this blocks AVX2 without support, a pending stop, and an
            // empty, whitespace or "0" duration. Other non-numeric text still passes here and
            // reaches int.Parse in MultiTestAsync.
            if (SelectedTestIndex == 2 && ! Avx2Supported || _testStopping || string.IsNullOrWhiteSpace(TextBoxTime) || TextBoxTime == "0")
            {
                return false;
            }
            // With manual RAM on the RAM test, a zero amount (empty or unparsable text) blocks the
            // run; CanUseRamAmount checks free memory only at click time.
            if (SelectedTestIndex == 3 && ManualRam && RamAmount == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Clears AutoLogin in Settings, which OnClosingAsync saves, so the next start won't log in
        /// automatically.
        /// </summary>
        private void LogOut()
        {
            ImageVisibility = Visibility.Collapsed;
            UserAccount = "Account";
            AccountAction = "Log In / Register ...";
            Settings.AutoLogin = false;
            UploadToken = null;
            LoginInfo = null;
        }
        /// <summary>
        /// Acts on the current caption: "Log out" logs out at once, and the login caption opens the
        /// account dialog modally over the main window. Any other caption does nothing.
        /// </summary>
        private void OnAccountClickCommand()
        {
            if (AccountAction == "Log out")
            {
                LogOut();
                return;
            }
            if (AccountAction == "Log In / Register ...")
            {
                AccountView accountView = new(this)
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                accountView.ShowDialog();
            }
        }
        /// <summary>
        /// Enabled only when a run-all score is pending and no button upload is in flight.
        /// </summary>
        private bool CanExecuteScoreUploadBtn()
        {
            if (_isUploading)
            {
                return false;
            }
            if (_currentScoreUpload == null)
            {
                return false;
            }
            return true;
        }
        private async Task OnScoreUploadContextClickCommandAsync(object item)
        {
            if (item is Score score)
            {
                await ScoreUploadAsync(score);
            }
        }
        private async Task OnScoreUploadBtnClickCommandAsync()
        {
            // The flag disables the button through CanExecuteScoreUploadBtn for the whole awaited
            // upload.
            _isUploading = true;
            await ScoreUploadAsync(_currentScoreUpload);
            _isUploading = false;
        }
        private async Task ScoreUploadAsync(Score selectedItem)
        {
            if (LoginInfo != null && UploadToken != null)
            {
                // The logged-in username is written into the score itself before it is sent.
                selectedItem.UserInfo.Username = LoginInfo.Username;
                string uploadResult = await OnlineCheck.ScoreUpload(HttpClient, selectedItem, UploadToken);
                // Each known result string maps to one message; "expired" moves on to a re-login
                // and retry, and any other result shows nothing.
                if (uploadResult == "ok")
                {
                    MessageBox.Show("Your score was successfully uploaded.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (uploadResult == "ignored")
                {
                    MessageBox.Show("Score ignored. An equal or better score from you already exists.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (uploadResult == "connection")
                {
                    MessageBox.Show($"Score upload failed.{Environment.NewLine}Check your internet connection or try again later.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (uploadResult == "expired")
                {
                    await TokenExpiredAsync(selectedItem);
                }
            }
            else
            {
                MessageBox.Show($"You must be logged in with an account to submit scores.{Environment.NewLine}(Click 'Account' in the top menu to log in or register)", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Retries the upload exactly once after a fresh login. A second "expired" counts as a
        /// plain failure, so this can't loop.
        /// </summary>
        private async Task TokenExpiredAsync(Score selectedItem)
        {
            string newLoginResult = await OnlineCheck.Login(LoginInfo, this);
            if (newLoginResult == "ok")
            {
                string uploadResult = await OnlineCheck.ScoreUpload(HttpClient, selectedItem, UploadToken);
                if (uploadResult == "ok")
                {
                    MessageBox.Show("Your score was successfully uploaded.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (uploadResult == "ignored")
                {
                    MessageBox.Show("Score ignored. An equal or better score from you already exists.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (uploadResult == "connection" || uploadResult == "expired")
                {
                    MessageBox.Show($"Score upload failed.{Environment.NewLine}Check your internet connection or try again later.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                // "Unauthorized" means the saved account failed; it logs the user out. Any other
                // failed login is reported as a connection problem.
                if (newLoginResult == "Unauthorized")
                {
                    MessageBox.Show($"Score upload failed.{Environment.NewLine}There seems to be a problem with your account.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                    LogOut();
                }
                else
                {
                    MessageBox.Show($"Score upload failed.{Environment.NewLine}Check your internet connection or try again later.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        private bool CanExecuteOpenOnlineScore()
        {
            if (!UiEnable)
            {
                return false;
            }
            // Allows only one online score window at a time by checking the application's open
            // windows.
            bool anyScoreWindow = Application.Current.Windows.OfType<OnlineScoreView>().Any();
            return !anyScoreWindow;
        }
        private async Task OnOnlineScoreClickCommandAsync()
        {
            // The window opens only when the request reports success; otherwise a warning is shown
            // and no window opens.
            if (await OnlineCheck.OnlineScoreRequest(this))
            {
                new OnlineScoreView(this).Show();
            }
            else
            {
                MessageBox.Show($"There was a problem retrieving the online scores.{Environment.NewLine}Check your internet connection or try again later.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void OnLogClickCommand()
        {
            Logs.OpenLogs();
        }
        /// <summary>
        /// The command parameter is the URL string, and shell execution opens it with the system's
        /// default handler.
        /// </summary>
        private void OnDonateClickCommand(object url)
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = (string)url,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }
        private void OnDiscordClickCommand(object url)
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = (string)url,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }
        private void OnAboutClickCommand()
        {
            AboutWindowView about = new(Version)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
            };
            about.ShowDialog();
        }
        private void OnDelAllClickCommand()
        {
            // Clearing alone doesn't persist; SaveScore writes the now-empty list.
            Scores.Clear();
            CollectionManagement.SaveScore(Scores);
        }
        private void OnDelClickCommand()
        {
            // Iterates a snapshot, so the loop never enumerates ScoresSelected itself while Scores
            // changes.
            var selectedScores = ScoresSelected.ToArray();
            foreach (var score in selectedScores)
            {
                Scores.Remove(score);
            }
            CollectionManagement.SaveScore(Scores);
        }
        private void DisableUi()
        {
            // Starting any test drops the pending upload score, so the upload button only refers
            // to the newest full run.
            _currentScoreUpload = null;
            UiEnable = false;
            StressTime = false;
            Resize = ResizeMode.NoResize;
        }
        private void EnableUi()
        {
            UiEnable = true;
            Resize = ResizeMode.CanResizeWithGrip;
            // Stress duration editing comes back only off the benchmark tab; DisableUi turns it
            // off during every run.
            if (!BenchSelected)
            {
                StressTime = true;
            }
        }
        /// <summary>
        /// Runs single then multi as one flow. Its stop path sets _testStopping so the single and
        /// multi buttons stay disabled until the flow finishes.
        /// </summary>
        private async Task OnRunAllClickCommandAsync()
        {
            if (BtnRunAllContent == "Stop Tests")
            {
                _testStopping = true;
                _cts.Cancel();
                return;
            }
            DisableUi();
            BtnRunAllContent = "Stop Tests";
            BarMultiValue = 0;
            MultiResult = "Waiting ...";
            await SingleTestStartAsync();
            // A cancel during the single test skips the multi test entirely.
            if (! _cts.IsCancellationRequested)
            {
                await MultiTestAsync();
            }
            if (_cts.IsCancellationRequested)
            {
                // MultiResult is still "Waiting ..." only if the multi test never started, so the
                // single test was the one stopped. Otherwise the multi bar turns red.
                if (MultiResult == "Waiting ...")
                {
                    MultiResult = "Ready";
                    SingleResult = "Stopped";
                    SingleBarColor = Brushes.Red;
                }
                else
                {
                    MultiResult = "Stopped";
                    MultiBarColor = Brushes.Red;
                }
                Logs.AddStopBenchLogs();
            }
            else
            {
                // Only a fully completed run yields a score for the upload button.
                _currentScoreUpload = Logs.AddRunAllLogs(this);
            }
            BtnRunAllContent = "Run all Tests";
            _testStopping = false;
            EnableUi();
        }
        private async Task OnSingleClickCommandAsync()
        {
            if (BtnSingleContent == "Stop Test")
            {
                // Unlike the other stop paths, this doesn't set _testStopping; other buttons are
                // already disabled by their caption checks.
                _cts.Cancel();
                return;
            }
            DisableUi();
            BtnSingleContent = "Stop Test";
            await SingleTestStartAsync();
            if (_cts.IsCancellationRequested)
            {
                SingleResult = "Stopped";
                SingleBarColor = Brushes.Red;
                Logs.AddStopSingleLogs();
            }
            else
            {
                Logs.AddSingleLogs(this);
            }
            BtnSingleContent = "Run Single Core Test";
            EnableUi();
        }
        /// <summary>
        /// Marks the single bar as starting, replaces a cancelled token source and forces a
        /// collection before the run. The worker runs on the thread pool and is stored so
        /// OnClosingAsync can await it.
        /// </summary>
        private async Task SingleTestStartAsync()
        {
            SingleResult = "Starting ...";
            SingleBarColor = DefaultBarColor;
            BarSingleValue = 0;
            ResetCts();
            ForceGC();
            _singleTask = Task.Run(() => new CpuBenchmark.SingleCore(this).StartSingleTest(_cts.Token));
            await _singleTask;
        }
        /// <summary>
        /// Applies only to the manual RAM test on the stress tab. A request equal to free memory is
        /// also refused.
        /// </summary>
        private bool CanUseRamAmount()
        {
            if (SelectedTabIndex == 1 && SelectedTestIndex == 3 && ManualRam)
            {
                ulong freeRam = SystemInfo.GetFreePhysicalMemoryInBytes();
                if (freeRam <= RamAmount)
                {
                    MessageBox.Show("The specified RAM amount is greater than available memory. Enter a smaller value.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Handles both the benchmark multi button and the stress button; BenchSelected decides
        /// which bar is reset.
        /// </summary>
        private async Task OnMultiClickCommandAsync()
        {
            if (BtnMultiContent == "Stop Test")
            {
                _testStopping = true;
                _cts.Cancel();
                return;
            }
            if (!CanUseRamAmount())
            {
                return;
            }
            if (BenchSelected)
            {
                BarMultiValue = 0;
            }
            else
            {
                // A zero duration is corrected to "1" and the click ends without starting, so the
                // user must click again.
                if (TextBoxTime == "0")
                {
                    MessageBox.Show("Stress test duration cannot be '0'.");
                    TextBoxTime = "1";
                    return;
                }
                StressBarMultiValue = 0;
            }
            // The caption changes to the stop text before the UI is disabled, so this button stays
            // able to cancel.
            BtnMultiContent = "Stop Test";
            DisableUi();
            await MultiTestAsync();
            EnableUi();
            // Results are logged only for runs that weren't cancelled; the caption is already
            // restored inside MultiTestAsync.
            if (!_cts.IsCancellationRequested)
            {
                Logs.AddMultiLogs(this);
            }
            _testStopping = false;
        }
        /// <summary>
        /// Replaces the source only when it was cancelled; an unused source carries over to the
        /// next run.
        /// </summary>
        private void ResetCts()
        {
            if (_cts.IsCancellationRequested)
            {
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
            }
        }
        /// <summary>
        /// The benchmark run gets a fixed bar maximum of 30000. A stress run's maximum is the
        /// duration in milliseconds: a box value of 5 gives 5 × 60000 = 300000.
        /// </summary>
        private async Task MultiTestAsync()
        {
            if (BenchSelected)
            {
                MultiBarColor = DefaultBarColor;
                MultiMax = 30000;
                MultiResult = "Starting ...";
            }
            else
            {
                StressMultiBarColor = DefaultBarColor;
                StressMultiMax = int.Parse(TextBoxTime) * 60000;
                StressMultiResult = "Running ...";
                TimeColor = Brushes.NavajoWhite;
            }
            ResetCts();
            ForceGC();
            // A fresh array of LogicCore slots is allocated per run before MultiThread, which
            // receives this view model, starts.
            MultiTasks = new Task[LogicCore];
            await new CpuBenchmark.MultiThread(this).StartMultiThread(_cts.Token);
            // Restored here even when run-all called this, which lets CanExecuteSingle and
            // CanExecuteRunAll become true again.
            BtnMultiContent = "Run Multi Core Test";
        }
        /// <summary>
        /// Cancellation comes first, so running work winds down before being awaited. Disposal
        /// follows the awaits, and settings, including a cleared AutoLogin, are saved last.
        /// </summary>
        public async Task OnClosingAsync()
        {
            _cts?.Cancel();
            if (_singleTask != null)
            {
                await _singleTask;
            }
            await Task.WhenAll(MultiTasks);
            _cts?.Dispose();
            HttpClient?.Dispose();
            CollectionManagement.SaveSettings(Settings);
        }
    }
}
