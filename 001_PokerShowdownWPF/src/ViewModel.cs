/*
 * Backs the main WPF window: dependency properties hold what the window binds to (the stats grid,
 * the showdown list, hand-history text, filter choices, licence text and progress), and the
 * commands wrap the private handler methods. Hand histories are read from the folders listed in a
 * settings file and processed by the Model into showdowns. CalculateCumulativeStats narrows the
 * model's showdown list by player, site and date, gets per-row stats plus a totals row, and
 * publishes them. Choosing a row fills Showdowns, and choosing a showdown fills HandHistory.
 * CheckLicense must run before the other licence handlers, because it creates the activation
 * handle they use and sets the trial limit or turns scanning off.
 */
using Microsoft.Win32;
using PokerEvalStandard;
using PokerShowdown_BusinessLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using wyDay.TurboActivate;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Deriving from DependencyObject ties every property below to the WPF property system, so
    /// bindings get change notices, but the object must be read and written on the thread that owns
    /// its dispatcher.
    /// </summary>
    public class ViewModel : DependencyObject
    {
        // dependency properties
        public static readonly DependencyProperty CumulativeStatsProperty = DependencyProperty.Register("CumulativeStats", typeof(List<CumulativeStats>), typeof(ViewModel));
        /// <summary>
        /// Registered without metadata, so each property starts at its type's default (null, false
        /// or 0) until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty ShowdownsProperty = DependencyProperty.Register("Showdowns", typeof(List<Showdowns>), typeof(ViewModel));
        public static readonly DependencyProperty HandHistoryProperty = DependencyProperty.Register("HandHistory", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty WatchFoldersProperty = DependencyProperty.Register("WatchFolders", typeof(ObservableCollection<WatchFolder>), typeof(ViewModel));
        public static readonly DependencyProperty DBNameProperty = DependencyProperty.Register("DBName", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty DBUserNameProperty = DependencyProperty.Register("DBUserName", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty DBPasswordProperty = DependencyProperty.Register("DBPassword", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty PlayerNameFilterProperty = DependencyProperty.Register("PlayerNameFilter", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(ViewMode), typeof(ViewModel));
        public static readonly DependencyProperty PokerRoomFilterProperty = DependencyProperty.Register("PokerRoomFilter", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty ActivateMenuItemProperty = DependencyProperty.Register("ActivateMenuItem", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty CumulativeStatsPeriodProperty = DependencyProperty.Register("CumulativeStatsPeriod", typeof(string), typeof(ViewModel));
        public static readonly DependencyProperty PokerRoomsProperty = DependencyProperty.Register("PokerRooms", typeof(List<string>), typeof(ViewModel));
        public static readonly DependencyProperty ViewModesProperty = DependencyProperty.Register("ViewModes", typeof(List<ViewMode>), typeof(ViewModel));
        public static readonly DependencyProperty PlayerListProperty = DependencyProperty.Register("PlayerList", typeof(List<string>), typeof(ViewModel));
        /// <summary>
        /// These checkbox values are nullable: the stats code reads them with ?? false, so null
        /// counts as off, while the toggle handlers read .Value, which throws on null.
        /// </summary>
        public static readonly DependencyProperty TodayOnlyProperty = DependencyProperty.Register("TodayOnly", typeof(bool?), typeof(ViewModel));
        public static readonly DependencyProperty JustMyShowdownsProperty = DependencyProperty.Register("JustMyShowdowns", typeof(bool?), typeof(ViewModel));
        public static readonly DependencyProperty ExcludeMuckedProperty = DependencyProperty.Register("ExcludeMucked", typeof(bool?), typeof(ViewModel));
        public static readonly DependencyProperty ExcludeSplitPotProperty = DependencyProperty.Register("ExcludeSplitPot", typeof(bool?), typeof(ViewModel));
        public static readonly DependencyProperty ExcludeNumberAtShowdownLessThanAtFlopProperty = DependencyProperty.Register("ExcludeNumberAtShowdownLessThanAtFlop", typeof(bool?), typeof(ViewModel));

        public static readonly DependencyProperty ScanEnabledProperty = DependencyProperty.Register("ScanEnabled", typeof(bool), typeof(ViewModel));

        /// <summary>
        /// Used in two ways: ProcessHandHistoriesAsync refuses to scan when an unlicensed database
        /// already holds more showdowns than this, and ShowTrial hands it to the model as HHLimit
        /// during an active trial.
        /// </summary>
        public const int FREE_VERSION_LIMITATION = 5000;

        private Dictionary<ViewMode, List<CumulativeStats>> cumulative_stats_lists = new Dictionary<ViewMode, List<CumulativeStats>>();
        private string DateFilter;
        /// <summary>
        /// Read by ApplyFilters as the player name to filter on when JustMyShowdowns is checked.
        /// </summary>
        public string MyPlayerName;

        // DB
        private PS_Data_SQLServerCompactContext _context;
        /// <summary>
        /// The context, repository and model are built once in the constructor, each wrapping the
        /// one before it, and every data query in this class goes through _model.
        /// </summary>
        private ShowdownRepository _repo;
        private Model _model;

        public List<CumulativeStats> CumulativeStats
        {
            get { return (List<CumulativeStats>)GetValue(CumulativeStatsProperty); }
            set { SetValue(CumulativeStatsProperty, value); }
        }

        public List<Showdowns> Showdowns
        {
            get { return (List<Showdowns>)GetValue(ShowdownsProperty); }
            set { SetValue(ShowdownsProperty, value); }
        }

        public string HandHistory
        {
            get { return (string)GetValue(HandHistoryProperty); }
            set { SetValue(HandHistoryProperty, value); }
        }

        public ObservableCollection<WatchFolder> WatchFolders
        {
            get { return (ObservableCollection<WatchFolder>)GetValue(WatchFoldersProperty); }
            set { SetValue(WatchFoldersProperty, value); }
        }

        public string DBName
        {
            get { return (string)GetValue(DBNameProperty); }
            set { SetValue(DBNameProperty, value); }
        }
        public string DBUserName
        {
            get { return (string)GetValue(DBUserNameProperty); }
            set { SetValue(DBUserNameProperty, value); }
        }

        public string DBPassword
        {
            get { return (string)GetValue(DBPasswordProperty); }
            set { SetValue(DBPasswordProperty, value); }
        }

        // filters
        public string PlayerNameFilter
        {
            get { return (string)GetValue(PlayerNameFilterProperty); }
            set { SetValue(PlayerNameFilterProperty, value); }
        }
        public ViewMode ViewMode
        {
            get { return (ViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }
        public string PokerRoomFilter
        {
            get { return (string)GetValue(PokerRoomFilterProperty); }
            set { SetValue(PokerRoomFilterProperty, value); }
        }

         public string ActivateMenuItem
        {
            get { return (string)GetValue(ActivateMenuItemProperty); }
            set { SetValue(ActivateMenuItemProperty, value); }
        }

        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }
        public string CumulativeStatsPeriod
        {
            get { return (string)GetValue(CumulativeStatsPeriodProperty); }
            set { SetValue(CumulativeStatsPeriodProperty, value); }
        }

        public List<string> PokerRooms
        {
            get { return (List<string>)GetValue(PokerRoomsProperty); }
            set { SetValue(PokerRoomsProperty, value); }
        }

        public List<ViewMode> ViewModes
        {
            get { return (List<ViewMode>)GetValue(ViewModesProperty); }
            set { SetValue(ViewModesProperty, value); }
        }

        public List<string> PlayerList
        {
            get { return (List<string>)GetValue(PlayerListProperty); }
            set { SetValue(PlayerListProperty, value); }
        }

        public bool? TodayOnly
        {
            get { return (bool?)GetValue(TodayOnlyProperty); }
            set { SetValue(TodayOnlyProperty, value); }
        }

        public bool? JustMyShowdowns
        {
            get { return (bool?)GetValue(JustMyShowdownsProperty); }
            set { SetValue(JustMyShowdownsProperty, value); }
        }

        public bool? ExcludeMucked
        {
            get { return (bool?)GetValue(ExcludeMuckedProperty); }
            set { SetValue(ExcludeMuckedProperty, value); }
        }

        public bool? ExcludeSplitPot
        {
            get { return (bool?)GetValue(ExcludeSplitPotProperty); }
            set { SetValue(ExcludeSplitPotProperty, value); }
        }

        public bool? ExcludeNumberAtShowdownLessThanAtFlop
        {
            get { return (bool?)GetValue(ExcludeNumberAtShowdownLessThanAtFlopProperty); }
            set { SetValue(ExcludeNumberAtShowdownLessThanAtFlopProperty, value); }
        }

        /// <summary>
        /// Static, so one dictionary is shared by every ViewModel in the process.
        /// </summary>
        public static Dictionary<string, ProbabilitiesHU> prob_lookup = new Dictionary<string, ProbabilitiesHU>();

        public bool ScanEnabled
        {
            get { return (bool)GetValue(ScanEnabledProperty); }
            set { SetValue(ScanEnabledProperty, value); }
        }

        // Legacy stuff needed for setting filters when writing output
        public bool Filter { get; set; }
        public DateTime? DateTimeFilter { get; set; }
        public string SiteFilter { get; set; }

        // Used typically for reading a file
        private string app_settings_path;

        /// <summary>
        /// Captured at construction so p_Exited, which runs off the UI thread, can send its work
        /// back to the thread that owns these properties.
        /// </summary>
        private Dispatcher _dispatcher;

        public const bool READ_ODDS_FROM_FILE = true;

        // Progress bar
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(ViewModel));
        /// <summary>
        /// Written through UpdateProgressBar while folders are processed on a pool thread, and
        /// reset to 0 at the start of each scan.
        /// </summary>
        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        public static readonly DependencyProperty OutputBufferProperty = DependencyProperty.Register("OutputBuffer", typeof(string), typeof(ViewModel));
        public string OutputBuffer
        {
            get { return (string)GetValue(OutputBufferProperty); }
            set { SetValue(OutputBufferProperty, value); }
        }

        /// <summary>
        /// Expression-bodied, so each read of a command property builds a new DelegateCommand
        /// around the same handler method.
        /// </summary>
        public ICommand DeletePSDatabaseCommand => new DelegateCommand(
          DeletePSDatabaseData);

        public ICommand ProcessHandHistoriesCommand => new DelegateCommand(
          ProcessHandHistories);

        public ICommand AddWatchFolderCommand => new DelegateCommand(
          ChangeWatchFolders);

        public ICommand WhatIsThisCommand => new DelegateCommand(
            WhatIsThis);

        public ICommand AboutCommand => new DelegateCommand(
          About);

        public ICommand QuickStartCommand => new DelegateCommand(
          QuickStart);

        public ICommand PurchaseCommand => new DelegateCommand(
          Purchase);

        public ICommand ActivateCommand => new DelegateCommand(
          Activate);

        public ICommand JustMyShowdownsCommand => new DelegateCommand(
          JustMyShowdownsFunc);

        public ICommand TodayOnlyCommand => new DelegateCommand(
          TodayOnlyFunc);

        public ICommand CalculateCumulativeStatsCommand => new DelegateCommand(
            CalculateStatsFunc);

        public ICommand PlayerNameFilterCommand => new DelegateCommand(
        PlayerNameFilterChanged);

        public ICommand PokerRoomFilterCommand => new DelegateCommand(
        PokerRoomFilterChanged);

        public ICommand OptionChangedCommand => new DelegateCommand(
        OptionChangedFunc);

        // progress bar callback
        private Action<int> update_pb;
        /// <summary>
        /// Lambdas that assign the matching properties directly, so whoever calls them must already
        /// be on the UI thread.
        /// </summary>
        private Action<List<CumulativeStats>> update_cs;
        private Action<List<string>> update_player_list;

        /// <summary>
        /// Created in CheckLicense and reused by ShowTrial, Activate and CheckIfActivated, so those
        /// depend on CheckLicense having run first.
        /// </summary>
        private TurboActivate ta;

        /// <summary>
        /// isGenuine decides the scan limit, the About text and whether Activate deactivates or
        /// launches activation; _trialActive becomes true only when ShowTrial finds trial days
        /// left.
        /// </summary>
        private bool isGenuine;
        private bool _trialActive;

        /// <summary>
        /// Both values are passed to IsGenuine and to the ReVerifyNow dialog.
        /// </summary>
        private const uint DaysBetweenChecks = 90;
        private const uint GracePeriodLength = 14;

        /// <summary>
        /// The same flags go to UseTrial and TrialDaysRemaining, so both calls refer to the same
        /// kind of trial.
        /// </summary>
        private readonly TA_Flags trialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

        public ViewModel()
        {
            // One settings file under the user's roaming application data, read by
            // ReadWatchFolders and rewritten by ChangeWatchFolders.
            app_settings_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                + "\\PokerShowdown\\ps_settings.txt";
            // Dispatcher.CurrentDispatcher is the dispatcher of the constructing thread, which is
            // the UI thread when the window creates this object.
            _dispatcher = Dispatcher.CurrentDispatcher;

            CumulativeStats = new List<CumulativeStats>();
            ScanEnabled = true;
            WatchFolders = new ObservableCollection<WatchFolder>();

            update_pb = new Action<int>((int x) => Progress = x);
            update_cs = new Action<List<CumulativeStats>>((List<CumulativeStats> x) => CumulativeStats = x);
            update_player_list = new Action<List<string>>((List<string> x) => PlayerList = x);

            // The empty first entry means no room filter, because CalculateCumulativeStats skips
            // the site filter for an empty string; the other codes are compared as-is with each
            // showdown's Site.
            PokerRooms = new List<string>();
            PokerRooms.Add(string.Empty);
            PokerRooms.Add("PS");
            PokerRooms.Add("FTP");
            PokerRooms.Add("ACR_BCP");
            PokerRoomFilter = string.Empty;

            // Each Description must be one of these three strings, since CalculateCumulativeStats
            // and DisplayShowdowns branch on them and throw on anything else.
            ViewModes = new List<ViewMode>();
            ViewModes.Add(new ViewMode(0, "Per_Day"));
            ViewModes.Add(new ViewMode(1, "Per_Month"));
            ViewModes.Add(new ViewMode(2, "All_Time"));

            // The view starts in Per_Day mode.
            ViewMode = ViewModes[0];

            PlayerList = new List<string>();
            PlayerList.Add(string.Empty);            
            PlayerNameFilter = string.Empty;
            // Default options: mucked and split-pot showdowns are excluded, and the other switches
            // start off.
            TodayOnly = false;
            JustMyShowdowns = false;
            ExcludeMucked = true;
            ExcludeSplitPot = true;
            ExcludeNumberAtShowdownLessThanAtFlop = false;

            // Only objects are built here; no database check or migration runs in the constructor.
            _context = new PS_Data_SQLServerCompactContext();
            _repo = new ShowdownRepository(_context);
            _model = new Model(_repo);

            // Points the model's progress callback at UpdateProgressBar, which marshals to the UI
            // thread, so directory processing on a pool thread can report percent complete.
            _model.update_pb = new Action<int>(UpdateProgressBar);
        }

        private void InitializeDatabase(PS_Data_SQLServerCompactContext context)
        {
            // Migrations run only when the database already exists and is judged compatible with
            // the model; a missing database skips the block, and throwIfNoMetadata false stops
            // missing metadata from raising an exception.
            if (context.Database.Exists() && context.Database.CompatibleWithModel(throwIfNoMetadata: false))
            {
                //The Configuration class contains the automatic migration settings.
                DbMigrator dbMigrator = new DbMigrator(new global::PokerShowdown_WPF.Migrations.Configuration());

                // Points the migrator at the context's own connection string, using the SqlClient
                // provider name.
                dbMigrator.Configuration.TargetDatabase = 
                    new DbConnectionInfo(context.Database.Connection.ConnectionString, "System.Data.SqlClient");

                // Update applies every pending migration in order; with none pending, nothing is
                // touched.
                if (dbMigrator.GetPendingMigrations().Any())
                {
                    // There are migrations to apply
                    dbMigrator.Update();
                }
            }
        }

        public void UpdatePlayerList()
        {
            // Invoke blocks the caller until the list is rebuilt on the UI thread, so this can be
            // called from a worker thread.
            Application.Current.Dispatcher.Invoke(new Func<List<string>>(() => PlayerList = GetPlayerList()),
                    System.Windows.Threading.DispatcherPriority.Normal);            
        }

        public void UpdateProgressBar(int percentage_complete)
        {
            // thread safe, since it uses the Dispatcher
            Application.Current.Dispatcher.Invoke(new Func<int>(() => Progress = percentage_complete),
                    System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Example: showdowns for players B, A, B give the list "", "A", "B"; the leading empty
        /// entry lets the drop-down select no player filter.
        /// </summary>
        private List<string>GetPlayerList()
        {
            List<string> player_list = new List<string>();
            
            _model.getShowdownDictionary(); // force load from file if needed

            // empty one first

            player_list = new List<string>() { string.Empty };

            var arr = _model.getShowdownList()
                    .OrderBy(n => n.PlayerName)
                    .Select(n => n.PlayerName).Distinct().ToList();


            player_list.AddRange(arr);
            return player_list;
        }


        public string DetermineMyPlayerName()
        {
            // Counts showdowns per player name and takes the name with the most. Example: A with 3
            // and B with 2 gives A. An empty showdown list yields null.
            var most_common_name = _model.getShowdownList()
                .GroupBy(n => n.PlayerName)
                .Select(group => new MetricCount<string,int>(group.Key, group.Count()))
                .OrderByDescending(x => x.Count)
                .Select(n => n.Metric)
                .FirstOrDefault();

            return most_common_name;
        }

        // handler for 'just show showdowns where I am the player'
        private void JustMyShowdownsFunc(object parameter)
        {
            // On an empty database the name comes back null, which the IsNullOrEmpty checks treat
            // as no player filter.
            if (JustMyShowdowns.Value == true)
            {
                PlayerNameFilter = DetermineMyPlayerName();
            }
            else
            {
                PlayerNameFilter = string.Empty;
            }

            // Called without await, so the handler returns before the stats are rebuilt.
            CalculateCumulativeStats();
        }

        // handler for 'just show data from today'
        private void TodayOnlyFunc(object parameter)
        {
            // Today-only forces Per_Day mode, because DateFilter holds a single day in the same
            // two-digit month, day, four-digit year form that each showdown timestamp is turned
            // into, using local time.
            if (TodayOnly.Value)
            {
                DateFilter = DateTime.Now.ToString("MM-dd-yyyy");
                ViewMode = ViewModes[0];
            }
            else
            {
                DateFilter = null;
            }

            CalculateCumulativeStats();
        }

        // need to redo current calculation when something changes
        public async Task CalculateCumulativeStats()
        {
            // The mode string comes from the selected ViewMode, and null option checkboxes count
            // as off.
            CumulativeStatsOptions options = new CumulativeStatsOptions
            {
                mode = ViewMode.Description,
                exclude_mucked_cards = ExcludeMucked ?? false,
                exclude_split_pot = ExcludeSplitPot ?? false,
                exclude_more_flop_players_than_showdown = ExcludeNumberAtShowdownLessThanAtFlop ?? false
            };

            // before calculating stats - filter the set of showdowns
            List<Showdowns> filtered_showdowns = _model.getShowdownList();

            // filter by player if desired.
            if (!string.IsNullOrEmpty(PlayerNameFilter))
            {
                // Each filter narrows the previous result, and an empty filter value leaves the
                // list unchanged.
                filtered_showdowns = filtered_showdowns.Where(x => x.PlayerName == PlayerNameFilter).ToList();
            }

            // filter by site if desired.
            if (!string.IsNullOrEmpty(PokerRoomFilter))
            {
                filtered_showdowns = filtered_showdowns.Where(x => x.Site == PokerRoomFilter).ToList();
            }

            // by date if desired
            if (!string.IsNullOrEmpty(DateFilter))
            {
                // DateTime.Parse uses the current culture; a timestamp it cannot read throws
                // FormatException out of this method.
                filtered_showdowns = filtered_showdowns
                    .Where(x => DateTime.Parse(x.timestamp).ToString("MM-dd-yyyy") == DateFilter).ToList();
            }
            // When called from the UI thread, execution resumes there after the await, so the
            // property writes below stay on the UI thread.
            var cumulative_stats = await _model.CalculateCumulativeStatsAsync(filtered_showdowns, options);

            CultureInfo cult_info = new CultureInfo("en-US");

            // put in increasing order
            if (options.mode == "Per_Day")
            {
                // Per_Day and Per_Month use the default ordering of CumulativeStats.
                cumulative_stats.Sort();
            }
            else if (options.mode == "Per_Month")
            {
                cumulative_stats.Sort();
            }
            else if (options.mode == "All_Time")
            {
                // just sort it so the player with the highest # of showdowns is first
                cumulative_stats = cumulative_stats.OrderByDescending(n => n.NS).ToList<CumulativeStats>();
            }
            else
            {
                // Any other mode throws; CalculateStatsFunc, OptionChangedFunc and
                // ProcessHandHistoriesAsync catch it and show the message.
                throw new Exception("Invalid cumulative stats period");
            }

            // The totals row is worked out from the already filtered and sorted rows.
            CumulativeStats db_stats = await _model.CalculateCumulativeDBStatsAsync(cumulative_stats);

            var final_stats_list = new List<CumulativeStats>();
            // The totals row goes first, ahead of the per-period rows.
            final_stats_list.Add(db_stats);
            final_stats_list.AddRange(cumulative_stats);

            // A new list instance is assigned, because setting a dependency property to the same
            // reference would raise no change and the grid would not refresh.
            CumulativeStats = final_stats_list;

            // After we calculate everything, we also refresh the data item for showdowns.
            // hacky workaround for the issue that sometimes the Showdowns listview doesn't get
            // immediately updated.
            Showdowns = new List<Showdowns>();
        }

        
        public void ReadWatchFolders()
        {
            try
            {
                // Each line must match this whole pattern. IgnoreCase lets the True and False text
                // that ChangeWatchFolders writes for booleans read back, and lines that do not
                // match are skipped.
                Regex regex = new Regex("^<watch_folder><enable>(true|false)</enable><rescan>(.*)</rescan><path>(.*)</path></watch_folder>$", RegexOptions.IgnoreCase);

                // If the file is missing, the current WatchFolders collection is left as it is.
                if (File.Exists(app_settings_path))
                {
                    // Read the file line by line.
                    using (StreamReader file = new StreamReader(app_settings_path))
                    {
                        // Cleared only after the file opens, so the list is replaced by the file's
                        // contents.
                        this.WatchFolders.Clear();
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            MatchCollection matches = regex.Matches(line);

                            if (matches.Count > 0)
                            {
                                // Convert.ToBoolean accepts true or false in any case. The rescan
                                // group matches any text, so a value that is not a boolean throws
                                // FormatException, which is caught below; folders added before
                                // that line stay in the list.
                                bool enable = Convert.ToBoolean(matches[0].Groups[1].Value);
                                bool rescan = Convert.ToBoolean(matches[0].Groups[2].Value);
                                string path = Convert.ToString(matches[0].Groups[3].Value);
                                this.WatchFolders.Add(new WatchFolder(path, enable, rescan));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var message = string.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
                MessageBox.Show(message);
            }
        }

        private void ChangeWatchFolders(object parameter)
        {
            try
            {
                // Reloads the saved folders before the dialog opens, so the collection starts from
                // what is on disk.
                ReadWatchFolders();
                WatchFolders watch_folders = new WatchFolders();
                watch_folders.ShowDialog();

                // DialogResult is nullable, and only true rewrites the file; closing or cancelling
                // writes nothing.
                if (watch_folders.DialogResult == true)
                {
                    // write the file out - need to create the file if it doesn't exist
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(app_settings_path));
                    using (StreamWriter outputFile = new StreamWriter(app_settings_path))
                    {
                        // An empty collection writes one blank line, which the read pattern
                        // rejects, so reading it back gives no folders.
                        if (this.WatchFolders.Count == 0)
                        {
                            outputFile.WriteLine(string.Empty);
                        }

                        foreach (WatchFolder wf in this.WatchFolders)
                        {
                            // Field order and tags match the pattern in ReadWatchFolders, so the
                            // file can be read back.
                            outputFile.WriteLine(string.Format("<watch_folder><enable>{0}</enable><rescan>{1}</rescan><path>{2}</path></watch_folder>",
                                wf.Info.Enable, wf.Info.Rescan, wf.Info.Path));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var message = string.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
                MessageBox.Show(message);
            }
        }

        public void ProcessHandHistories(object parameter)
        {
            // Adapts the async method to the void handler DelegateCommand takes; the returned task
            // is not awaited, and the method's own catch handles errors inside its try.
            ProcessHandHistoriesAsync(parameter);
        }

        public async Task ProcessHandHistoriesAsync(object parameter)
        {
            var results_all_directories = new ProcessingResults();

            List<CumulativeStats> cumulative_stats = new List<CumulativeStats>();
            // Example: with 5000 showdowns stored a scan goes ahead, and with 5001 it is refused.
            // Genuine licences skip the check.
            if (!isGenuine && _model.getShowdownList().Count > FREE_VERSION_LIMITATION)
            {
                MessageBox.Show($"The trial version is limited to {FREE_VERSION_LIMITATION} showdowns.  The database " +
                    $"has {_model.getShowdownList().Count} showdowns.  The full version can be found at vendor.example");
                return;
            }

            try
            {
                Progress = 0;

                // Folders are processed one after another, in collection order, and disabled
                // folders are skipped.
                foreach (WatchFolder directory in this.WatchFolders)
                {
                    if (directory.Info.Enable == true)
                    {
                        // Task.Run with an async lambda unwraps the inner task, so results is the
                        // ProcessingResults; the work runs on a pool thread and reports progress
                        // through UpdateProgressBar.
                        ProcessingResults results = await Task.Run(() => _model.ProcessDirectoryAsync(directory.Info.Path,
                            directory.Info.Rescan));

                        // Per-folder results are merged; afterwards the rate is total games
                        // divided by total seconds, e.g. 1200 games over 60 seconds gives 20 games
                        // per second.
                        results_all_directories.AccumulateResults(results);
                    }
                }

                // the whole processing time in seconds, hours and fractions included
                results_all_directories.games_per_second = results_all_directories.total_number_games / 
                    (float)results_all_directories.processing_time.TotalSeconds;
                
                var message = $"Processing Results:\n{results_all_directories.ToString()}";

                Logger.getInstance().Log(message);

                MessageBox.Show(message);
                
                // now refresh the table
                await CalculateCumulativeStats();
                // The player list is rebuilt after the stats, so the drop-down picks up players
                // found in the new hand histories.
                UpdatePlayerList();
            }
            catch (Exception e)
            {
                var message = string.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
                MessageBox.Show(message);
            }
        }

        // called from DataGrid selected item changed event
        public void DisplayShowdowns(object obj)
        {
            // The as cast yields null both for a cleared selection and for any item that is not a
            // CumulativeStats.
            CumulativeStats stat_item = obj as CumulativeStats;

            // in this case the selection has been cleared, so don't need to do anything else.
            if (stat_item == null)
            {
                return;
            }

            // don't do anything if it's the totals row
            if (stat_item.PlayerName != "***TOTALS***")
            {
                // Null fields become empty strings, which the overload treats as no filter on that
                // field; a row without a timestamp therefore shows every date.
                string selected_player_name = stat_item.PlayerName ?? string.Empty;
                string selected_site = stat_item.Site ?? string.Empty;
                string selected_timestamp = stat_item.Timestamp ?? string.Empty;

                // Calls the private three-argument overload below.
                DisplayShowdowns(selected_player_name, selected_site, selected_timestamp);
            }
        }

        // Display the showdowns for a selected player over the filtered timespan
        // needs two args - the player, and the timestamp for which to display data
        private void DisplayShowdowns(string selected_player_name, string selected_site, string selected_timestamp)
        {
            // start from the beginning
            List<Showdowns> showdown_list = _model.getShowdownList();

            // Debug.WriteLine output appears only in builds with DEBUG defined.
            Debug.WriteLine($"Starting Number of showdowns to display {showdown_list.Count}");

            // apply the filters

            if (!string.IsNullOrEmpty(selected_player_name))
            {
                showdown_list = showdown_list.Where(p => p.PlayerName == selected_player_name).ToList();
                Debug.WriteLine($"After player filter the number of showdowns to display {showdown_list.Count}");
            }

            if (!string.IsNullOrEmpty(selected_site))
            {
                showdown_list = showdown_list.Where(p => p.Site == selected_site).ToList();
                Debug.WriteLine($"After site filter the number of showdowns to display {showdown_list.Count}");
            }

            // In All_Time mode the timestamp is ignored even when one is given.
            if (!string.IsNullOrEmpty(selected_timestamp) && ViewMode.Description != "All_Time")
            {
                if (ViewMode.Description == "Per_Month")
                {
                    // The "y" format gives the current culture's year-month pattern, and the row's
                    // Timestamp must equal that exact string for a showdown to match.
                    showdown_list = showdown_list.Where(p => DateTime.Parse(p.timestamp).ToString("y") 
                        == selected_timestamp).ToList();
                }
                else if (ViewMode.Description == "Per_Day")
                {
                    // Per_Day compares each showdown's day string with the row's Timestamp, so the
                    // two must use the same format.
                    showdown_list = showdown_list.Where(p => DateTime.Parse(p.timestamp).ToString("MM-dd-yyyy")
                        == selected_timestamp).ToList();
                }
                else
                {
                    // raise exception if empty string, etc
                    throw new Exception("Invalid mode");
                }
            }

            // most recent first
            Showdowns = showdown_list.OrderByDescending(n => DateTime.Parse(n.timestamp)).ToList<Showdowns>();

            // The list assigned above is a new instance with the newest parsed timestamp first, so
            // the bound list view refreshes.
            Debug.WriteLine($"Final Number of showdowns to display {Showdowns.Count}");
        }

        //called when a player is selected from the filter drop down menu
        public void PlayerNameFilterChanged(object obj)
        {
            CalculateCumulativeStats();
        }

        public void PokerRoomFilterChanged(object obj)
        {
            CalculateCumulativeStats();
        }

        // this is for filtering
        public void ApplyFilters(object obj)
        {
            // Rebuilds the grid from the rows already shown instead of asking the model to
            // recalculate.
            CumulativeStats stat_item = obj as CumulativeStats;

            List<CumulativeStats> player_stats;

            // the rows shown now, less the totals row that is worked out again below
            player_stats = CumulativeStats.Where(x => x.PlayerName != "***TOTALS***").ToList();

            // Showdowns stays null until something first assigns it, so the null case starts from
            // an empty list.
            List<Showdowns> my_showdowns = Showdowns?.ToList() ?? new List<Showdowns>();

            if (stat_item != null)
            {
                string selected_player_name = stat_item.PlayerName ?? string.Empty;
                string selected_site = stat_item.Site ?? string.Empty;
                string selected_timestamp = stat_item.Timestamp ?? string.Empty;

                DisplayShowdowns(selected_player_name, selected_site, selected_timestamp);
                // DisplayShowdowns has just assigned Showdowns, so it is not null here.
                my_showdowns = Showdowns.ToList();
            }

            // .Value throws if the checkbox value is null; when checked, MyPlayerName replaces any
            // player chosen in the drop-down.
            if (JustMyShowdowns.Value)
            {
                PlayerNameFilter = MyPlayerName;
            }

            if (!string.IsNullOrEmpty(PlayerNameFilter))
            {
                player_stats = player_stats.Where(x => x.PlayerName == PlayerNameFilter).ToList();
                my_showdowns = my_showdowns.Where(x => x.PlayerName == PlayerNameFilter).ToList();
            }
            if (!string.IsNullOrEmpty(PokerRoomFilter))
            {
                player_stats = player_stats.Where(x => x.Site == PokerRoomFilter).ToList();
                my_showdowns = my_showdowns.Where(x => x.Site == PokerRoomFilter).ToList();
            }

            // Both lists are put in the default ordering of their element types before publishing.
            player_stats.Sort();
            my_showdowns.Sort();

            // Uses the synchronous totals call, unlike the async one in CalculateCumulativeStats,
            // and the totals row again goes first.
            CumulativeStats db_stats = 
                _model.CalculateCumulativeDBStats(player_stats);

            List<CumulativeStats> final_stats_list = new List<CumulativeStats>();
            final_stats_list.Add(db_stats);
            final_stats_list.AddRange(player_stats);

            CumulativeStats = final_stats_list;
            Showdowns = my_showdowns;
        }

        private void WhatIsThis(object parameter)
        {
            // Opens the text file found in the current working directory through the shell, so a
            // missing file raises an exception from Process.Start.
            Process.Start( Directory.GetCurrentDirectory() + "\\what_is_this.txt");
        }

        private void About(object parameter)
        {
            string message;
            int showdown_count = _model.getShowdownList().Count;

            var DB_path_name = _context.Database.Connection.Database;

            // isGenuine is checked first, then an active trial; anything else is reported as an
            // expired trial with scanning disabled.
            if (isGenuine)
            {
                message = string.Format("PokerShowdown Version {0} (Full version)\nNumber of showdowns in database: {1}\nEmail helpdesk@vendor.example with any issues\nLogfile location: {2}\nDB location: {3}",
                    Assembly.GetExecutingAssembly().GetName().Version, showdown_count, Logger.logfile_path, DB_path_name);
            }
            else if (_trialActive)
            {
                message = string.Format("PokerShowdown Version {0} (Trial version - {1} showdown limit)\nNumber of showdowns in database: {2}\nEmail helpdesk@vendor.example with any issues\nLogfile location: {3}\nDB location: {4}",
                    Assembly.GetExecutingAssembly().GetName().Version, FREE_VERSION_LIMITATION, showdown_count, Logger.logfile_path, DB_path_name);
            }
            else
            {
                message = string.Format("PokerShowdown Version {0} (Expired trial - scan showdowns disabled)\nNumber of showdowns in database: {1}\nEmail helpdesk@vendor.example with any issues\nLogfile location: {2}\nDB location: {3}",
                    Assembly.GetExecutingAssembly().GetName().Version, showdown_count, Logger.logfile_path, DB_path_name);
            }

            MessageBox.Show(message);
        }

        private void QuickStart(object parameter)
        {
            Process.Start(Directory.GetCurrentDirectory() + "\\quick_start.txt");
        }

        public void CheckLicense()
        {
            try
            {
                // The handle is stored in ta for every later licence call in this class.
                ta = new TurboActivate(@"YOUR_TURBOACTIVATE_VERSION_GUID", null);

                IsGenuineResult gRes = ta.IsGenuine(DaysBetweenChecks, GracePeriodLength, true, false);

                // An internet error counts as genuine here, so a licensed machine that cannot
                // reach the licence service keeps full mode.
                isGenuine = gRes == IsGenuineResult.Genuine 
                                || gRes == IsGenuineResult.GenuineFeaturesChanged 
                                || gRes == IsGenuineResult.InternetError;

                WindowTitle = "PokerShowdown (Full licensed version)";

                // A product that is activated but failed the genuine check gets a re-verify
                // dialog.
                if (!isGenuine && ta.IsActivated())
                {
                    var rvn = new ReVerifyNow(ta, DaysBetweenChecks, GracePeriodLength);
                    // A true result makes the licence genuine. Otherwise, unless the dialog
                    // reports the product as no longer activated, the process exits with code 1;
                    // if it is no longer activated, execution falls through to trial mode.
                    if (rvn.ShowDialog() == true)
                    {
                        isGenuine = true;
                    }
                    else if (!rvn.noLongerActivated)
                    {
                        // exit if the user didn't choose to continue in trial
                        Environment.Exit(1);
                        return;
                    }
                }
                // else => trial
            }
            catch (TurboActivateException err)
            {
                // Any licence library failure while checking shows the message and ends the
                // process with exit code 1.
                MessageBox.Show("Failed to check if activated: " + err.Message);

                Environment.Exit(1);
                return;
            }

            // Reached when genuine, when re-verify succeeded, or when the product was found no
            // longer activated; the last case falls into the trial branch.
            ShowTrial(!isGenuine);
        }

        private void ShowTrial(bool notGenuine)
        {
            // The menu text toggles, but Activate chooses what to do from isGenuine, not from this
            // text.
            ActivateMenuItem = notGenuine ? "Activate" : "Deactivate";

            // check if it's a trial
            if (notGenuine)
            {
                // Stays 0 if UseTrial or TrialDaysRemaining throws, so a failure to start the
                // trial is handled the same as an expired one.
                uint trial_days_remaining = 0;

                try
                {
                    ta.UseTrial(trialFlags, null);
                    trial_days_remaining = ta.TrialDaysRemaining(trialFlags);
                }
                catch (TurboActivateException err)
                {
                    MessageBox.Show("Failed to start the trial: " + err.Message);
                }

                // if trial has expired - don't let them use it
                if (trial_days_remaining == 0)
                {
                    // With no days left, the trial flag is cleared and scanning is turned off
                    // through ScanEnabled.
                    _trialActive = false;
                    // show an expired message on the title bar, disable scanning
                    DisableAppFeatures();
                }
                else
                {
                    _trialActive = true;
                    // During an active trial the model receives the showdown limit as HHLimit.
                    _model.HHLimit = FREE_VERSION_LIMITATION;


                    // Give the trial days left
                    WindowTitle = string.Format("PokerShowdown (Trial version - {0} days remaining - {1} showdown limit )",
                        trial_days_remaining, FREE_VERSION_LIMITATION);
                }
            }
        }

        /// <summary>
        /// Only the title and ScanEnabled change here; HHLimit is left as it was.
        /// </summary>
        private void DisableAppFeatures()
        {
            WindowTitle = $"PokerShowdown (Trial version - 0 days remaining (expired) - Hand history scanning disabled )";
            ScanEnabled = false;
        }

        // 0 = no limit
        private void ReEnableAppFeatures()
        {
            // Called only after CheckIfActivated confirms activation, so the limit, the title and
            // scanning are all restored together.
            _model.HHLimit = 0;
            WindowTitle = $"PokerShowdown (Full licensed version)";
            ScanEnabled = true;

        }

        private void Purchase(object parameter)
        {
            Process.Start("http://www.vendor.example/payment.php");
        }

        private void Activate(object parameter)
        {
            if (isGenuine)
            {
                // we want to deactivate
                try
                {
                    // When deactivation throws, the return below keeps the current genuine state
                    // unchanged.
                    ta.Deactivate(false);
                }
                catch (TurboActivateException err)
                {
                    MessageBox.Show("Failed to deactivate: " + err.Message);
                    return;
                }

                // After deactivation, ShowTrial starts or resumes the trial, which either sets the
                // showdown limit or disables scanning.
                isGenuine = false;
                ShowTrial(true);

            }
            else
            {
                // Activation happens in a separate executable from the working directory, and its
                // result is checked only after that process exits.
                var p = new Process();
                p.StartInfo.FileName = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), @"TurboActivate.exe");

                // Exited is raised only when EnableRaisingEvents is true, so it is set before
                // subscribing and starting.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(p_Exited);
                p.Start();
            }
        }

        void p_Exited(object sender, EventArgs e)
        {
            var p = (Process)sender;

            // unsubscribe so we can clean up garbage collection
            p.Exited -= new EventHandler(p_Exited);

            // Exited is raised on a pool thread, so CheckIfActivated runs through the UI
            // dispatcher, since it writes dependency properties and may show message boxes.
            _dispatcher.Invoke(new IsActivatedDelegate(CheckIfActivated));
        }

        /// <summary>
        /// Delegate type used to pass CheckIfActivated to Dispatcher.Invoke.
        /// </summary>
        private delegate void IsActivatedDelegate();

        private void CheckIfActivated()
        {
            bool activated = false;

            try
            {
                // If the check throws, the message is shown and nothing else changes.
                activated = ta.IsActivated();
            }
            catch (TurboActivateException downloadErr)
            {
                MessageBox.Show("Failed to check if activated: " + downloadErr.Message);
                return;
            }

            // If activation did not succeed, the current trial or expired state is kept as it is.
            if (activated == true)
            {
                isGenuine = true;
                ReEnableAppFeatures();
                ShowTrial(false);
            }
        }

        // need to dynamically calculate stats when key options are changed like exclude split pot.
        private async void OptionChangedFunc(object parameter)
        {
            // As an async void handler it catches everything here; an exception escaping it would
            // be raised on the dispatcher instead.
            try
            {
                // set options, 
                var options = new CumulativeStatsOptions
                {
                    exclude_mucked_cards = ExcludeMucked ?? false,
                    exclude_split_pot = ExcludeSplitPot ?? false,
                    exclude_more_flop_players_than_showdown = ExcludeNumberAtShowdownLessThanAtFlop ?? false
                };

                // Every showdown in the model's dictionary is re-marked with the new exclusion
                // options before the stats are rebuilt from it.
                foreach (KeyValuePair<string, Showdowns> showdown in _model.getShowdownDictionary())
                {
                    _model.DetermineIfShowdownExcluded(showdown.Value, options);
                }

                // then recalculate stats
                await CalculateCumulativeStats();
            }
            catch (Exception e)
            {
                var message = string.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
                MessageBox.Show(message);
            }
        }

        private async void CalculateStatsFunc(object parameter)
        {
            try
            {
                // Awaited inside the try, so a bad mode or a parse failure during the rebuild is
                // logged and shown instead of being lost.
                await CalculateCumulativeStats();
            }
            catch (Exception e)
            {
                var message = string.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
                MessageBox.Show(message);
            }
        }

        // call DB delete function and then recalculate stats                
        private void DeletePSDatabaseData(object parameter)
        {
            // Data is deleted first, so the recalculation that follows, which is not awaited,
            // shows the emptied data.
            _model.DeletePSDatabaseData();
            CalculateCumulativeStats();
        }

        // synchronous, since the ListView control calls it with a synchronous call.
        public void GetHandHistorySync(Showdowns s)
        {
            // Runs on the caller's thread and blocks until the model returns the text.
            string h = _model.getHandHistory(s);

            // A null or empty result shows a fixed message instead of leaving the text blank.
            if (String.IsNullOrEmpty(h))
            {
                h = "Hand history not found";
            }

            HandHistory = h;

        }
    }
}
