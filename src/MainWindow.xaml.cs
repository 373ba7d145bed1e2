/*
 * Drives the main window: it starts and stops the single-core, multi-core and combined tests,
 * formats the stress-test countdown, and keeps the score list sorted and prunable. All state lives
 * on the shared App.appstats object, which is also the DataContext, so writing its properties
 * updates the bound buttons, bars and labels. Each test button toggles between start and stop by
 * comparing its current caption with "Stop Test" or "Stop Tests". A second click raises a stop
 * flag and polls Threadfinished every 100 ms before restoring the controls. The start branch,
 * resumed after its awaited Task.Run, then logs the outcome and saves the scores through
 * CollectionManagement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace CPU_Benchmark
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// The header that set the current sort and its direction; clicking that header again flips
        /// the direction, and clicking another header starts at Ascending.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Stress duration last computed by stressTime_TextChanged; btnMulti_Click formats this
        /// field for the countdown label instead of recomputing it.
        /// </summary>
        private TimeSpan time;

        /// <summary>
        /// Binds the window to App.appstats, hooks list changes, raises the process priority to
        /// AboveNormal, gathers system details, sets tooltip timings, checks the log folder and
        /// runs the version check.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = App.appstats;

            ((System.Collections.Specialized.INotifyCollectionChanged)listResult.Items).CollectionChanged += ListView_CollectionChanged;
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            CheckUpdate Update = new CheckUpdate();
            SystemInfo Info = new SystemInfo();
            // Passing false to Type.GetType makes a missing type return null instead of throwing,
            // so the check reduces to a null test.
            if (!IsNet45OrNewer())
            {
                MessageBox.Show("This application require .NET 4.5 Minimum.");
                this.Close();
            }
            Info.GetCpuInfo();
            Info.GetRamInfo();
            Info.GetGpuInfo();
            Info.GetMoboInfo();
            Info.GetOsInfo();
            // OverrideMetadata on DependencyObject applies to every element: tooltips stay up for
            // Int32.MaxValue ms, appear after 250 ms and switch without delay. WPF allows this
            // only once per type, so this constructor must run only once per process.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(250));
            ToolTipService.BetweenShowDelayProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(0));

            logs Log = new logs();
            Log.checkFolder();
            Update.VersionUpdate(mainForm);
        }
        public bool IsNet45OrNewer()
        {
            return Type.GetType("System.Reflection.ReflectionContext", false) != null;
        }
        /// <summary>
        /// One button both starts and stops the single-core test; its caption, bound to
        /// btnSingleContent, selects the branch.
        /// </summary>
        private async void btnSingle_Click(object sender, System.EventArgs e)
        {

            listResult.UnselectAll();
            // Cleared on every click, so only the stop branch below leaves SingleStop set for
            // SingleTest and the awaiting start branch to see.
            App.appstats.SingleStop = false;
            if (App.appstats.btnSingleContent == "Stop Test")
            {
                App.appstats.SingleStop = true;
                // Disabled while waiting so the stop cannot be requested twice; re-enabled once
                // Threadfinished turns true.
                App.appstats.btnSingleEnable = false;
                barSingle.Foreground = Brushes.Red;

                while (!App.appstats.Threadfinished)
                    await Task.Delay(100);

                App.appstats.btnSingleEnable = true;
                App.appstats.btnMultiEnable = true;
                App.appstats.btnAllEnable = true;
                radioBench.IsEnabled = true;
                radioStress.IsEnabled = true;
                listResult.IsEnabled = true;
                About.IsEnabled = true;
                btnLogs.IsEnabled = true;
                // Recomputes Delete all, because the start branch disabled it unconditionally.
                boutonDisable();

            }
            else
            {
                App.appstats.btnSingleContent = "Stop Test";
                App.appstats.singleResult = "Starting ...";
                App.appstats.barSingleValue = 0;
                barSingle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF06B025"));

                radioBench.IsEnabled = false;
                radioStress.IsEnabled = false;
                App.appstats.btnAllEnable = false;
                App.appstats.btnMultiEnable = false;
                listResult.IsEnabled = false;
                About.IsEnabled = false;
                btnLogs.IsEnabled = false;
                btnDelAll.IsEnabled = false;

                SingleCoreTest singleCoreTest = new SingleCoreTest();
                // SingleTest runs on a pool thread so the UI stays responsive; the rest of this
                // method resumes on the UI thread.
                await Task.Run(singleCoreTest.SingleTest);


                logs Log = new logs();
                // When stopped, this branch re-enables only the list and Logs; the stop click's
                // own branch restores the other controls.
                if (App.appstats.SingleStop)
                {
                    Log.AddStopSingleLogs();
                    listResult.IsEnabled = true;
                    btnLogs.IsEnabled = true;
                    return;
                }
                App.appstats.btnAllEnable = true;
                App.appstats.btnMultiEnable = true;
                radioBench.IsEnabled = true;
                radioStress.IsEnabled = true;

                Log.AddSingleLogs();
                SavesScore();
                listResult.IsEnabled = true;
                About.IsEnabled = true;
                btnLogs.IsEnabled = true;
                boutonDisable();
            }
        }
        /// <summary>
        /// Starts or stops the multi-core run in either mode: a fixed 30 000 ms benchmark when
        /// benchCheck is true, or a stress run of textBoxTime minutes.
        /// </summary>
        private async void btnMulti_Click(object sender, System.EventArgs e)
        {
            App.appstats.multiStop = false;
            // Cleared here, even on the stop click, so the wait below lasts until MultiTest sets
            // it again after joining every worker.
            App.appstats.Threadfinished = false;
            Stopwatch watch = new Stopwatch();
            
            listResult.UnselectAll();
            if (App.appstats.btnMultiContent == "Stop Test")
            {
                App.appstats.btnMultiEnable = false;
                App.appstats.multiStop = true;
                barMulti.Foreground = Brushes.Red;
                while (!App.appstats.Threadfinished)
                    await Task.Delay(100);
                listResult.IsEnabled = true;
                About.IsEnabled = true;
                btnLogs.IsEnabled = true;

                boutonDisable();

                if (radioStress.IsChecked == true)
                {
                    minBox.IsEnabled = true;
                    stressTime.IsEnabled = true;
                }
                radioBench.IsEnabled = true;
                radioStress.IsEnabled = true;
                App.appstats.btnMultiEnable = true;
                if (radioBench.IsChecked == true)
                {
                    App.appstats.btnSingleEnable = true;
                    App.appstats.btnAllEnable = true;
                }

            }
            else
            {
                App.appstats.barMultiValue = 0;
                barMulti.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF06B025"));
                // A duration of "0" is rejected and reset to "1" without starting; typed input
                // cannot produce it because IsValid requires a value above 0.
                if (App.appstats.textBoxTime == "0")
                {
                    MessageBox.Show("Stress test duration cannot be '0'.");
                    App.appstats.textBoxTime = "1";
                }
                else
                {
                    App.appstats.btnMultiContent = "Stop Test";

                    About.IsEnabled = false;
                    minBox.IsEnabled = false;
                    stressTime.IsEnabled = false;
                    radioBench.IsEnabled = false;
                    radioStress.IsEnabled = false;
                    App.appstats.btnAllEnable = false;
                    App.appstats.btnSingleEnable = false;
                    btnLogs.IsEnabled = false;
                    btnDelAll.IsEnabled = false;
                    listResult.IsEnabled = false;
                    TimeSpan.FromMilliseconds(int.Parse(stressTime.Text) * 60000);

                    // Formats the field time, not the text box, so it shows whatever
                    // stressTime_TextChanged last stored; 90 minutes gives "00d:01h:30m:00s".
                    App.appstats.time = string.Format("{0:D2}d:{1:D2}h:{2:D2}m:{3:D2}s",
                                                      time.Days,
                                                      time.Hours,
                                                      time.Minutes,
                                                      time.Seconds);
                    App.appstats.timeColor = Brushes.DarkBlue;
                    if (App.appstats.benchCheck)
                        App.appstats.multiResult = "Starting ...";
                    else
                        App.appstats.multiResult = "Running ...";
                    // The lambda captures watch, so the ref passes the same Stopwatch that
                    // MultiTest starts in stress mode, and its elapsed time is readable here
                    // afterwards.
                    await Task.Run(() => MultiTest(ref watch));
                    logs Log = new logs();
                    if (App.appstats.multiStop)
                    {
                        // A stopped benchmark only logs the stop; the stop click's branch has
                        // already re-enabled the radios and the buttons.
                        if (radioBench.IsChecked == true)
                        {
                            Log.AddStopMultiLogs();
                            listResult.IsEnabled = true;
                            About.IsEnabled = true;
                            btnLogs.IsEnabled = true;
                            return;
                        }
                        // Elapsed milliseconds of the interrupted stress run; only stress mode
                        // starts the watch, so this path is the one that logs a duration.
                        int duration = (int)watch.ElapsedMilliseconds;
                        Log.AddStopLogs(duration);
                        watch.Reset();

                        listResult.IsEnabled = true;
                        About.IsEnabled = true;
                        btnLogs.IsEnabled = true;
                        App.appstats.timeColor = Brushes.Red;
                    }
                    else
                    {
                        // In stress mode, the green countdown colour marks normal completion; a
                        // stopped run turns it red instead.
                        if (radioStress.IsChecked == true)
                        {
                            minBox.IsEnabled = true;
                            stressTime.IsEnabled = true;
                            App.appstats.timeColor = Brushes.Green;
                            boutonDisable();
                        }
                        if (radioBench.IsChecked == true)
                        {
                            App.appstats.btnSingleEnable = true;
                            App.appstats.btnAllEnable = true;
                        }
                        radioBench.IsEnabled = true;
                        radioStress.IsEnabled = true;
                        Log.AddMultiLogs();
                        SavesScore();
                        listResult.IsEnabled = true;
                        About.IsEnabled = true;
                        btnLogs.IsEnabled = true;
                        watch.Reset();
                        
                        // Single and Run all stay disabled after a stress run, because those tests
                        // belong to benchmark mode only.
                        if (radioStress.IsChecked == false)
                        {
                            App.appstats.btnAllEnable = true;
                            App.appstats.btnSingleEnable = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the single-core test and then the multi-core test in one sequence; singleAllTest is
        /// true during the single phase so a stop click knows which test to interrupt.
        /// </summary>
        private async void btnRunAll_Click(object sender, System.EventArgs e)
        {
            App.appstats.multiStop = false;
            App.appstats.SingleStop = false;
            Stopwatch watch = new Stopwatch();
            listResult.UnselectAll();
            if (btnRunAll.Content.ToString() == "Stop Tests")
            {
                App.appstats.btnAllEnable = false;
                listResult.IsEnabled = true;
                About.IsEnabled = true;
                // During the single phase both flags are raised, so the multi phase is skipped as
                // well; during the multi phase, stressMultiRemote is zeroed alongside multiStop.
                if (App.appstats.singleAllTest)
                {
                    App.appstats.SingleStop = true;
                    App.appstats.multiStop = true;
                    barSingle.Foreground = Brushes.Red;
                }
                else if (!App.appstats.singleAllTest)
                {
                    App.appstats.stressMultiRemote = 0;
                    App.appstats.multiStop = true;
                    barMulti.Foreground = Brushes.Red;
                }
                while (!App.appstats.Threadfinished)
                    await Task.Delay(100);
                boutonDisable();
                btnLogs.IsEnabled = true;
                radioBench.IsEnabled = true;
                radioStress.IsEnabled = true;
                App.appstats.btnMultiEnable = true;
                App.appstats.btnSingleEnable = true;
                App.appstats.btnAllEnable = true;
                // Stopped during the single phase, the multi result still reads "Waiting ...";
                // this resets it to "Ready".
                if (App.appstats.singleResult == "Stopped")
                    App.appstats.multiResult = "Ready";
                btnRunAll.Content = "Run all Tests";
            }
            else
            {
                // Non-zero marker before the multi phase; MultiTest overwrites it, and the stop
                // branch sets it to 0.
                App.appstats.stressMultiRemote = 1;
                btnDelAll.IsEnabled = false;
                btnLogs.IsEnabled = false;
                About.IsEnabled = false;
                barSingle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF06B025"));
                barMulti.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF06B025"));
                App.appstats.barSingleValue = 0;
                App.appstats.barMultiValue = 0;
                btnRunAll.Content = "Stop Tests";
                App.appstats.singleResult = "Starting ...";
                App.appstats.singleAllTest = true;
                radioBench.IsEnabled = false;
                radioStress.IsEnabled = false;
                minBox.IsEnabled = false;
                stressTime.IsEnabled = false;
                radioBench.IsEnabled = false;
                radioStress.IsEnabled = false;
                App.appstats.btnMultiEnable = false;
                App.appstats.btnSingleEnable = false;
                listResult.IsEnabled = false;
                App.appstats.multiResult = "Waiting ...";

                SingleCoreTest singleCoreTest = new SingleCoreTest();
                await Task.Run(singleCoreTest.SingleTest);
                logs Log = new logs();
                if (App.appstats.SingleStop)
                {
                    // Single phase stopped: logs the stop and leaves the rest of the UI to the
                    // stop click's branch.
                    Log.AddStopBenchLogs();
                    listResult.IsEnabled = true;
                    About.IsEnabled = true;
                    btnLogs.IsEnabled = true;
                    return;
                }
                App.appstats.singleAllTest = false;
                // Catches a stop that arrives between the two phases, before any worker thread
                // starts.
                if (App.appstats.multiStop)
                    return;
                await Task.Run(() => MultiTest(ref watch));
                // A zero value, set by the stop branch, means the multi phase was interrupted; the
                // completed single score is still saved with the mixed log, and the stop branch
                // restores the controls.
                if (App.appstats.stressMultiRemote == 0)
                {
                    Log.AddRunMixedLogs();
                    SavesScore();
                    listResult.IsEnabled = true;
                    About.IsEnabled = true;
                    btnLogs.IsEnabled = true;
                    return;
                }
                App.appstats.btnAllEnable = true;
                App.appstats.btnMultiEnable = true;
                App.appstats.btnSingleEnable = true;
                radioBench.IsEnabled = true;
                radioStress.IsEnabled = true;
                Log.AddRunAllLogs();
                SavesScore();
                listResult.IsEnabled = true;
                About.IsEnabled = true;
                btnLogs.IsEnabled = true;
                btnRunAll.Content = "Run all Tests";
            }

        }
        private void btnExit_Click(object sender, System.EventArgs e)
        {
            mainForm.Close();
        }
        private void btnLogs_Click(object sender, System.EventArgs e)
        {
            logs Log = new logs();
            listResult.UnselectAll();
            Log.checkLogs();
        }
        /// <summary>
        /// Switches to stress mode: only the multi test is available, single shows "n/a", and the
        /// countdown label appears.
        /// </summary>
        private void radioStress_Click(object sender, System.EventArgs  e)
        {
            listResult.UnselectAll();
            minBox.IsEnabled = true;
            stressTime.IsEnabled = true;
            App.appstats.btnSingleEnable = false;
            App.appstats.btnAllEnable = false;
            App.appstats.btnMultiEnable = true;
            App.appstats.barMultiValue = 0;
            App.appstats.barSingleValue = 0;
            App.appstats.singleResult = "n/a";
            App.appstats.multiResult = "Ready";
            App.appstats.benchCheck = false;
            stressStatus.Visibility = Visibility.Visible;
            // Called with nulls to refresh the countdown and the Multi button from the current box
            // text; the handler reads neither argument.
            stressTime_TextChanged(null, null);
        }
        /// <summary>
        /// Switches back to benchmark mode, re-enabling Single and Run all and clearing the
        /// countdown text and colour.
        /// </summary>
        private void radioBench_Click(object sender, System.EventArgs e)
        {
            listResult.UnselectAll();
            minBox.IsEnabled = false;
            stressTime.IsEnabled = false;
            App.appstats.btnSingleEnable = true;
            App.appstats.btnAllEnable = true;
            App.appstats.barMultiValue = 0;
            App.appstats.barSingleValue = 0;
            App.appstats.singleResult = "Ready";
            App.appstats.multiResult = "Ready";
            App.appstats.benchCheck = true;
            App.appstats.time = "";
            stressStatus.Visibility = Visibility.Hidden;
            App.appstats.timeColor = Brushes.Black;
        }
        /// <summary>
        /// Fixed widths used while the list is empty, the same values the XAML declares.
        /// </summary>
        private void setStatic()
        {
            dataGridView.Columns[0].Width = 140.5;
            dataGridView.Columns[1].Width = 253;
            dataGridView.Columns[2].Width = 103;
            dataGridView.Columns[3].Width = 98;
        }
        /// <summary>
        /// Sorts by the clicked column and marks it with an arrow; the Padding header, the empty
        /// area past the last column, is ignored.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {

                    ListSortDirection direction;
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }
                    var columnBinding = headerClicked.Column.DisplayMemberBinding as Binding;
                    // Sorts by the column's binding path, such as "SingleScore"; a column with no
                    // DisplayMemberBinding falls back to its header text.
                    var sortBy = columnBinding?.Path.Path ?? headerClicked.Column.Header as string;

                    Sort(sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate =
                          Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate =
                          Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Removes the arrow from the previously sorted column so only one header shows
                    // one.
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        /// <summary>
        /// Replaces any existing sort on the default view of Score, so only one column sorts at a
        /// time; the view's order is what listResult.Items reflects.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listResult.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }
        /// <summary>
        /// Setting each width to 0 and then NaN forces a real property change, so the column
        /// re-measures to its content; setting NaN when it is already NaN would change nothing.
        /// </summary>
        private void setAuto()
        {
            if (App.appstats.Score.Count != 0)
            {
                dataGridView.Columns[0].Width = 0;
                dataGridView.Columns[0].Width = double.NaN;
                dataGridView.Columns[1].Width = 0;
                dataGridView.Columns[1].Width = double.NaN;
                dataGridView.Columns[2].Width = 0;
                dataGridView.Columns[2].Width = double.NaN;
                dataGridView.Columns[3].Width = 0;
                dataGridView.Columns[3].Width = double.NaN;
                dataGridView.Columns[4].Width = 0;
                dataGridView.Columns[4].Width = double.NaN;
            }
        }
        /// <summary>
        /// Disables the main window while the modal About dialog is open; ShowDialog blocks until
        /// that dialog closes.
        /// </summary>
        private void About_Click(object sender, System.EventArgs e)
        {
            listResult.UnselectAll();
            mainForm.IsEnabled = false;
            about aboutForm = new about();
            aboutForm.ShowDialog();
            mainForm.IsEnabled = true;
        }
        /// <summary>
        /// Copies the selection first because removing scores changes SelectedItems while it is
        /// being enumerated.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            Collection<Score> temp = new Collection<Score>();
            foreach (Score blah in listResult.SelectedItems)
            {
                temp.Add(blah);
            }
            listResult.UnselectAll();
            foreach (Score blah in temp)
            {
                App.appstats.Score.Remove(blah);
            }
            SavesScore();
        }
        /// <summary>
        /// Delete follows the selection, and selecting a Default score clears the whole selection,
        /// so default entries can never be deleted from here.
        /// </summary>
        private void listResult_SelectionChanged(object sender, System.EventArgs e)
        {
            if (listResult.SelectedIndex == -1)
                btnDelete.IsEnabled = false;
            else
                btnDelete.IsEnabled = true;
            // Every selected row is compared with Default, not only the primary SelectedItem.
            foreach (Score item in listResult.SelectedItems)
            {
                if (item.Default == true)
                {
                    listResult.UnselectAll();
                    break;
                }
            }

        }
        /// <summary>
        /// Tab clears the selection; Delete with a selection runs the same removal as the Delete
        /// button and marks the key handled.
        /// </summary>
        private void listResult_KeyDown(object sender, System.EventArgs e)
        {
            if (((KeyEventArgs)e).Key == Key.Tab)
                listResult.UnselectAll();
            if (((KeyEventArgs)e).Key == Key.Delete)
            {
                if (listResult.SelectedIndex != -1)
                {
                    btnDelete_Click(sender, e);
                    Keyboard.ClearFocus();
                    ((KeyEventArgs)e).Handled = true;
                }
            }

        }
        /// <summary>
        /// Empty lists get fixed widths and non-empty ones auto-size. Only additions scroll to the
        /// new row; every change re-evaluates Delete all.
        /// </summary>
        private void ListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (App.appstats.Score.Count == 0)
                setStatic();
            else
                setAuto();
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                scrollViewSelection();
            boutonDisable();
        }
        /// <summary>
        /// UseShellExecute is required on .NET 5 for Process.Start to open a web address in the
        /// default browser.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.EventArgs e)
        {
            System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("https://www.paypal.com/donate?hosted_button_id=YOUR_BUTTON_ID")
            {
                UseShellExecute = true,
            };
            System.Diagnostics.Process.Start(sInfo);
        }
        /// <summary>
        /// Selects and scrolls to the last score in Score, matching it in the possibly sorted view
        /// by Date, SingleScore and MultiScore.
        /// </summary>
        private void scrollViewSelection()
        {
            // defaultSet is consumed once: after a reset it continues only when exactly one score
            // remains, and otherwise returns without selecting.
            if (App.appstats.defaultSet)
            {
                App.appstats.defaultSet = false;
                if (App.appstats.Score.Count != 1)
                    return;
            }
            // Throws if Score is empty; callers reach here after an add, or after Delete all when
            // defaultSet and a count of 1 let it through.
            Score temp = App.appstats.Score[App.appstats.Score.Count - 1];
                foreach (Score score in listResult.Items)
                {
                    if (score.Date == temp.Date && score.SingleScore == temp.SingleScore && score.MultiScore == temp.MultiScore)
                    {
                        listResult.SelectedItem = temp;
                        listResult.ScrollIntoView(listResult.SelectedItem);
                        break;
                    }
                }
        }
        /// <summary>
        /// Removes every non-Default score and keeps the Default entries, then flags defaultSet so
        /// scrollViewSelection can select a lone remaining entry.
        /// </summary>
        private void btnDelAll_Click(object sender, System.EventArgs e)
        {
            Collection<Score> temp = new Collection<Score>();
            foreach (Score blah in App.appstats.Score)
            {
                if (blah.Default == false)
                    temp.Add(blah);
            }
            listResult.UnselectAll();
            foreach (Score blah in temp)
            {
                App.appstats.Score.Remove(blah);
            }
            App.appstats.defaultSet = true;
            scrollViewSelection();
            SavesScore();
        }
        /// <summary>
        /// Delete all is enabled exactly when at least one non-Default score exists.
        /// </summary>
        private void boutonDisable()
        {
            foreach (Score score in App.appstats.Score)
            {
                if(score.Default == false)
                {
                    btnDelAll.IsEnabled = true;
                    return;
                }
            }
            btnDelAll.IsEnabled = false;
        }
        /// <summary>
        /// Runs off the UI thread. It sets the duration, starts one background thread per logical
        /// core, joins them all and then writes the result text.
        /// </summary>
        private void MultiTest(ref Stopwatch watch)
        {
            if (App.appstats.benchCheck == false)
            {
                // Minutes to milliseconds: "5" gives 300 000, which becomes both the remaining
                // time and the progress bar maximum.
                int time = (int.Parse(App.appstats.textBoxTime) * 60000);
                App.appstats.stressMultiRemote = time;
                App.appstats.MultiMax = time;
                App.appstats.multiResult = "Running ...";
                watch.Start();
               
            }
            if (App.appstats.benchCheck == true)
            {
                App.appstats.stressMultiRemote = 30000;
                App.appstats.MultiMax = 30000;
                App.appstats.multiResult = "Starting ...";
            }
            App.appstats.tempMulti = 0;
            App.appstats.Threadfinished = false;
            // Each worker gets its core index, counting down from LogicCore - 1 to 0; IsBackground
            // means they cannot keep the process alive after the window closes.
            Thread[] threads = new Thread[App.appstats.LogicCore];
            for (int i = (App.appstats.LogicCore - 1); i >= 0; i--)
            {
                MultiThreadTest multiTest = new MultiThreadTest(i) ;
                threads[i] = new Thread(multiTest.calculMulti) { IsBackground = true };
                threads[i].Start();
            }
            for (int i = (App.appstats.LogicCore - 1); i >= 0; i--)
                threads[i].Join();
            // Set only after every Join returns; the stop branches poll this flag before restoring
            // the controls.
            App.appstats.Threadfinished = true;
            if (App.appstats.multiStop)
                App.appstats.multiResult = "Stopped";
            // A stopped run shows "Stopped", a finished stress run shows "Finished", and a
            // finished benchmark shows tempMulti as its score.
            if (App.appstats.benchCheck == false && App.appstats.multiStop == false)
                App.appstats.multiResult = "Finished";
            if (App.appstats.benchCheck == true && App.appstats.multiStop == false)
                App.appstats.multiResult = App.appstats.tempMulti.ToString();
            // Restores the start caption so the next click takes the start branch.
            App.appstats.btnMultiContent = "Run Multi Core Test";

        }
        private void SavesScore()
        {
            CollectionManagement Collection = new CollectionManagement();
            Collection.saveScore();
        }
        /// <summary>
        /// Raises both stop flags so running tests see them as the window closes.
        /// </summary>
        private void mainForm_Closing(object sender, System.EventArgs e)
        {
            App.appstats.SingleStop = true;
            App.appstats.multiStop = true;
        }
        /// <summary>
        /// Swallows Ctrl+A so the list's built-in select-all never runs.
        /// </summary>
        private void ListResultPreviewKeyDown(object sender, System.EventArgs e)
        {
            if (((KeyEventArgs)e).Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ((KeyEventArgs)e).Handled = true;
            }
        }
        /// <summary>
        /// An empty box disables Multi. While the box is enabled, the countdown is recomputed and
        /// reset to black, which clears the green or red of the previous run.
        /// </summary>
        private void stressTime_TextChanged(object sender, System.EventArgs e) 
        {
            if (stressTime.Text == "")
                App.appstats.btnMultiEnable = false;
            else
                App.appstats.btnMultiEnable = true;
            if (stressTime.IsEnabled)
            {
                if (App.appstats.timeColor != Brushes.Black)
                    App.appstats.timeColor = Brushes.Black;
                // An empty box counts as zero and shows "00d:00h:00m:00s"; otherwise the box holds
                // digits that IsValid has already checked.
                if (stressTime.Text == "")
                    time = TimeSpan.FromMilliseconds(0);
                else
                    time = TimeSpan.FromMinutes(int.Parse(stressTime.Text));
                App.appstats.time = string.Format("{0:D2}d:{1:D2}h:{2:D2}m:{3:D2}s",
                                                          time.Days,
                                                          time.Hours,
                                                          time.Minutes,
                                                          time.Seconds);
            }
        }
    }
}
