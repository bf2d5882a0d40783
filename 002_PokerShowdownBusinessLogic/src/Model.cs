/*
 * Turns poker hand-history files or streams into per-player showdown rows and per-game
 * hand-history rows, reconciles them with a repository, and aggregates stored showdowns into
 * cumulative statistics. ProcessDirectoryAsync and ProcessFilesAsync run ProcessFile on one task
 * per file. ProcessFile hands the input, with this Model, to the first site processor that accepts
 * it and converts the parsed games through createShowdown and createHandHistory;
 * ProcessDirectoryAsync then splits the rows into inserts and updates and saves once. The public
 * game helpers, from ProcessCall to CountAllinPlayers, change a Game's players in place and read
 * fields that other helpers set (went_to_showdown, processable, rounds, good_bet and bad_bet,
 * available_pot), so those fields must be set before the methods that read them.
 * CalculateCumulativeStats groups showdowns by site, player and period into CumulativeStats, and
 * CalculateCumulativeDBStats folds those groups into one totals row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Reflection;

using PokerEvalStandard;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Holds the lookup tables and the counters shared by the game-processing steps, plus a
    /// repository through which showdowns and hand histories are read and saved. Each site
    /// processor it creates receives this same instance, so all file tasks it starts share its
    /// counters and lock.
    /// </summary>
    public class Model
    {
        const int TOURNAMENT = 0;
        const int RING = 1;

        const int PREFLOP = 0;
        const int FLOP = 1;
        const int TURN = 2;
        const int RIVER = 3;
        const int STANDARD = 4;

        const int POKERTRACKER_V2 = 0;
        const int POKERTRACKER_V3 = 1;

        /// <summary>
        /// Must equal the length of m_confidenceLookup, which has 35 entries. The last index, 34,
        /// is where large confidence ratios are clamped in CalculateCumulativeStats.
        /// </summary>
        const int CONFIDENCE_TABLE_LOOKUP_SIZE = 35;

        const int MAX_PLAYERS = 10;
        const int MAX_CARDS_PER_SHOWDOWN = 25;

        const int BUFFER_SIZE = 80;
        const int CHARACTERS_PER_CARD = 3;
        const int NUMBER_CARDS_PER_GAME = 5;
        const int SQL_COMMAND_BUFFER_SIZE = 8192;

        const int MY_PS_PLAYER_ID = 22;
        const int MY_FTP_PLAYER_ID = 128426;
        const int MY_UB_PLAYER_ID = 139618;

        const float EXPECTED_PREMIUM_HAND_RATIO = 0.049773756f;
        const float EXPECTED_PREMIUM_HAND_VARIANCE = 0.04729633f;

        const int NUMBER_OF_ACTIONS_PER_GAME = 5;
        const int NUMBER_CHARACTERS_IN_ID = 7;
        const int MAX_NUMBER_OF_PLAYER_IDS = 5;
        const int NUMBER_OF_SEATS_AT_TABLE = 10;
        const int TOTAL_STATS_INDEX = 4;

        const int MAX_REGEXP_MATCHES = 10;
        const int POKERSTARS = 100;
        const int FULLTILT = 300;

        /// <summary>
        /// Optional progress callback that takes a whole percentage from 0 to 99.
        /// ProcessDirectoryAsync calls it from task continuations, which run on thread-pool
        /// threads, while holding lock_object, and only when the value changes. A completed phase
        /// reports 0 rather than 100.
        /// </summary>
        public Action<int> update_pb = null;

        /// <summary>
        /// Weights for the luck factors LF1 to LF4 combined in CalculateCumulativeStats. LF is the
        /// weighted mean of only the factors that could be computed. The three equal weights make
        /// it a plain average of LF1 to LF3, and LF4, with weight 0, adds nothing to the sum or to
        /// the divisor.
        /// </summary>
        const float LF1_WEIGHT = 33.333333f;
        const float LF2_WEIGHT = 33.333333f;
        const float LF3_WEIGHT = 33.333333f;
        const float LF4_WEIGHT = 0f;

        public const bool READ_ODDS_FROM_FILE = true;

        /// <summary>
        /// Equity pivot, in percent, for bad-beat and suckout weights. A bad-beat victim's odds
        /// weight is its equity minus this value, and a suckout's weight is this value minus its
        /// equity; both are raised to at least 1.
        /// </summary>
        const float BAD_BEAT_PERCENTAGE_LIMIT = 50;

        /// <summary>
        /// Slack for float chip amounts. ProcessCall accepts a call up to this much above the
        /// amount owed, and stacks smaller than this in absolute value are treated as empty and
        /// all-in.
        /// </summary>
        public const float TOLERANCE = 0.01f;

        const string ERROR_NO_PT_DATABASE = "First a PT database must be added/processed\n";

        /// <summary>
        /// Head-up odds keyed by the four hole cards of two players as one space-separated string,
        /// filled by ReadOddsLookup. Because it is static, all Model instances share it and each
        /// constructor refills it.
        /// </summary>
        static public Dictionary<string, ProbabilitiesHU> prob_lookup = new Dictionary<string, ProbabilitiesHU>();
        /// <summary>
        /// Counts of odds-table hits and misses in EvaluatePlayerOdds. They are raised with
        /// Interlocked because file tasks run concurrently on one instance. They accumulate for the
        /// instance's whole lifetime and are copied into each run's results.
        /// </summary>
        public int cache_hits = 0;
        public int cache_misses = 0;

        public static object locker;

        List<int> errors_game_ids = new List<int>();

        public IShowdownRepository _repo { get; set; }
        public int HHLimit { get; set; }
        
        public int dummy_var = 0;

        /// <summary>
        /// Serialises the continuations in ProcessDirectoryAsync that merge per-file results into
        /// one ProcessingResults and compare progress percentages.
        /// </summary>
        private object lock_object = new object();

        /// <summary>
        /// Indexed by ten times the confidence ratio computed in CalculateCumulativeStats; a ratio
        /// of 1.0 gives index 10, value 0.1587. Values fall from 0.5 as the index grows. The caller
        /// averages two doubled entries and multiplies by 100.
        /// </summary>
        private readonly float[] m_confidenceLookup = new float[]
        {
            0.5f, 0.4602f, 0.4207f, 0.3821f, 0.3446f, 0.3085f, 0.2743f, 0.242f, 0.2119f, 0.1841f,
            0.1587f, 0.1357f, 0.1151f, 0.0968f, 0.0808f, 0.0668f, 0.0548f, 0.0446f, 0.0359f, 0.0287f,
            0.0228f, 0.0179f, 0.0139f, 0.0107f, 0.0082f, 0.0062f, 0.0047f, 0.0035f, 0.0026f, 0.0019f,
            0.0013f, 0.001f, 0.0007f, 0.0005f, 0.0003f
        };

        /// <summary>
        /// Card text by code. Index 0 holds the placeholder "xx", and indexes 1 to 52 run from 2h
        /// to As, rank by rank in suit order h, d, c, s. These match the byte codes in
        /// reverse_hand_lookup, so "2h" is 1 and "As" is 52.
        /// </summary>
        private readonly string[] m_handLookup = new string[]
        {
            "xx",
            "2h", "2d", "2c", "2s", "3h", "3d", "3c", "3s", "4h", "4d", "4c", "4s",
            "5h", "5d", "5c", "5s", "6h", "6d", "6c", "6s", "7h", "7d", "7c", "7s",
            "8h", "8d", "8c", "8s", "9h", "9d", "9c", "9s", "Th", "Td", "Tc", "Ts",
            "Jh", "Jd", "Jc", "Js", "Qh", "Qd", "Qc", "Qs", "Kh", "Kd", "Kc", "Ks",
            "Ah", "Ad", "Ac", "As"
        };

        /// <summary>
        /// Inverse of m_handLookup: maps card text to its code from 1 to 52. Indexing with any
        /// other string, such as "xx", throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, byte> reverse_hand_lookup = new Dictionary<string, byte>()
        {
            { "As", 52 }, { "Ac", 51 }, { "Ad", 50 }, { "Ah", 49 },
            { "Ks", 48 }, { "Kc", 47 }, { "Kd", 46 }, { "Kh", 45 },
            { "Qs", 44 }, { "Qc", 43 }, { "Qd", 42 }, { "Qh", 41 },
            { "Js", 40 }, { "Jc", 39 }, { "Jd", 38 }, { "Jh", 37 },
            { "Ts", 36 }, { "Tc", 35 }, { "Td", 34 }, { "Th", 33 },
            { "9s", 32 }, { "9c", 31 }, { "9d", 30 }, { "9h", 29 },
            { "8s", 28 }, { "8c", 27 }, { "8d", 26 }, { "8h", 25 },
            { "7s", 24 }, { "7c", 23 }, { "7d", 22 }, { "7h", 21 },
            { "6s", 20 }, { "6c", 19 }, { "6d", 18 }, { "6h", 17 },
            { "5s", 16 }, { "5c", 15 }, { "5d", 14 }, { "5h", 13 },
            { "4s", 12 }, { "4c", 11 }, { "4d", 10 }, { "4h", 9 },
            { "3s", 8 }, { "3c", 7 }, { "3d", 6 }, { "3h", 5 },
            { "2s", 4 }, { "2c", 3 }, { "2d", 2 }, { "2h", 1 }
        };

        /// <summary>
        /// Rank of each two-character card, from 2 to 14 with the ace high; isStraight also adds a
        /// second rank of 1 for each ace. Only these 52 keys exist, so the hand helpers skip null
        /// or empty entries but throw on any other unknown text.
        /// </summary>
        private readonly Dictionary<string, int> card_rank = new Dictionary<string, int>()
        {
            { "As", 14 }, { "Ac", 14 }, { "Ad", 14 }, { "Ah", 14 },
            { "Ks", 13 }, { "Kc", 13 }, { "Kd", 13 }, { "Kh", 13 },
            { "Qs", 12 }, { "Qc", 12 }, { "Qd", 12 }, { "Qh", 12 },
            { "Js", 11 }, { "Jc", 11 }, { "Jd", 11 }, { "Jh", 11 },
            { "Ts", 10 }, { "Tc", 10 }, { "Td", 10 }, { "Th", 10 },
            { "9s", 9 }, { "9c", 9 }, { "9d", 9 }, { "9h", 9 },
            { "8s", 8 }, { "8c", 8 }, { "8d", 8 }, { "8h", 8 },
            { "7s", 7 }, { "7c", 7 }, { "7d", 7 }, { "7h", 7 },
            { "6s", 6 }, { "6c", 6 }, { "6d", 6 }, { "6h", 6 },
            { "5s", 5 }, { "5c", 5 }, { "5d", 5 }, { "5h", 5 },
            { "4s", 4 }, { "4c", 4 }, { "4d", 4 }, { "4h", 4 },
            { "3s", 3 }, { "3c", 3 }, { "3d", 3 }, { "3h", 3 },
            { "2s", 2 }, { "2c", 2 }, { "2d", 2 }, { "2h", 2 }
        };

        /// <summary>
        /// Suit index of each card: h is 0, d is 1, c is 2 and s is 3. isFlush counts cards per
        /// index.
        /// </summary>
        private readonly Dictionary<string, int> card_suit = new Dictionary<string, int>()
        {
            { "As", 3 }, { "Ac", 2 }, { "Ad", 1 }, { "Ah", 0 },
            { "Ks", 3 }, { "Kc", 2 }, { "Kd", 1 }, { "Kh", 0 },
            { "Qs", 3 }, { "Qc", 2 }, { "Qd", 1 }, { "Qh", 0 },
            { "Js", 3 }, { "Jc", 2 }, { "Jd", 1 }, { "Jh", 0 },
            { "Ts", 3 }, { "Tc", 2 }, { "Td", 1 }, { "Th", 0 },
            { "9s", 3 }, { "9c", 2 }, { "9d", 1 }, { "9h", 0 },
            { "8s", 3 }, { "8c", 2 }, { "8d", 1 }, { "8h", 0 },
            { "7s", 3 }, { "7c", 2 }, { "7d", 1 }, { "7h", 0 },
            { "6s", 3 }, { "6c", 2 }, { "6d", 1 }, { "6h", 0 },
            { "5s", 3 }, { "5c", 2 }, { "5d", 1 }, { "5h", 0 },
            { "4s", 3 }, { "4c", 2 }, { "4d", 1 }, { "4h", 0 },
            { "3s", 3 }, { "3c", 2 }, { "3d", 1 }, { "3h", 0 },
            { "2s", 3 }, { "2c", 2 }, { "2d", 1 }, { "2h", 0 }
        };

        private delegate void my_delegate(string msg);

        /// <summary>
        /// Loads the embedded odds table before the instance is used. A load failure is logged and
        /// swallowed, so construction still completes. With an empty table, every head-up lookup in
        /// EvaluatePlayerOdds falls through to the evaluator.
        /// </summary>
        public Model(IShowdownRepository repo)
        {
            _repo = repo;

            try
            {
                ReadOddsLookup();
            }
            catch (Exception e)
            {
                String error_string = String.Format("Exception: {0}", e.Message);
                Logger.getInstance().Log(error_string);
            }
        }

        /// <summary>
        /// Parses every *.txt file in the directory, and its subdirectories when rescan is true, on
        /// one task per file. It then reconciles the collected showdowns and hand histories with
        /// the repository and commits them with one SaveChanges. The method contains no await, so
        /// it blocks its caller throughout and returns an already completed task. Exceptions are
        /// logged, not thrown, and whatever was accumulated so far is returned; the timing and
        /// cache fields are filled only when no exception escaped.
        /// </summary>
        public async Task<ProcessingResults> ProcessDirectoryAsync(string directory, bool rescan)
        {
            var stopWatch = new Stopwatch();
            
            int number_files = 0;
            ProcessingResults results_current_directory = new ProcessingResults();
            try
            {

                stopWatch.Start();

                String msg = String.Format("Processing Directory: {0}\n", directory);
                Logger.getInstance().Log(msg);

                // Materialised once, so the count and the per-index lookups in the loop below see
                // the same snapshot of paths.
                IEnumerable<string> files = Directory.EnumerateFiles(directory, "*.txt",
                   rescan == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
                number_files = files.Count();
                results_current_directory.total_number_files = number_files;

                String buffer_string = String.Format("Found {0} files in {1}\n", number_files, directory);
                Logger.getInstance().Log(buffer_string);

                if (number_files > 0)
                {
                    int previous_percentage_complete = 0;

                    var last_file = new DirectoryInfo(directory)
                                    .GetFiles("*.txt", rescan == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                                    .OrderBy(f => f.LastWriteTime)
                                    .ToList()
                                    .Last().Name;

                    buffer_string = String.Format("Processing {0} files in {1}\n", number_files, directory);
                    Logger.getInstance().Log(buffer_string);

                    // Two parallel arrays: the file tasks, and the continuations that merge their
                    // results. Keeping both lets the method wait for all merging before any
                    // database work starts.
                    Task<ProcessingResults>[] tasks = new Task<ProcessingResults>[number_files];
                    Task[] continuations = new Task[number_files];

                    for (int i = 0; i < number_files; i++)
                    {
                        // Declared inside the loop so each lambda captures its own path; capturing
                        // i instead would read the loop's final value.
                        String file = files.ToList()[i];

                        msg = String.Format("Processing File: {0}\n", file);
                        Logger.getInstance().Log(msg);

                        // Created cold and started only after its continuation is attached.
                        var task = new Task<ProcessingResults>(() => { return ProcessFile(file); });
                        tasks[i] = task;

                        // Runs after each file task. ProcessFile catches its own exceptions, so
                        // Result holds that file's results, including any logged exception
                        // messages.
                        continuations[i] = task.ContinueWith((atecedent) =>
                        {
                            // Continuations for different files can run at once, and
                            // AccumulateResults and the progress variables are shared, so both are
                            // done under one lock.
                            lock (lock_object)
                            {
                                ProcessingResults current_results = atecedent.Result;
                                results_current_directory.AccumulateResults(current_results);

                                if (update_pb != null)
                                {
                                    // Integer percentage of files merged so far. With 8 files, the
                                    // third merge gives 3 * 100 / 8 = 37.
                                    int percentage_complete = results_current_directory.number_files_processed * 100 / results_current_directory.total_number_files;
                                    // A value of 100 is reported as 0, so the final callback of a
                                    // phase resets the bar to empty.
                                    if (percentage_complete >= 100)
                                    {
                                        percentage_complete = 0;
                                    }

                                    // Only changes are reported, which limits this phase to at
                                    // most one callback per percentage point.
                                    if (percentage_complete != previous_percentage_complete)
                                    {
                                        update_pb(percentage_complete);
                                        previous_percentage_complete = percentage_complete;
                                    }
                                }
                            }
                        });

                        task.Start();
                    }

                    // Database work starts only after every file task, and the continuation that
                    // adds its results, has finished, so the accumulated lists are complete.
                    Task.WaitAll(tasks);
                    Task.WaitAll(continuations);

                    msg = String.Format("All file processed, reading existing records from database\n");
                    Logger.getInstance().Log(msg);
                    int update_pb_count = 0;
                    int previous_db_percentage_complete = 0;

                    // AsEnumerable pulls every stored showdown into memory, then keeps the ones
                    // ShowdownsComparer matches with any newly parsed showdown.
                    var db_show = _repo.Showdowns.AsEnumerable().Where(x => results_current_directory.Showdowns.Contains(x, new ShowdownsComparer())).ToList();
                    // Parsed showdowns with no stored match become inserts. Except returns
                    // distinct elements, so a showdown parsed from two files is inserted once.
                    var diff_show = results_current_directory.Showdowns.Except(db_show, new ShowdownsComparer()).ToList();
                    // Parsed showdowns that already exist in storage; each is compared with its
                    // stored row below.
                    var intersection_show = results_current_directory.Showdowns.Intersect(db_show, new ShowdownsComparer()).ToList();

                    _repo.AddRange(diff_show);
                    results_current_directory.number_showdown_inserts += diff_show.Count;

                    foreach (Showdowns s in intersection_show)
                    {
                        update_pb_count++;
                        // Single needs exactly one stored row with this Site, GameId and
                        // PlayerName. A missing or duplicated key throws into the catch below, and
                        // SaveChanges is then never reached for any row.
                        Showdowns db_showdown = db_show.Where(x => x.Site == s.Site && x.GameId == s.GameId && x.PlayerName == s.PlayerName).Single();

                        // Gives the parsed object the stored row's Id before the comparison, so
                        // both carry the same key.
                        s.Id = db_showdown.Id;

                        // On a difference, DeepCopyFrom writes the new values into the object read
                        // from the repository, and the SaveChanges below persists the whole batch.
                        // Rows that are equal are left untouched.
                        if (!s.Equals(db_showdown))
                        {
                            results_current_directory.number_showdown_updates++;

                            // Set before the copy, so the stored object receives the new timestamp
                            // as well.
                            s.LastModified = DateTime.Now;

                            msg = String.Format("Showdown ID {0} to be updated because of {1}, existing EXWP {2}, new EXWP {3}\r\n",
                                s.Id, s.UpdateReason, db_showdown.ExWp, s.ExWp);
                            Logger.getInstance().Log(msg);

                            db_showdown.DeepCopyFrom(s);
                        }

                        // A second progress phase over the matched showdowns, with its own counter
                        // so it starts again from 0.
                        if (update_pb != null && intersection_show.Count > 0)
                        {
                            int percentage_complete = update_pb_count * 100 / intersection_show.Count;
                            if (percentage_complete >= 100)
                            {
                                percentage_complete = 0;
                            }

                            if (percentage_complete != previous_db_percentage_complete)
                            {
                                update_pb(percentage_complete);
                                previous_db_percentage_complete = percentage_complete;
                            }
                        }
                    }

                    // Reset so the hand-history phase also reports from 0.
                    update_pb_count = 0;
                    previous_db_percentage_complete = 0;

                    // Same insert/update split for hand histories, this time using
                    // HandhistoriesComparer.
                    var db_hh = _repo.HandHistories.AsEnumerable().Where(x => results_current_directory.HandHistories.Contains(x, new HandhistoriesComparer())).ToList();
                    var diff_hh = results_current_directory.HandHistories.Except(db_hh, new HandhistoriesComparer()).ToList();
                    var intersection_hh = results_current_directory.HandHistories.Intersect(db_hh, new HandhistoriesComparer()).ToList();

                    _repo.AddRange(diff_hh);
                    results_current_directory.number_hand_history_inserts += diff_hh.Count;

                    foreach (Handhistories new_hh in intersection_hh)
                    {
                        update_pb_count++;

                        // Matched by GameId and Site; as with showdowns, Single needs exactly one
                        // stored row.
                        Handhistories db_hand_history = db_hh.Where(x => x.GameId == new_hh.GameId && x.Site == new_hh.Site).Single();
                        new_hh.Id = db_hand_history.Id;

                        if (!new_hh.Equals(db_hand_history))
                        {
                            msg = String.Format("Hand history for game ID {0} and site {1} updated\r\n", new_hh.GameId, new_hh.Site);
                            Logger.getInstance().Log(msg);
                            results_current_directory.number_hand_history_updates++;
                            db_hand_history.DeepCopyFrom(new_hh);
                        }

                        if (update_pb != null && intersection_hh.Count > 0)
                        {
                            int percentage_complete = update_pb_count * 100 / intersection_hh.Count;
                            if (percentage_complete >= 100)
                            {
                                percentage_complete = 0;
                            }

                            if (percentage_complete != previous_db_percentage_complete)
                            {
                                update_pb(percentage_complete);
                                previous_db_percentage_complete = percentage_complete;
                            }
                        }
                    }

                    msg = String.Format("Saving inserts and/or updates to database\n");
                    Logger.getInstance().Log(msg);

                    // One save for every insert and update from all files, reached only if no
                    // earlier step threw.
                    _repo.SaveChanges();

                    msg = String.Format("Database operations complete\n");
                    Logger.getInstance().Log(msg);
                }

                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                results_current_directory.processing_time = ts;
                // Games per second over the whole run, database work included.
                results_current_directory.games_per_second = results_current_directory.total_number_games / (float)ts.TotalSeconds;
                results_current_directory.cache_hits = cache_hits;
                results_current_directory.cache_misses = cache_misses;
                // Uses this instance's cumulative counters, not just this run's. With no lookups
                // at all, both counters are 0 and the float division gives NaN.
                results_current_directory.cache_hit_percentage = (float)cache_hits * 100 / ((float)cache_hits + cache_misses);
            }
            catch (AggregateException ex)
            {
                // Flatten unwraps nested AggregateExceptions so each underlying message gets its
                // own log line.
                foreach (var inner in ex.Flatten().InnerExceptions)
                {
                    String error_message = String.Format("Exception: {0}\n", inner.Message);
                    Logger.getInstance().Log(error_message);
                }
            }
            catch (Exception e)
            {
                String error_message = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(error_message);
            }
            // Returned even after an exception, carrying whatever counts were merged so far.
            return results_current_directory;
        }


        /// <summary>
        /// Process hand history files.  This function determines the site of each hand history file and processes it.
        /// </summary>
        public void ProcessFilesAsync(List<string> files, ProcessingResults total_results)
        {
            // Parses the given files on one Task.Run each and merges their results into
            // total_results in list order; nothing is written to the repository here. Errors are
            // logged rather than thrown.
            var stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                total_results.total_number_files = 0;

                int number_files = files.Count();

                List<Game> games = new List<Game>();
                Dictionary<string, Showdowns> showdown_dictionary = new Dictionary<string, Showdowns>();
                Dictionary<string, Showdowns> showdowns_to_be_inserted = new Dictionary<string, Showdowns>();

                if (number_files > 0)
                {
                    String error_string = String.Format("Create {0} threads to process {0} files\r\n", number_files);
                    Logger.getInstance().Log(error_string);

                    Task<ProcessingResults>[] tasks = new Task<ProcessingResults>[number_files];

                    ProcessingResults[] results = new ProcessingResults[number_files];

                    for (int i = 0; i < number_files; i++)
                    {
                        String file = files.ToList()[i];

                        error_string = String.Format("Processing File: {0}\n", file);
                        Logger.getInstance().Log(error_string);

                        // file is declared per iteration, so each task gets its own path.
                        tasks[i] = Task.Run(() => ProcessFile(file));
                    }

                    try
                    {
                        // If any task ended with an exception, WaitAll throws before the merge
                        // loop and no file's results are added.
                        Task.WaitAll(tasks);
                        foreach (Task<ProcessingResults> task in tasks)
                        {
                            // Merged on this thread after every task has finished, so no lock is
                            // needed, unlike the continuation path in ProcessDirectoryAsync.
                            total_results.AccumulateResults(task.Result);
                        }
                    }
                    catch (AggregateException ex)
                    {
                        foreach (var inner in ex.Flatten().InnerExceptions)
                        {
                            String error_message = String.Format("Exception: {0}\n", inner.Message);
                            Logger.getInstance().Log(error_message);
                        }
                    }
                }

                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                total_results.processing_time = ts;
                // Same rate and cache fields as in ProcessDirectoryAsync, taken from this
                // instance's running counters.
                total_results.games_per_second = total_results.total_number_games / (float)ts.TotalSeconds;
                total_results.cache_hits = cache_hits;
                total_results.cache_misses = cache_misses;
                total_results.cache_hit_percentage = (float)cache_hits * 100 / ((float)cache_hits + cache_misses);
            }
            catch (Exception e)
            {
                String error_message = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(error_message);
            }
        }

        /// <summary>
        /// Parses one hand-history file into games, using the first site processor whose
        /// isHandHistory accepts it, checked in PS, ACR, FTP order. Each game becomes one Showdowns
        /// per processable player plus one Handhistories, and these stay in memory for the caller
        /// to reconcile with the repository. Any failure, including an unsupported format, is
        /// logged and added to exceptions, and the file is then not counted in
        /// number_files_processed.
        /// </summary>
        public ProcessingResults ProcessFile(String full_path_filename)
        {
            List<Game> games = new List<Game>();
            ProcessingResults current_file_results = new ProcessingResults();

            HandHistoryProcessorPS processorPS = new HandHistoryProcessorPS(this);
            HandHistoryProcessorACR processorACR = new HandHistoryProcessorACR(this);
            HandHistoryProcessorFTP processorFTP = new HandHistoryProcessorFTP(this);

            List<Game> game_list = new List<Game>();
            Dictionary<string, Showdowns> showdown_dictionary = new Dictionary<string, Showdowns>();
            Dictionary<string, Showdowns> showdowns_to_be_inserted = new Dictionary<string, Showdowns>();
            
            try
            {
                // Only one processor handles a file; a format accepted by several goes to the
                // earliest one in this chain.
                if (processorPS.isHandHistory(full_path_filename))
                {
                    processorPS.processFile(full_path_filename, games, current_file_results);
                }
                else if (processorACR.isHandHistory(full_path_filename))
                {
                    processorACR.processFile(full_path_filename, games, current_file_results);
                }
                else if (processorFTP.isHandHistory(full_path_filename))
                {
                    processorFTP.processFile(full_path_filename, games, current_file_results);
                }
                else
                {
                    string error_string = String.Format("Not a hand history of a supported site\nFile: {0}", full_path_filename);
                    throw new Exception(error_string);
                }

                game_list.AddRange(games); // assemble the games into a list as one file may contain multiple games
                // Counted only after a processor has succeeded.
                current_file_results.number_files_processed++;

                Dictionary<string, Game> current_games = new Dictionary<string, Game>();
                Dictionary<string, Game> game_dictionary = new Dictionary<string, Game>();

                foreach (Game current_game in games)
                {
                    foreach (KeyValuePair<string, Player> player_item in current_game.players)
                    {
                        Player current_player = player_item.Value;

                        // Players whose cards were not fully known at showdown get no showdown
                        // row, but every game still gets a hand-history row.
                        if (current_player.processable)
                        {
                            Showdowns current_showdown = createShowdown(current_game, current_player);
                            current_file_results.Showdowns.Add(current_showdown);
                        }
                    }

                    Handhistories current_hh = createHandHistory(current_game);
                    current_file_results.HandHistories.Add(current_hh);
                }

                if (HHLimit != 0 &&
                    showdown_dictionary.Count > HHLimit)
                {
                    string.Format("Number of showdowns limited to {0}.  The database has {1} showdowns.  This run attempted to insert {2} showdowns", HHLimit,
                        _repo.Showdowns.ToList().Count, showdown_dictionary.Count);
                    return current_file_results;
                }
            }
            catch (Exception e)
            {
                string error_message = String.Format("Exception caught in Model::ProcessHandHistoriesAsync\nFile {0}\nException: {1}\nStack trace {2}\n\n",
                    full_path_filename, e.Message, e.StackTrace);
                Logger.getInstance().Log(error_message);
                // Kept in the returned results so callers can report failures per file.
                current_file_results.exceptions.Add(error_message);
            }

            return current_file_results;
        }

        /// <summary>
        /// Like ProcessFile, but for a single stream, and it writes to the repository itself. Each
        /// parsed showdown and hand history is looked up by its key and then inserted, updated or,
        /// when the key is duplicated in storage, only logged. Changes are saved once at the end;
        /// an exception skips the save and is recorded in the results.
        /// </summary>
        public ProcessingResults ProcessStream(Stream stream)
        {
            List<Game> games = new List<Game>();
            ProcessingResults current_file_results = new ProcessingResults();
            HandHistoryProcessorPS processorPS = new HandHistoryProcessorPS(this);
            HandHistoryProcessorACR processorACR = new HandHistoryProcessorACR(this);
            HandHistoryProcessorFTP processorFTP = new HandHistoryProcessorFTP(this);

            List<Game> game_list = new List<Game>();
            Dictionary<string, Showdowns> showdown_dictionary = new Dictionary<string, Showdowns>();
            Dictionary<string, Showdowns> showdowns_to_be_inserted = new Dictionary<string, Showdowns>();

            try
            {
                if (processorPS.isHandHistory(stream))
                {
                    // Moves the stream back to its start so the PS processor reads it from the
                    // beginning, wherever the check left it.
                    stream.Position = 0;
                    processorPS.processStream(stream, games, current_file_results);
                }
                else if (processorACR.isHandHistory(stream))
                {
                    processorACR.processStream(stream, games, current_file_results);
                }
                else if (processorFTP.isHandHistory(stream))
                {
                    processorFTP.processStream(stream, games, current_file_results);
                }
                else
                {
                    string error_string = String.Format("Not a hand history of a supported site\n");
                    throw new Exception(error_string);
                }

                game_list.AddRange(games); // assemble the games into a list as one file may contain multiple games
                current_file_results.number_files_processed++;

                Dictionary<string, Game> current_games = new Dictionary<string, Game>();
                Dictionary<string, Game> game_dictionary = new Dictionary<string, Game>();

                foreach (Game game in games)
                {
                    foreach (KeyValuePair<string, Player> player_item in game.players)
                    {
                        Player player = player_item.Value;

                        if (player.processable)
                        {
                            Showdowns s = createShowdown(game, player);

                            // Keyed by Site, GameId and PlayerName, the same fields
                            // ProcessDirectoryAsync uses to pair rows. The query runs again for
                            // each Count call and for the ToList below.
                            var db_show = _repo.Showdowns.Where(e => e.Site == s.Site && e.GameId == s.GameId && e.PlayerName == s.PlayerName);
                            // No stored row exists, so the new showdown is added and later written
                            // by the SaveChanges at the end.
                            if (db_show.Count() == 0)
                            {
                                _repo.Add(s);
                            }
                            else if (db_show.Count() > 1)
                            {
                                // Duplicated stored keys are left as they are, and the parsed
                                // showdown is dropped.
                                string error_string = String.Format("Multiple Showdowns with same key\r\n");
                                Logger.getInstance().Log(error_string);
                            }
                            else
                            {
                                Showdowns db_showdown = db_show.ToList()[0];

                                // Takes the stored Id so both objects carry the same key before
                                // Equals compares them.
                                s.Id = db_showdown.Id;

                                if (!s.Equals(db_showdown))
                                {
                                    s.LastModified = DateTime.Now;
                                    string error_string = String.Format("Showdown ID {0} to be updated because of {1}, existing EXWP {2}, new EXWP {3}\r\n", s.Id, s.UpdateReason, db_showdown.ExWp, s.ExWp);
                                    Logger.getInstance().Log(error_string);
                                    db_showdown.DeepCopyFrom(s);
                                }
                            }
                        }
                    }

                    Handhistories new_hh = createHandHistory(game);

                    // Hand histories are keyed by GameId and Site only, giving one row per game.
                    var db_hh = _repo.HandHistories.Where(x => x.GameId == game.game_id && x.Site == game.site);
                    if (db_hh.Count() == 0)
                    {
                        _repo.Add(new_hh);
                    }
                    else if (db_hh.Count() > 1)
                    {
                        string error_string = String.Format("Multiple Handhistories with same key\r\n");
                        Logger.getInstance().Log(error_string);
                    }
                    else
                    {
                        Handhistories db_hand_history = db_hh.ToList()[0];
                        new_hh.Id = db_hand_history.Id;

                        if (!new_hh.Equals(db_hand_history))
                        {
                            string error_string = String.Format("Hand history for game ID {0} and site {1} updated\r\n", game.game_id, game.site);
                            Logger.getInstance().Log(error_string);
                            db_hand_history.DeepCopyFrom(new_hh);
                        }
                    }
                }

                if (HHLimit != 0 &&
                    showdown_dictionary.Count > HHLimit)
                {
                    string.Format("Number of showdowns is limited to {0}.  The database has {1} showdowns.  This run attempted to insert {2} showdowns", HHLimit,
                        _repo.Showdowns.ToList().Count, showdown_dictionary.Count);
                    return current_file_results;
                }

                // A single save covers every game in the stream.
                _repo.SaveChanges();
            }
            catch (Exception e)
            {
                String error_message = String.Format("Exception caught in Model::ProcessHandHistoriesAsync\nException: {0}\nStack trace {1}\n\n", e.Message, e.StackTrace);
                Logger.getInstance().Log(error_message);
                current_file_results.exceptions.Add(error_message);
            }

            return current_file_results;
        }

        /// <summary>
        /// Builds the stored row for one player in one game. It holds the identity (player, site,
        /// game id and start time as text), the hole cards, game-level counts, the preflop expected
        /// win percentage, and the player's bad-beat, suckout and RIBH values. Counts and flags are
        /// narrowed to Int16.
        /// </summary>
        private Showdowns createShowdown(Game game, Player player)
        {
            Showdowns showdown = new Showdowns();

            showdown.PlayerName = player._player_name;
            // Written in the current culture's default format. CalculateCumulativeStats parses it
            // back with DateTime.Parse under the current culture, so both sides need the same
            // culture.
            showdown.timestamp = game.timestamp_start.ToString();
            showdown.Site = game.site;
            showdown.GameId = game.game_id;

            // The two hole cards are joined without a separator; for example, "Ah" and "Kd" give
            // "AhKd".
            if (game.players[player._player_name].hole_cards.Count >= 2 &&
                !String.IsNullOrEmpty(game.players[player._player_name].hole_cards[0]) &&
                !String.IsNullOrEmpty(game.players[player._player_name].hole_cards[1]))
            {
                showdown.HoleCards = game.players[player._player_name].hole_cards[0] + game.players[player._player_name].hole_cards[1];
            }
            else
            {
                showdown.HoleCards = "xxxx"; // kind of a hack but the DB does not allow NULL
            }

            showdown.Won = (Int16)player.won_game;
            showdown.Nw = (Int16)game.number_winners;
            showdown.Npp = (Int16)game.number_processable_players;
            showdown.Nsf = (Int16)game.number_at_flop;
            showdown.Nm = (Int16)game.number_mucked;
            showdown.Nas = (Int16)game.number_at_showdown;
            // EvaluatePlayerOdds appends the rounds; without them, ExWp keeps its default value.
            if (player.rounds.Count > 0)
            {
                showdown.ExWp = player.rounds[(int)GameRound.Preflop]._expected_win_percentage;
            }

            // Flags are copied as 0 or 1 values, and the weights and factors as computed by
            // EvaluateBadBeat.
            showdown.Bb = (Int16)player.bad_beat_flag;
            showdown.BbO = (Int16)player.bad_beat_opportunity_flag;
            showdown.So = (Int16)player.suckout_flag;
            showdown.SoO = (Int16)player.suckout_opportunity_flag;
            showdown.BbOw = player.bad_beat_odds_weight;
            showdown.SoOw = player.suckout_odds_weight;
            showdown.BbCw = player.bad_beat_chips_weight;
            showdown.SoCw = player.suckout_chips_weight;
            showdown.BbF = player.bad_beat_factor;
            showdown.SoF = player.suckout_factor;
            showdown.Ribha = (Int16)player.ribha;
            showdown.Ribhb = (Int16)player.ribhb;
            showdown.LastModified = DateTime.Now;

            return showdown;
        }

        /// <summary>
        /// Holds the game's text log, with every apostrophe replaced by a space, keyed by GameId
        /// and Site.
        /// </summary>
        private Handhistories createHandHistory(Game game)
        {
            return new Handhistories()
            {
                Hh = game.hand_history.ToString().Replace('\'', ' '),
                GameId = game.game_id,
                Site = game.site
            };
        }

        /// <summary>
        /// Returns the stored hand-history text for a showdown's game. With no matching row,
        /// FirstOrDefault returns null and reading Hh throws NullReferenceException.
        /// </summary>
        public string getHandHistory(Showdowns s)
        {
            return _repo.HandHistories.Where(c => c.Site == s.Site && c.GameId == s.GameId).FirstOrDefault().Hh;
        }

        /// <summary>
        /// Runs the synchronous calculation on the thread pool so the caller can await it.
        /// </summary>
        public async Task<List<CumulativeStats>> CalculateCumulativeStatsAsync(List<Showdowns> filtered_showdowns, CumulativeStatsOptions options)
        {
            return await Task.Run(() =>
            {
                return CalculateCumulativeStats(filtered_showdowns, options);
            });
        }

        /// <summary>
        /// Groups the showdowns by Site, PlayerName and a period label, flags each one for
        /// exclusion using the given options, and returns one CumulativeStats per group that has at
        /// least one non-excluded showdown. mode must be "Per_Day", "Per_Month" or "All_Time". Any
        /// other value throws on the first showdown, so an empty list never throws.
        /// </summary>
        public List<CumulativeStats> CalculateCumulativeStats(List<Showdowns> filtered_showdowns, CumulativeStatsOptions options)
        {
            Dictionary<Tuple<string, string, string>, List<Showdowns>> sd = new Dictionary<Tuple<string, string, string>, List<Showdowns>>();

            // Reassemble a dictionary of filtered showdowns...  Major pain in the ass but there's a disconnect
            // between the Showdowns in the DB vs the actual showdowns.
            foreach (Showdowns s in filtered_showdowns)
            {
                string timestamp;
                if (options.mode == "Per_Day")
                {
                    // The Per_Day label is month-day-year joined by dashes; the stored timestamp
                    // is parsed with the current culture.
                    timestamp = DateTime.Parse(s.timestamp).ToString("MM-dd-yyyy");
                }
                else if (options.mode == "Per_Month")
                {
                    // The "y" format gives the culture's year-month pattern, so every day of one
                    // month shares a label.
                    timestamp = DateTime.Parse(s.timestamp).ToString("y");
                }
                else if (options.mode == "All_Time")
                {
                    timestamp = "All_Time";
                }
                else
                {
                    throw new Exception("Invalid cumulative stats period");
                }

                // Changes the showdown itself. exclude and ExcludeReason are overwritten on every
                // call, so options from an earlier call leave no trace.
                DetermineIfShowdownExcluded(s, options);

                // Tuple keys compare by value, so showdowns with equal site, player and label land
                // in one list.
                Tuple<String, String, String> key = Tuple.Create(s.Site, s.PlayerName, timestamp);

                if (!sd.ContainsKey(key))
                {
                    sd[key] = new List<Showdowns>();
                }
                sd[key].Add(s);
            }

            DateTime end_timestamp = DateTime.Now;

            // Only the CumulativeStats values are returned, in the dictionary's enumeration order.
            return CalculateCumulativeStats(sd).Select(e => e.Value).ToList();
        }

        /// <summary>
        /// Works in two passes. The first pass sums each group's non-excluded showdowns into one
        /// CumulativeStats. The second turns those sums into averages, percentages, a confidence
        /// figure and the luck factors. Groups whose showdowns are all excluded produce no entry.
        /// </summary>
        private Dictionary<Tuple<String, String, String>, CumulativeStats> CalculateCumulativeStats(Dictionary<Tuple<String, String, String>, List<Showdowns>> showdowns)
        {
            Dictionary<Tuple<String, String, String>, CumulativeStats> cumulative_stats_dictionary = new Dictionary<Tuple<String, String, String>, CumulativeStats>();

            foreach (KeyValuePair<Tuple<String, String, String>, List<Showdowns>> pair in showdowns)
            {

                Tuple<String, String, String> key = pair.Key;
                foreach (Showdowns current_showdown in pair.Value)
                {
                    Int32? exclude = current_showdown.exclude;

                    // exclude is a nullable Int32; both null and 0 count as included.
                    if (exclude != 1)
                    {
                        CumulativeStats cs;
                        if (!cumulative_stats_dictionary.TryGetValue(key, out cs))
                        {
                            cs = new CumulativeStats(key.Item1);
                            cs.PlayerName = key.Item2;
                            cs.Timestamp = key.Item3;

                            cumulative_stats_dictionary[key] = cs;
                        }

                        // Raw sums: NS counts showdowns, NW wins, NAS players at showdown, and
                        // NRIBHA and NRIBHB the RIBH counts.
                        cs.NS++;
                        cs.NW += current_showdown.Won;
                        cs.NAS += current_showdown.Nas;
                        // ExWp is a percentage, so dividing by 100 turns it into expected wins.
                        // Three showdowns at 60, 50 and 40 give an EXNW of 1.5.
                        cs.EXNW += current_showdown.ExWp / 100;
                        cs.AEXWP += current_showdown.ExWp;
                        // SD first collects the sum of each showdown's Var; the second pass takes
                        // its square root.
                        cs.SD += current_showdown.Var;
                        cs.NRIBHA += current_showdown.Ribha;
                        cs.NRIBHB += current_showdown.Ribhb;

                        // Bad-beat counts and weights are added only when there was an
                        // opportunity, so NBB never exceeds NBB_O. The same holds for suckouts
                        // below.
                        if (current_showdown.BbO == 1)
                        {
                            cs.NBB_O++;
                            if (current_showdown.Bb == 1)
                            {
                                cs.NBB++;
                                cs.abb_cw += current_showdown.BbCw;
                                cs.abb_ow += current_showdown.BbOw;
                                cs.ABB_F += current_showdown.BbF;

                            }
                        }

                        if (current_showdown.SoO == 1)
                        {
                            cs.NSO_O++;
                            if (current_showdown.So == 1)
                            {
                                cs.NSO++;
                                cs.aso_cw += current_showdown.SoCw;
                                cs.aso_ow += current_showdown.SoOw;
                                cs.ASO_F += current_showdown.SoF;
                            }
                        }
                    }
                }
            }

            // From here on, each group's sums are converted into the figures that are reported.
            foreach (KeyValuePair<Tuple<String, String, String>, CumulativeStats> kvp in cumulative_stats_dictionary)
            {
                CumulativeStats cs = kvp.Value;

                cs.SD = (float)Math.Sqrt(cs.SD);
                // Distance between actual and expected wins; with NW at 12 and EXNW at 10, it is
                // 2.
                float var = Math.Abs((float)(cs.NW - cs.EXNW));
                float confidence = 0;
                if (cs.SD != 0)
                {
                    // Ratio of that distance to SD; when SD is 0, the ratio stays 0.
                    confidence = var / cs.SD;
                }
                cs.NSD = confidence;
                // The ratio times ten is rounded up and down to bracket a table index; 0.25 gives
                // 3 and 2.
                float c_hi = (float)Math.Ceiling(Math.Abs(confidence * 10));
                float c_lo = (float)Math.Floor(Math.Abs(confidence * 10));
                // Ratios of 3.4 or more are clamped to the last entry, index 34.
                if (c_hi >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1 || c_lo >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1)
                {
                    c_hi = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                    c_lo = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                }
                // PC is the mean of the two bracketing entries, each doubled, expressed as a
                // percent. A ratio of 0.25 gives (0.4207*2 + 0.3821*2) / 2 * 100 = 80.28. A ratio
                // of 1.0 hits index 10 on both sides and gives 31.74.
                cs.PC = m_confidenceLookup[(int)c_lo] * 2;
                cs.PC += m_confidenceLookup[(int)c_hi] * 2;
                cs.PC /= 2;
                cs.PC *= 100;

                if (cs.NS != 0)
                {
                    // AEXWP becomes the mean expected win percentage per showdown.
                    cs.AEXWP /= cs.NS;
                }

                if (cs.NS != 0)
                {
                    // NAS is divided by the showdown count to give a per-showdown value.
                    cs.NAS /= cs.NS;
                }

                // BBP and SOP give the percent of opportunities that were converted; 3 bad beats
                // in 12 opportunities make BBP 25.
                if (cs.NBB_O != 0)
                {
                    cs.BBP = cs.NBB.Value * 100f / cs.NBB_O;
                }
                if (cs.NSO_O != 0)
                {
                    cs.SOP = cs.NSO.Value * 100f / cs.NSO_O;
                }
                // Weights and factors become means over only the showdowns that were bad beats or
                // suckouts.
                if (cs.NBB != 0)
                {
                    cs.abb_cw = cs.abb_cw / cs.NBB;
                    cs.abb_ow = cs.abb_ow / cs.NBB;
                    cs.ABB_F = cs.ABB_F / cs.NBB;
                }
                if (cs.NSO != 0)
                {
                    cs.aso_cw = cs.aso_cw / cs.NSO;
                    cs.aso_ow = cs.aso_ow / cs.NSO;
                    cs.ASO_F = cs.ASO_F / cs.NSO;
                }

                // Each factor defaults to 1 when it cannot be computed; LF and LF_w collect only
                // the factors that were computed.
                float? LF1 = 1;
                float? LF2 = 1;
                float? LF3 = 1;
                float? LF4 = 1;
                float? LF = 0;
                float LF_w = 0;

                if (cs.EXNW != 0)
                {
                    // Wins over expected wins, with NW cast to int first; 12 wins against 10
                    // expected gives 1.2.
                    LF1 = (int)cs.NW / cs.EXNW;
                    LF += LF1 * LF1_WEIGHT;
                    LF_w += LF1_WEIGHT;
                }
                cs.LF1 = LF1;

                // LF2 needs both percentages to be non-zero. It is the suckout rate over the
                // bad-beat rate, so 30 over 20 gives 1.5.
                if (cs.BBP != 0)
                {
                    if (cs.SOP != 0)
                    {
                        LF2 = cs.SOP / cs.BBP;
                        LF += LF2 * LF2_WEIGHT;
                        LF_w += LF2_WEIGHT;
                    }
                }
                cs.LF2 = LF2;

                if (cs.ABB_F != 0)
                {
                    if (cs.ASO_F != 0)
                    {
                        var diff = Math.Abs((float)(cs.ASO_F - cs.ABB_F));
                        // LF3 moves away from 1 by the relative gap between the mean suckout and
                        // bad-beat factors, scaled by their mean over 2500. With ASO_F at 3000 and
                        // ABB_F at 2000, avg is 2500, ratio 1.5, fx_BAC 1 and LF3 1.5. With 300
                        // and 200, fx_BAC is 0.1 and LF3 is 1.05.
                        float? avg = (cs.ASO_F + cs.ABB_F) / 2f;
                        float? ratio = cs.ASO_F / cs.ABB_F;

                        float? fx_BAC = avg / 2500;
                        LF3 = fx_BAC * (ratio - 1) + 1;
                        LF += LF3 * LF3_WEIGHT;
                        LF_w += LF3_WEIGHT;
                    }
                }
                cs.LF3 = LF3;

                // LF4 is the ratio of the RIBHA count to the RIBHB count. Its weight is 0, so it
                // is reported but does not change LF.
                if (cs.NRIBHA != 0 &&
                    cs.NRIBHB != 0)
                {
                    LF4 = (float)cs.NRIBHA / cs.NRIBHB;
                    LF += LF4 * LF4_WEIGHT;
                    LF_w += LF4_WEIGHT;
                }
                cs.LF4 = LF4;

                // Weighted mean of the computed factors. LF1 of 1.2 and LF2 of 0.8, with LF3
                // absent, give (40 + 26.67) / 66.67 = 1.0. When no factor was computed, LF_w is 0
                // and the result is NaN.
                cs.LF = LF / LF_w;
            }

            return cumulative_stats_dictionary;
        }

        /// <summary>
        /// Applies a call to the caller's stack and to every live player's available_pot, and
        /// throws when a call that is not all-in exceeds the amount owed. Example: with a stack of
        /// 100 and 20 owed, a call of 20 leaves 80 and owed 0, and a call of 25 throws. A call of
        /// 150 is cut to 100 and marks the player all-in without the owed check failing.
        /// </summary>
        public void ProcessCall(Game current_game, float call_amount, Player current_player)
        {
            // A call of at least the stack becomes an all-in for the whole stack. Only a smaller
            // call that exceeds the outstanding bet by more than TOLERANCE is rejected.
            if (call_amount >= current_player._chip_count)
            {
                call_amount = current_player._chip_count;
                current_player.allin = 1;
            }

            if (call_amount > current_player.bet_to_be_called + TOLERANCE &&
                call_amount != current_player._chip_count)
            {
                throw new Exception("Call amount inconsistent");
            }

            current_player._chip_count -= call_amount;
            current_player.bet_to_be_called -= call_amount;

            // Amounts are floats, so a stack emptied by several amounts may keep a few millionths.
            if (Math.Abs(current_player._chip_count) < TOLERANCE)
            {
                current_player._chip_count = 0;
                current_player.allin = 1;
            }

            // available_pot is tracked per player and grows for everyone not folded, the caller
            // included. Folded players keep the value they had when they folded.
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.folded != 1)
                {
                    entry.Value.available_pot += call_amount;
                }
            }
        }

        /// <summary>
        /// Applies a bet or raise. It takes the amount from the stack, adds it to every live
        /// player's available_pot and to what each other live player owes, and clears what the
        /// bettor owes. Example: if A bets 30 against B and C, both owe 30 more and all three pots
        /// grow by 30. Unlike ProcessCall, the amount is not capped at the stack.
        /// </summary>
        public void ProcessBet(Game current_game, float bet_amount, Player current_player)
        {
            current_player._chip_count -= bet_amount;

            // Amounts are floats, so a stack emptied by several amounts may keep a few millionths.
            if (Math.Abs(current_player._chip_count) < TOLERANCE)
            {
                current_player._chip_count = 0;
                current_player.allin = 1;
            }

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.folded != 1)
                {
                    entry.Value.available_pot += bet_amount;
                    // The bettor is recognised by name, so player names must be unique within a
                    // game.
                    if (entry.Value._player_name != current_player._player_name)
                    {
                        entry.Value.bet_to_be_called += bet_amount;
                    }
                    else
                    {
                        entry.Value.bet_to_be_called = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sets favorite to 1 on every processable player with the highest expected equity in the
        /// given round; tied players all get the flag. The running maximum starts at 0, so if every
        /// player shows an equity of 0, they are all favorites. Flags are only ever set here, never
        /// cleared.
        /// </summary>
        private void DetermineRoundFavorite(Game current_game, GameRound round)
        {
            List<Player> round_player_list = new List<Player>();
            float max_expected_equity = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                var current_player = entry.Value;

                if (current_player.processable == true)
                {
                    // Equal to the current maximum joins the list; a higher equity empties the
                    // list and starts it again.
                    if (current_player.rounds[(int)round]._expected_equity == max_expected_equity)
                    {
                        round_player_list.Add(current_player);
                    }
                    else if (current_player.rounds[(int)round]._expected_equity > max_expected_equity)
                    {
                        max_expected_equity = current_player.rounds[(int)round]._expected_equity;
                        round_player_list.Clear();
                        round_player_list.Add(current_player);
                    }
                }
            }

            foreach (Player current_player in round_player_list)
            {
                if (current_player.processable == true)
                {
                    current_player.rounds[(int)round].favorite = 1;
                }
            }
        }

        /// <summary>
        /// Counts players flagged went_to_showdown, which CountPlayersInHand sets on the river.
        /// </summary>
        public int CountNumberAtShowdown(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.went_to_showdown)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts players whose mucked_cards flag is set.
        /// </summary>
        public int CountNumberMucked(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.mucked_cards)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Any player with a non-zero amount_collected counts as a winner, so a split pot gives a
        /// count above one.
        /// </summary>
        public int CountNumberWinners(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.amount_collected != 0)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A game is processable only if it reached showdown and at least two players' cards are
        /// known; number_processable_players must already be set.
        /// </summary>
        public bool DetermineIfProcessableShowdown(Game current_game)
        {
            bool result = false;

            if (current_game.isshowdown && current_game.number_processable_players >= 2)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first match sets exclude to 1 with its reason.
        /// A showdown with fewer than two processable players is therefore excluded whatever the
        /// options; when no check matches, both fields are reset.
        /// </summary>
        public void DetermineIfShowdownExcluded(Showdowns s, CumulativeStatsOptions options)
        {
            if (s.Npp < 2)
            {
                s.exclude = 1;
                s.ExcludeReason = "Less than 2 processable players";
                return;
            }

            // Each optional check reads the counts stored on the showdown row, not the game.
            if (options.exclude_mucked_cards && s.Nm > 0)
            {
                s.exclude = 1;
                s.ExcludeReason = "Showdown player mucked cards";
                return;
            }

            if (options.exclude_split_pot && s.Nw > 1)
            {
                s.exclude = 1;
                s.ExcludeReason = "Split pot (more than 1 player won chips)";
                return;
            }

            // Example: if three players saw the flop but only two reached showdown (Nas 2 < Nsf
            // 3), the showdown is excluded when this option is on.
            if (options.exclude_more_flop_players_than_showdown && s.Nas < s.Nsf)
            {
                s.exclude = 1;
                s.ExcludeReason = "More players saw flop than at showdown";
                return;
            }

            s.exclude = 0;
            s.ExcludeReason = String.Empty;
        }

        /// <summary>
        /// Marks a player processable when they reached showdown with two known hole cards.
        /// went_to_showdown comes from CountPlayersInHand on the river, so that must run first.
        /// Players already marked processable are never unmarked.
        /// </summary>
        public void DetermineProcessablePlayers(Game current_game)
        {
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player player = entry.Value;

                if (player.went_to_showdown &&
                    player.hole_cards.Count == 2 &&
                    !String.IsNullOrEmpty(player.hole_cards[0]) &&
                    !String.IsNullOrEmpty(player.hole_cards[1]))
                {
                    player.processable = true;
                }
            }
        }

        /// <summary>
        /// Picks, from the processable players in bad_beat_players, the single victim with the
        /// highest equity in the round. Equal top equities throw, and an empty candidate list
        /// throws when favorite_players[0] is read.
        /// </summary>
        private Player DetermineBadBeatFavorite(Game current_game, GameRound round)
        {
            List<Player> favorite_players = new List<Player>();
            // Starts at 0, so a candidate with an equity of 0 counts as tied at the start.
            float max_expected_equity = 0;

            foreach (Player current_player_check in current_game.bad_beat_players)
            {
                if (current_player_check.processable == true)
                {
                    if (current_player_check.rounds[(int)round]._expected_equity == max_expected_equity)
                    {
                        favorite_players.Add(current_player_check);
                    }
                    else if (current_player_check.rounds[(int)round]._expected_equity > max_expected_equity)
                    {
                        max_expected_equity = current_player_check.rounds[(int)round]._expected_equity;
                        favorite_players.Clear();
                        favorite_players.Add(current_player_check);
                    }
                }
            }
            if (favorite_players.Count > 1)
            {
                throw new Exception("More than 1 favorite found");
            }

            return favorite_players[0];
        }

        /// <summary>
        /// For the current round, pairs each processable player who made a good bet with each other
        /// processable player who made a bad bet in that round. Both get opportunity flags. If the
        /// bad bettor won chips, that player is flagged a suckout with weights, and the good bettor
        /// joins bad_beat_players. Relies on good_bet and bad_bet from EvaluateCall, EvaluateBet or
        /// EvaluateRaise, and on available_pot from ProcessCall and ProcessBet.
        /// </summary>
        public void EvaluateBadBeat(Game current_game)
        {
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player current_player = entry.Value;
                if (current_player.processable == true)
                {
                    if (current_player.rounds[(int)current_game.round].good_bet == 1)
                    { // bet or call om my way
                        current_player.cannot_be_suckout_flag = 1; // bet cannot be a suckout
                    }
                    if (current_player.rounds[(int)current_game.round].bad_bet == 1)
                    { // a bet or call not on my way
                        current_player.cannot_be_bad_beat_flag = 1; // bad bet cannot be a bad beat
                    }

                    // cannot_be_bad_beat_flag is stored on the player, not the round, so once a
                    // player has made a bad bet in any evaluated round, they are never taken as a
                    // victim in later calls.
                    if ((current_player.rounds[(int)current_game.round].good_bet == 1) &&
                        (current_player.cannot_be_bad_beat_flag == 0))
                    { // good player bet or call and player is avialable to be a bad beater
                        foreach (KeyValuePair<string, Player> entry1 in current_game.players)
                        {
                            Player bad_bet_player = entry1.Value;
                            // A player is never compared with themselves; only processable
                            // opponents whose bet this round was bad are considered.
                            if ((bad_bet_player.processable == true) &&
                                (bad_bet_player._player_name != current_player._player_name)
                                && (bad_bet_player.rounds[(int)current_game.round].bad_bet == 1))
                            { // other player made a bad bet

                                // Opportunities are flagged whether or not the bad bettor went on
                                // to win.
                                current_player.bad_beat_opportunity_flag = 1;
                                bad_bet_player.suckout_opportunity_flag = 1;

                                // A non-zero amount_collected means the bad bettor won chips,
                                // which turns the opportunity into a suckout.
                                if (bad_bet_player.amount_collected != 0) // other player is a suckout
                                {
                                    // Contains keeps a victim from being listed twice when several
                                    // opponents sucked out on them.
                                    if (!current_game.bad_beat_players.Contains(current_player))
                                        current_game.bad_beat_players.Add(current_player);

                                    bad_bet_player.suckout_flag = 1;
                                    current_game.suckout_playername = bad_bet_player._player_name;
                                    bad_bet_player.expected_equity = bad_bet_player.rounds[(int)current_game.round]._expected_equity;
                                    bad_bet_player.opponent_expected_equity = 100 - bad_bet_player.rounds[(int)current_game.round]._expected_equity;
                                    // Suckout odds weight: an equity of 20 gives 50 - 20 = 30, and
                                    // an equity of 49.5 gives 0.5, which is raised to 1.
                                    bad_bet_player.suckout_odds_weight = BAD_BEAT_PERCENTAGE_LIMIT - bad_bet_player.expected_equity;
                                    if (bad_bet_player.suckout_odds_weight < 1)
                                    {
                                        bad_bet_player.suckout_odds_weight = 1;
                                    }
                                    // The chips weight is the player's available pot in big
                                    // blinds: 300 with amt_bb of 10 is 30, so an odds weight of 30
                                    // gives a factor of 900. amt_bb must be non-zero for a finite
                                    // weight.
                                    bad_bet_player.suckout_chips_weight = bad_bet_player.available_pot / current_game.amt_bb;
                                    bad_bet_player.suckout_factor = bad_bet_player.suckout_odds_weight * bad_bet_player.suckout_chips_weight;
                                }
                            }
                        }
                        // Resolved after each good bettor's scan using every victim gathered so
                        // far, so a later pass can replace an earlier single-victim result.
                        if (current_game.bad_beat_players.Count == 1)
                        {
                            Player bad_bet_player = current_game.bad_beat_players[0];
                            bad_bet_player.bad_beat_flag = 1;
                            current_game.bad_beat_playername = bad_bet_player._player_name;
                            bad_bet_player.expected_equity = bad_bet_player.rounds[(int)current_game.round]._expected_equity;
                            bad_bet_player.opponent_expected_equity = 100 - bad_bet_player.rounds[(int)current_game.round]._expected_equity;
                            // Mirror of the suckout weight: an equity of 80 gives 80 - 50 = 30,
                            // and 52 gives 2. Any equity below 51 is raised to 1.
                            bad_bet_player.bad_beat_odds_weight = bad_bet_player.expected_equity - BAD_BEAT_PERCENTAGE_LIMIT;
                            if (bad_bet_player.bad_beat_odds_weight < 1)
                                bad_bet_player.bad_beat_odds_weight = 1;
                            bad_bet_player.bad_beat_chips_weight = bad_bet_player.available_pot / current_game.amt_bb;
                            bad_bet_player.bad_beat_factor = bad_bet_player.bad_beat_odds_weight * bad_bet_player.bad_beat_chips_weight;
                        }
                        else if (current_game.bad_beat_players.Count > 1)
                        {
                            // A tie in equity makes this throw, which stops the evaluation of this
                            // game.
                            Player favorite = DetermineBadBeatFavorite(current_game, current_game.round);
                            foreach (Player current_player1 in current_game.bad_beat_players)
                            {
                                if (current_player1._player_name == favorite._player_name)
                                {
                                    current_player1.bad_beat_flag = 1;
                                    current_game.bad_beat_playername = current_player1._player_name;
                                    current_player1.expected_equity = current_player1.rounds[(int)current_game.round]._expected_equity;
                                    current_player1.opponent_expected_equity = 100 - current_player1.rounds[(int)current_game.round]._expected_equity;
                                    current_player1.bad_beat_odds_weight = current_player1.expected_equity - BAD_BEAT_PERCENTAGE_LIMIT;
                                    if (current_player1.bad_beat_odds_weight < 1)
                                    {
                                        current_player1.bad_beat_odds_weight = 1;
                                    }
                                    current_player1.bad_beat_chips_weight = current_player1.available_pot / current_game.amt_bb;
                                    current_player1.bad_beat_factor = current_player1.bad_beat_odds_weight * current_player1.bad_beat_chips_weight;
                                }
                                else
                                {
                                    // Victims other than the favorite lose every bad-beat value,
                                    // including the opportunity flag.
                                    current_player1.bad_beat_flag = 0;
                                    current_player1.bad_beat_opportunity_flag = 0;
                                    current_player1.expected_equity = 0;
                                    current_player1.opponent_expected_equity = 0;
                                    current_player1.bad_beat_odds_weight = 0;
                                    current_player1.bad_beat_chips_weight = 0;
                                    current_player1.bad_beat_factor = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for two non-empty hole cards of equal rank.
        /// </summary>
        public bool isPocketPair(List<string> hole_cards)
        {
            bool result = false;

            if ((hole_cards.Count == 2) &&
                !String.IsNullOrEmpty(hole_cards[0]) &&
                !String.IsNullOrEmpty(hole_cards[1]) &&
                card_rank[hole_cards[0]] == card_rank[hole_cards[1]])
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// True for a pocket pair of queens or better, meaning ranks 12 to 14.
        /// </summary>
        public bool isBigPocketPair(List<string> hole_cards)
        {
            bool result = false;

            if ((hole_cards.Count == 2) &&
                !String.IsNullOrEmpty(hole_cards[0]) &&
                !String.IsNullOrEmpty(hole_cards[1]) &&
                isPocketPair(hole_cards) &&
                card_rank[hole_cards[0]] >= 12)
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Counts cards per rank across the hole cards and board, skipping null or empty entries.
        /// It is true when exactly one rank appears exactly twice. Trips do not count, and two
        /// pairs give false: Ah Kd with a board of Ac 7s 7d has two ranks at count 2.
        /// </summary>
        public bool isPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            int count = 0;
            Dictionary<int, int> rank_count = new Dictionary<int, int>();

            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in rank_count)
            {
                if (entry.Value == 2)
                {
                    count++;
                }
            }

            // A single rank at count 2 is required; zero or two or more such ranks give false.
            if (count == 1)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// True for exactly one pair plus a hole card matching the highest board rank; Ks Qd on Kh
        /// 8c 3s is true. With fewer than three board cards the top rank stays 0, which no card
        /// has, so the result is false.
        /// </summary>
        public bool isTopPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            if (isPair(hole_cards, board))
            {
                int top_board_card_rank = 0;
                if (board.Count >= 3)
                {
                    List<int> board_ranks = new List<int>();
                    foreach (string card in board)
                    {
                        if (!String.IsNullOrEmpty(card))
                        {
                            board_ranks.Add(card_rank[card]);
                        }
                    }
                    top_board_card_rank = board_ranks.Max();
                }

                // Either hole card can supply the match.
                if ((hole_cards.Count == 2) &&
                    !String.IsNullOrEmpty(hole_cards[0]) &&
                    !String.IsNullOrEmpty(hole_cards[1]) &&
                    ((card_rank[hole_cards[0]] == top_board_card_rank) ||
                     (card_rank[hole_cards[1]] == top_board_card_rank)))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// True for a pocket pair ranked above every board card, and needs at least three board
        /// entries. Qs Qd on Jh 8c 3s is true; on Kh 8c 3s it is false.
        /// </summary>
        public bool isOverPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            if (isPocketPair(hole_cards))
            {
                int top_board_card_rank = 0;
                if (board.Count >= 3)
                {
                    List<int> board_ranks = new List<int>();
                    foreach (string card in board)
                    {
                        if (!String.IsNullOrEmpty(card))
                        {
                            board_ranks.Add(card_rank[card]);
                        }
                    }
                    top_board_card_rank = board_ranks.Max();

                    if ((hole_cards.Count == 2) &&
                        !String.IsNullOrEmpty(hole_cards[0]) &&
                        !String.IsNullOrEmpty(hole_cards[1]) &&
                        ((card_rank[hole_cards[0]] > top_board_card_rank)))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// True when exactly two ranks appear exactly twice; a third pair makes it false.
        /// </summary>
        public bool isTwoPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            int count = 0;
            Dictionary<int, int> rank_count = new Dictionary<int, int>();

            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in rank_count)
            {
                if (entry.Value == 2)
                {
                    count++;
                }
            }

            if (count == 2)
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// True when any rank appears exactly three times; four of a kind does not count.
        /// </summary>
        public bool isSet(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            Dictionary<int, int> rank_count = new Dictionary<int, int>();

            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in rank_count)
            {
                if (entry.Value == 3)
                {
                    result = true;
                }
            }

            return result;
        }


        /// <summary>
        /// True when the distinct ranks, with every ace also counted as 1, contain five in a row.
        /// It needs at least five rank entries, counting ace duplicates.
        /// </summary>
        public bool isStraight(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            int max_straight = 0;
            int count = 0;

            List<int> ranks = new List<int>();
            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    ranks.Add(card_rank[card]);
                    if (card_rank[card] == 14)
                    { // Ace treated as 1 or 14 for straight detection
                        ranks.Add(1);
                    }
                }
            }
            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    ranks.Add(card_rank[card]);
                    if (card_rank[card] == 14)
                    { // Ace treated as 1 or 14 for straight detection
                        ranks.Add(1);
                    }
                }
            }
            // Sorted so a straight shows up as a run of values, each one above the previous.
            ranks.Sort();

            // Example: A 2 3 4 5 K sorts to 1 2 3 4 5 13 14, and the run reaches 5 at the 5.
            if (ranks.Count >= 5)
            {
                int prev = ranks[0];
                count++;
                for (int i = 1; i < ranks.Count; i++)
                {
                    if (ranks[i] - prev == 1)
                    {
                        count++;
                        if (count > max_straight)
                        {
                            max_straight = count;
                        }
                    }
                    else if (ranks[i] != prev)
                    {
                        // A gap resets the run. An equal rank neither extends nor resets it, so 5
                        // 5 6 7 8 9 still reaches 5.
                        count = 1;
                    }
                    prev = ranks[i];
                }

                if (max_straight >= 5)
                {
                    result = true;
                }
            }

            return result;
        }


        /// <summary>
        /// True when any suit has five or more cards among the hole cards and board.
        /// </summary>
        public bool isFlush(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            Dictionary<int, int> suit_count = new Dictionary<int, int>();

            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (suit_count.ContainsKey(card_suit[card]))
                    {
                        suit_count[card_suit[card]] = suit_count[card_suit[card]] + 1;
                    }
                    else
                    {
                        suit_count[card_suit[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (suit_count.ContainsKey(card_suit[card]))
                    {
                        suit_count[card_suit[card]] = suit_count[card_suit[card]] + 1;
                    }
                    else
                    {
                        suit_count[card_suit[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in suit_count)
            {
                if (entry.Value >= 5)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// True when some rank appears exactly twice and a different rank exactly three times. Two
        /// ranks at three with no pair give false.
        /// </summary>
        public bool isFullHouse(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            Dictionary<int, int> rank_count = new Dictionary<int, int>();

            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }
            // The flags persist across the loop, so the order in which the dictionary yields ranks
            // does not matter.
            bool flag_found_pair = false;
            int pair_rank = 0;
            bool flag_found_three_of_a_kind = false;
            int three_of_a_kind_rank = 0;
            foreach (KeyValuePair<int, int> entry in rank_count)
            {
                int count = entry.Value;
                if (count == 2)
                {
                    flag_found_pair = true;
                    pair_rank = entry.Key;
                }
                if (count == 3)
                {
                    flag_found_three_of_a_kind = true;
                    three_of_a_kind_rank = entry.Key;
                }
                if (flag_found_pair && flag_found_three_of_a_kind && (pair_rank != three_of_a_kind_rank))
                {
                    result = true;
                }
            }

            return result;
        }


        /// <summary>
        /// True when any rank appears at least four times.
        /// </summary>
        public bool isFourOfAKind(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            Dictionary<int, int> rank_count = new Dictionary<int, int>();

            foreach (string card in hole_cards)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!String.IsNullOrEmpty(card))
                {
                    if (rank_count.ContainsKey(card_rank[card]))
                    {
                        rank_count[card_rank[card]] = rank_count[card_rank[card]] + 1;
                    }
                    else
                    {
                        rank_count[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in rank_count)
            {
                if (entry.Value >= 4)
                {
                    result = true;
                }
            }
            return result;
        }


        /// <summary>
        /// Runs isStraight on each suit's cards in turn. The letters h, d, c and s must match the
        /// last character of each card's text.
        /// </summary>
        public bool isStraightFlush(List<string> hole_cards, List<string> board)
        {
            bool result = false;

            // The straight must be made of cards of one suit, so each suit's cards are checked
            // on their own.
            foreach (string suit in new string[] { "h", "d", "c", "s" })
            {
                if (isStraight(hole_cards.Where(c => !String.IsNullOrEmpty(c) && c.EndsWith(suit)).ToList(),
                    board.Where(c => !String.IsNullOrEmpty(c) && c.EndsWith(suit)).ToList()))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// For the current round, builds the board from the cards shown so far, with none unless
        /// the round is flop, turn or river. It gives each processable player the strongest
        /// matching hand category, applies the RIBH rules, and writes a summary line per
        /// processable player into the hand history. Under the RIBH rule, a player holding at least
        /// the round's threshold hand, with equity below 50, who did not win, whose ribhb is still
        /// 0 and with no one all-in, gets ribhb 1. Every processable player above 50 equity in that
        /// round then has ribha raised by 1.
        /// </summary>
        public void EvaluateRIBH(Game current_game, bool flip_hh)
        {
            List<string> board = new List<string>();
            string board_cards = String.Empty;

            if (current_game.game_id == 732206747)
            {
                dummy_var = 5423464;
            }
            // board_cards keeps the same cards as text, each preceded by a space, for the summary
            // line.
            if (current_game.round == GameRound.Flop)
            {
                board.Add(current_game.board[0]);
                board_cards = board_cards + " " + current_game.board[0];
                board.Add(current_game.board[1]);
                board_cards = board_cards + " " + current_game.board[1];
                board.Add(current_game.board[2]);
                board_cards = board_cards + " " + current_game.board[2];
            }
            else if (current_game.round == GameRound.Turn)
            {
                board.Add(current_game.board[0]);
                board_cards = board_cards + " " + current_game.board[0];
                board.Add(current_game.board[1]);
                board_cards = board_cards + " " + current_game.board[1];
                board.Add(current_game.board[2]);
                board_cards = board_cards + " " + current_game.board[2];
                board.Add(current_game.board[3]);
                board_cards = board_cards + " " + current_game.board[3];
            }
            else if (current_game.round == GameRound.River)
            {
                board.Add(current_game.board[0]);
                board_cards = board_cards + " " + current_game.board[0];
                board.Add(current_game.board[1]);
                board_cards = board_cards + " " + current_game.board[1];
                board.Add(current_game.board[2]);
                board_cards = board_cards + " " + current_game.board[2];
                board.Add(current_game.board[3]);
                board_cards = board_cards + " " + current_game.board[3];
                board.Add(current_game.board[4]);
                board_cards = board_cards + " " + current_game.board[4];
            }

            // Only processable players are ranked, so every hole card read here is known.
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player player = entry.Value;
                if (player.processable == true)
                {
                    // The checks run from weakest to strongest and each match overwrites the
                    // previous one, so hand_rank ends as the strongest category found.
                    if (isPocketPair(player.hole_cards))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.PocketPair;
                    }
                    if (isBigPocketPair(player.hole_cards))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.BigPocketPair;
                    }
                    if (isPair(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.Pair;
                    }
                    if (isTopPair(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.TopPair;
                    }
                    if (isOverPair(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.OverPair;
                    }
                    if (isTwoPair(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.TwoPair;
                    }
                    if (isSet(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.Set;
                    }
                    if (isStraight(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.Straight;
                    }
                    if (isFlush(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.Flush;
                    }
                    if (isFullHouse(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.FullHouse;
                    }
                    if (isFourOfAKind(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.FourOfAKind;
                    }
                    if (isStraightFlush(player.hole_cards, board))
                    {
                        player.rounds[(int)current_game.round].hand_rank = (int)HandRanks.StraightFlush;
                    }

                    if ((current_game.round == GameRound.Preflop) &&
                        (player.rounds[(int)current_game.round].hand_rank == (int)HandRanks.BigPocketPair) &&
                        (player.rounds[(int)current_game.round]._expected_equity < 50) &&
                        (player.ribhb == 0) &&
                        (player.won_game == 0) &&
                        (CountAllinPlayers(current_game) == 0))
                    {// hand bettered by 2 premium cards (part 1)
                        // The ribhb == 0 condition caps ribhb at 1 per player. ribha has no cap
                        // and grows once for each player who meets the rule.
                        player.ribhb++;
                        foreach (KeyValuePair<string, Player> entry1 in current_game.players)
                        {
                            Player player1 = entry1.Value;
                            if ((player1.processable == true) &&
                                (player1.rounds[(int)current_game.round]._expected_equity > 50))
                            {// but part 2
                                player1.ribha++;
                            }
                        }
                    }
                    // Flop threshold: TopPair or better.
                    if (current_game.round == GameRound.Flop)
                    {
                        // HandRanks values are compared numerically, so every category whose value
                        // is at least TopPair qualifies.
                        if ((player.rounds[(int)current_game.round].hand_rank >= (int)HandRanks.TopPair) &&
                            (player.rounds[(int)current_game.round]._expected_equity < 50) &&
                            (player.ribhb == 0) &&
                            (player.won_game == 0) &&
                            (CountAllinPlayers(current_game) == 0))
                        {// hand bettered by 2 premium cards (part 1)
                            player.ribhb++;
                            foreach (KeyValuePair<string, Player> entry1 in current_game.players)
                            {
                                Player player1 = entry1.Value;
                                if ((player1.processable == true) &&
                                    (player1.rounds[(int)current_game.round]._expected_equity > 50))
                                {// but part 2
                                    player1.ribha++;
                                }
                            }
                        }
                    }
                    else if (current_game.round == GameRound.Turn)
                    {
                        // Turn threshold: TwoPair or better, otherwise the same as the flop rule.
                        if ((player.rounds[(int)current_game.round].hand_rank >= (int)HandRanks.TwoPair) &&
                            (player.rounds[(int)current_game.round]._expected_equity < 50) &&
                            (player.ribhb == 0) &&
                            (player.won_game == 0) &&
                            (CountAllinPlayers(current_game) == 0))
                        {// hand bettered by 2 premium cards (part 1)
                            player.ribhb++;
                            foreach (KeyValuePair<string, Player> entry1 in current_game.players)
                            {
                                Player player1 = entry1.Value;
                                if ((player1.processable == true) &&
                                    (player1.rounds[(int)current_game.round]._expected_equity > 50))
                                {// but part 2
                                    player1.ribha++;
                                }
                            }
                        }
                    }
                    else if ((current_game.round == GameRound.River) &&
                        (player.rounds[(int)current_game.round].hand_rank >= (int)HandRanks.Set) &&
                        (player.rounds[(int)current_game.round]._expected_equity < 50) &&
                        (player.ribhb == 0) &&
                        (player.won_game == 0) &&
                        (CountAllinPlayers(current_game) == 0))
                    {
                        // River threshold: Set or better, with the remaining conditions matching
                        // the flop and turn.
                        player.ribhb++;
                        foreach (KeyValuePair<string, Player> entry1 in current_game.players)
                        {
                            Player player1 = entry1.Value;
                            if ((player1.processable == true) &&
                                (player1.rounds[(int)current_game.round]._expected_equity > 50))
                            {
                                player1.ribha++;
                            }
                        }
                    }
                }
            }

            // Runs after every player's rank and RIBH counts are final, so each summary line shows
            // values from all players.
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player player = entry.Value;
                if (player.processable == true)
                {
                    // Summary line holding the board, equity, bad-beat and suckout flags, hand
                    // rank and both RIBH counts.
                    string inform = String.Format("### {0} ({1},{2}): BOARD: {3}, EXEQ: {4}, BB: {5}, SO: {6}, HR: {7}, RIBHA: {8}, RIBHB: {9}"
                        , player._player_name, player.hole_cards[0], player.hole_cards[1], board_cards,
                        player.rounds[(int)current_game.round]._expected_equity, player.bad_beat_flag,
                        player.suckout_flag, player.rounds[(int)current_game.round].hand_rank, player.ribha, player.ribhb);
                    if (flip_hh)
                    {
                        // Insert the RIBH information at the end of the hand history, before the summary is printed
                        string summary = string.Empty;
                        // Example: a history of lines a, b and summary, ending in a line break,
                        // splits into a, b, summary and an empty last token. a and b are kept,
                        // then this line, then summary, so the new line lands before the last
                        // non-empty line. Lines for later players go into the same place, in
                        // player order.
                        string[] tokens = Regex.Split(current_game.hand_history.ToString(), @"\r\n|\r|\n");
                        // With no line break at all there is a single token: summary stays empty,
                        // nothing is copied, and the history becomes only this line plus an empty
                        // line.
                        if (tokens.Length >= 2)
                        {
                            summary = tokens[tokens.Length - 2];
                        }

                        StringBuilder buffer = new StringBuilder();
                        for (int i = 0; i < tokens.Length - 2; i++)
                        {
                            buffer.AppendLine(tokens[i]);
                        }

                        buffer.AppendLine(inform);
                        buffer.AppendLine(summary);

                        current_game.hand_history = buffer;
                    }
                    else
                    {
                        // Otherwise the line goes at the end of the history.
                        current_game.hand_history.AppendLine(inform);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the totals calculation on the thread pool so the caller can await it.
        /// </summary>
        public async Task<CumulativeStats> CalculateCumulativeDBStatsAsync(List<CumulativeStats> cumulative_stats)
        {
            return await Task.Run(() =>
            {
                return CalculateCumulativeDBStats(cumulative_stats);
            });
        }

        /// <summary>
        /// Folds per-group stats into one totals row labelled ***TOTALS***. Counts are summed;
        /// AEXWP and the bad-beat and suckout averages are re-weighted by their group counts; PC
        /// and the luck factors are plain means over the groups.
        /// </summary>
        public CumulativeStats CalculateCumulativeDBStats(List<CumulativeStats> cumulative_stats)
        {
            CumulativeStats total_cumulative_stats = new CumulativeStats("N/A");
            total_cumulative_stats.PlayerName = "***TOTALS***";
            total_cumulative_stats.Timestamp = "N/A";

            int total_stats = cumulative_stats.Count;

            foreach (CumulativeStats cs in cumulative_stats)
            {
                total_cumulative_stats.NS += cs.NS;
                total_cumulative_stats.NW += cs.NW;
                total_cumulative_stats.NAS += cs.NAS;
                // Weighted by showdowns: groups at 40 with NS 10 and at 60 with NS 30 give (400 +
                // 1800) / 40 = 55.
                total_cumulative_stats.AEXWP += cs.AEXWP * cs.NS; // weighted
                total_cumulative_stats.EXNW += cs.EXNW;
                total_cumulative_stats.PC += cs.PC;
                total_cumulative_stats.NBB += cs.NBB;
                total_cumulative_stats.NBB_O += cs.NBB_O;
                total_cumulative_stats.NSO += cs.NSO;
                total_cumulative_stats.NSO_O += cs.NSO_O;
                // Multiplying each group's average by its NBB restores the group's sum, so the
                // division below gives the mean over all bad beats; the suckout lines work the
                // same way with NSO.
                total_cumulative_stats.abb_cw += cs.abb_cw * cs.NBB;
                total_cumulative_stats.abb_ow += cs.abb_ow * cs.NBB;
                total_cumulative_stats.ABB_F += cs.ABB_F * cs.NBB;
                total_cumulative_stats.aso_cw += cs.aso_cw * cs.NSO;
                total_cumulative_stats.aso_ow += cs.aso_ow * cs.NSO;
                total_cumulative_stats.ASO_F += cs.ASO_F * cs.NSO;
                total_cumulative_stats.NRIBHA += cs.NRIBHA;
                total_cumulative_stats.NRIBHB += cs.NRIBHB;
                total_cumulative_stats.LF1 += cs.LF1;
                total_cumulative_stats.LF2 += cs.LF2;
                total_cumulative_stats.LF3 += cs.LF3;
                total_cumulative_stats.LF4 += cs.LF4;
                total_cumulative_stats.LF += cs.LF;
            }
            
            // Rates are recomputed from the summed counts rather than averaged across groups.
            if (total_cumulative_stats.NBB_O != 0)
            {
                total_cumulative_stats.BBP = total_cumulative_stats.NBB.Value * 100f / total_cumulative_stats.NBB_O;
            }
            if (total_cumulative_stats.NSO_O != 0)
            {
                total_cumulative_stats.SOP = total_cumulative_stats.NSO.Value * 100f / total_cumulative_stats.NSO_O;
            }

            // PC and, further below, the LF values are averaged per group, not per showdown, so a
            // group of 1 showdown weighs as much as a group of 1000.
            if (total_stats != 0)
            {
                total_cumulative_stats.PC = total_cumulative_stats.PC / total_stats;
            }

            if (total_cumulative_stats.NS != 0)
            {
                total_cumulative_stats.AEXWP /= total_cumulative_stats.NS;
            }

            // -1 marks SD and NSD as not computed for the totals row.
            total_cumulative_stats.SD = -1;
            total_cumulative_stats.NSD = -1;

            if (total_cumulative_stats.NBB != 0)
            {
                total_cumulative_stats.abb_cw = total_cumulative_stats.abb_cw / total_cumulative_stats.NBB;
                total_cumulative_stats.abb_ow = total_cumulative_stats.abb_ow / total_cumulative_stats.NBB;
                total_cumulative_stats.ABB_F = total_cumulative_stats.ABB_F / total_cumulative_stats.NBB;
            }
            if (total_cumulative_stats.NSO != 0)
            {
                total_cumulative_stats.aso_cw = total_cumulative_stats.aso_cw / total_cumulative_stats.NSO;
                total_cumulative_stats.aso_ow = total_cumulative_stats.aso_ow / total_cumulative_stats.NSO;
                total_cumulative_stats.ASO_F = total_cumulative_stats.ASO_F / total_cumulative_stats.NSO;
            }

            if (total_stats != 0)
            {
                total_cumulative_stats.LF1 /= total_stats;
                total_cumulative_stats.LF2 /= total_stats;
                total_cumulative_stats.LF3 /= total_stats;
                total_cumulative_stats.LF4 /= total_stats;
                total_cumulative_stats.LF /= total_stats;
            }

            return total_cumulative_stats;
        }

        /// <summary>
        /// Loads the embedded head-up odds resource into the static prob_lookup. Each line holds
        /// key,wp1,eq1,wp2,eq2 with invariant-culture numbers. Lines with fewer than five fields or
        /// with unparseable numbers are skipped silently, and a repeated key keeps the last line's
        /// values. If the resource is missing, GetManifestResourceStream returns null and the
        /// StreamReader constructor throws, which the Model constructor logs.
        /// </summary>
        public void ReadOddsLookup()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Resource name is the assembly's default namespace, folder and file name joined by
            // dots.
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream("PokerShowdown_BusinessLogic.lookups.OddsLookup7.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        string[] tokens = line.Split(',');
                        string key = tokens[0];
                        // The key is the first field; tokens beyond the fifth are ignored.
                        if (tokens.Length >= 5)
                        {
                            ProbabilitiesHU probabilities = new ProbabilitiesHU();
                            // Invariant culture makes the period the decimal separator whatever
                            // the machine's culture.
                            probabilities.ex_wp_p1 = Convert.ToSingle(tokens[1], CultureInfo.InvariantCulture);
                            probabilities.ex_eq_p1 = Convert.ToSingle(tokens[2], CultureInfo.InvariantCulture);
                            probabilities.ex_wp_p2 = Convert.ToSingle(tokens[3], CultureInfo.InvariantCulture);
                            probabilities.ex_eq_p2 = Convert.ToSingle(tokens[4], CultureInfo.InvariantCulture);
                            // Each constructor call rewrites entries in the static table.
                            prob_lookup[key] = probabilities;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Computes every processable player's expected win percentage and equity before the flop
        /// and after each of flop, turn and river that are present. It appends one PlayerRound per
        /// stage to each player's rounds, then marks favorites for the game's current round. For
        /// two players, prob_lookup is tried first with the evaluator as fallback; three or more
        /// always go to the evaluator, and fewer than two throws.
        /// </summary>
        public void EvaluatePlayerOdds(Game current_game)
        {
            int number_cards = 0;
            string cards = String.Empty;
            PokerEvalStandard.PokerEvalStandard evaluator = new PokerEvalStandard.PokerEvalStandard();

            // Fifteen slots, filled by the table or the evaluator. Slot i belongs to the i-th
            // processable player in the players dictionary's enumeration order, which is the same
            // order used when reading them back.
            PlayerOdds[] player_odds = new PlayerOdds[15];
            for (int i = 0; i < player_odds.Length; i++)
            {
                player_odds[i] = new PlayerOdds();
            }

            List<List<string>> hands = new List<List<string>>();
            List<List<Tuple<byte, byte>>> hand_codes = new List<List<Tuple<byte, byte>>>();

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player player = entry.Value;
                if (player.processable)
                {
                    List<string> hand = new List<string>();
                    // Each hand is listed in both card orders, because a table key may put either
                    // card first.
                    hand.Add(player.hole_cards[0] + " " + player.hole_cards[1]);
                    hand.Add(player.hole_cards[1] + " " + player.hole_cards[0]);

                    List<Tuple<byte, byte>> codes = new List<Tuple<byte, byte>>();
                    codes.Add(Tuple.Create(reverse_hand_lookup[player.hole_cards[0]], reverse_hand_lookup[player.hole_cards[1]]));
                    codes.Add(Tuple.Create(reverse_hand_lookup[player.hole_cards[1]], reverse_hand_lookup[player.hole_cards[0]]));

                    hands.Add(hand);
                    hand_codes.Add(codes);
                }
            }

            // Two card entries per player; the separator and each board card add one more below.
            number_cards = hands.Count * 2;
            for (int i = 0; i < hands.Count; i++)
            {
                cards += hands[i][0];
                if (i != hands.Count - 1)
                {
                    cards += " ";
                }
            }

            // The eight keys cover both players in both positions and both card orders, so a table
            // row stored in any of these orders matches.
            if (hands.Count == 2)
            {
                // the first four keys list the first player first, the last four list the second player first
                string[] keys = new string[]
                {
                    hands[0][0] + " " + hands[1][0],
                    hands[0][0] + " " + hands[1][1],
                    hands[0][1] + " " + hands[1][0],
                    hands[0][1] + " " + hands[1][1],
                    hands[1][0] + " " + hands[0][0],
                    hands[1][0] + " " + hands[0][1],
                    hands[1][1] + " " + hands[0][0],
                    hands[1][1] + " " + hands[0][1]
                };

                bool found = false;
                for (int k = 0; k < keys.Length && !found; k++)
                {
                    ProbabilitiesHU probabilities;
                    if (prob_lookup.TryGetValue(keys[k], out probabilities))
                    {
                        found = true;
                        // Interlocked because several file tasks may raise the same instance's
                        // counter at once.
                        System.Threading.Interlocked.Increment(ref cache_hits);

                        // A row gives its first-listed player's odds as p1, so a key from the
                        // second group (indexes 4 to 7) swaps which player receives p1.
                        int first = k < 4 ? 0 : 1;
                        int second = 1 - first;
                        player_odds[first].expected_win_percentage = probabilities.ex_wp_p1;
                        player_odds[first].expected_equity = probabilities.ex_eq_p1;
                        player_odds[second].expected_win_percentage = probabilities.ex_wp_p2;
                        player_odds[second].expected_equity = probabilities.ex_eq_p2;
                    }
                }

                if (!found)
                {
                    System.Threading.Interlocked.Increment(ref cache_misses);
                    // keys[0] lists the two hands in dictionary order, the same text that cards
                    // holds, so evaluator slots 0 and 1 line up with the players.
                    evaluator.CalculatePlayerOdds(keys[0], number_cards, player_odds);
                }
            }
            else if (hands.Count > 2)
            {
                evaluator.CalculatePlayerOdds(cards, number_cards, player_odds);
            }
            else
            {
                // Zero or one player with known cards cannot be compared.
                throw new Exception("only 1 player with known hole cards");
            }

            // The first entry appended to each player's rounds holds these pre-board odds.
            int index = 0;
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player player = entry.Value;
                if (player.processable)
                {
                    player.rounds.Add(new PlayerRound(player_odds[index].expected_win_percentage, player_odds[index].expected_equity, player_odds[index].boards_evaluated));
                    index++;
                }
            }

            // After the separator, board cards are appended one by one, each followed by a space.
            cards += " -- ";
            number_cards++;

            // Card count at which three board cards are present: two per player, one for the
            // separator and three for the flop. With two players this is 8, and the turn and river
            // give 9 and 10. number_processable_players must equal the number of hands found
            // above, or no later stage matches.
            int flop_cards = current_game.number_processable_players * 2 + 1 + 3;
            foreach (string card in current_game.board)
            {
                cards = cards + card + " ";
                number_cards++;

                // Each stage evaluates the whole string so far, so the turn evaluation still
                // includes the flop cards.
                if (number_cards == flop_cards ||
                    number_cards == flop_cards + 1 ||
                    number_cards == flop_cards + 2)
                {
                    evaluator.CalculatePlayerOdds(cards, number_cards, player_odds);

                    // Read back in the same dictionary order as the hands were built, appending
                    // one more PlayerRound per stage.
                    int round_index = 0;
                    foreach (KeyValuePair<string, Player> entry in current_game.players)
                    {
                        Player player = entry.Value;
                        if (player.processable)
                        {
                            player.rounds.Add(new PlayerRound(player_odds[round_index].expected_win_percentage, player_odds[round_index].expected_equity, player_odds[round_index].boards_evaluated));
                            round_index++;
                        }
                    }
                }
            }

            // Indexes rounds by current_game.round, so at least that many stages must have been
            // appended.
            DetermineRoundFavorite(current_game, current_game.round);
        }

        /// <summary>
        /// Returns every stored showdown keyed by GetKey; a repeated key makes ToDictionary throw.
        /// </summary>
        public Dictionary<string, Showdowns> getShowdownDictionary()
        {
            return _repo.Showdowns.AsEnumerable().ToDictionary(x => x.GetKey(), x => x);
        }

        /// <summary>
        /// Loads every stored showdown into a list.
        /// </summary>
        public List<Showdowns> getShowdownList()
        {
            return _repo.Showdowns.ToList();
        }

        /// <summary>
        /// Removes the repository's data through DeleteData.
        /// </summary>
        public void DeletePSDatabaseData()
        {
            _repo.DeleteData();
        }

        /// <summary>
        /// Rates a call as good or bad for a processable player. Pot odds are the player's
        /// available_pot over the call, and EV is pot odds times equity as a fraction, minus 1.
        /// With a pot of 30, a call of 10 and equity 40, odds are 3 and EV is 0.2, which is good;
        /// equity 20 gives -0.4, which is bad. It reads available_pot as it stands, so whether
        /// ProcessCall ran first changes the ratio.
        /// </summary>
        public void EvaluateCall(Game current_game, float call_amount, Player current_player)
        {
            if (current_player.processable)
            {
                float available_pot = current_player.available_pot;
                float amount = call_amount;
                float pot_odds = available_pot / amount;
                float expected_value = pot_odds * current_player.rounds[(int)current_game.round]._expected_equity / 100f - 1f;

                current_player.rounds[(int)current_game.round].pot_odds_bet = pot_odds;
                current_player.rounds[(int)current_game.round].expected_value_bet = expected_value;

                // An equity of 50 or more counts as good whatever the EV.
                if (current_player.rounds[(int)current_game.round]._expected_equity >= 50 || expected_value > 0)
                {
                    current_player.number_good_bets++;
                    current_player.rounds[(int)current_game.round].good_bet = 1;
                }
                else
                {
                    current_player.number_bad_bets++;
                    current_player.rounds[(int)current_game.round].bad_bet = 1;
                }

                // Appends a line to the hand history with the amount, equity, pot, odds, EV,
                // running bad/good counts and the favorite flag.
                current_game.hand_history.AppendLine(String.Format("### {0} ({1},{2}): AMT: {3}, EXEQ: {4}, APOT: {5}, PO: {6}, EV: {7}, BB: {8}, GB: {9}, FAV: {10}",
                    current_player._player_name, current_player.hole_cards[0], current_player.hole_cards[1], amount,
                    current_player.rounds[(int)current_game.round]._expected_equity, available_pot, pot_odds, expected_value,
                    current_player.number_bad_bets, current_player.number_good_bets, current_player.rounds[(int)current_game.round].favorite));
            }
        }

        /// <summary>
        /// Same rating as EvaluateCall, except the bet is added to the pot first.
        /// </summary>
        public void EvaluateBet(Game current_game, float bet_amount, Player current_player)
        {
            if (current_player.processable)
            {
                // A pot of 20 and a bet of 10 give a total of 30 and pot odds of 3.
                float total_pot = current_player.available_pot + bet_amount;
                float amount = bet_amount;
                float pot_odds = total_pot / amount;
                float expected_value = pot_odds * current_player.rounds[(int)current_game.round]._expected_equity / 100f - 1f;

                current_player.rounds[(int)current_game.round].pot_odds_bet = pot_odds;
                current_player.rounds[(int)current_game.round].expected_value_bet = expected_value;

                if (current_player.rounds[(int)current_game.round]._expected_equity >= 50 || expected_value > 0)
                {
                    current_player.number_good_bets++;
                    current_player.rounds[(int)current_game.round].good_bet = 1;
                }
                else
                {
                    current_player.number_bad_bets++;
                    current_player.rounds[(int)current_game.round].bad_bet = 1;
                }

                current_game.hand_history.AppendLine(String.Format("### {0} ({1},{2}): AMT: {3}, EXEQ: {4}, APOT: {5} ({6}+{7}), PO: {8}, EV: {9}, BB: {10}, GB: {11}, FAV: {12}",
                    current_player._player_name, current_player.hole_cards[0], current_player.hole_cards[1], amount,
                    current_player.rounds[(int)current_game.round]._expected_equity, total_pot, current_player.available_pot, bet_amount,
                    pot_odds, expected_value, current_player.number_bad_bets, current_player.number_good_bets,
                    current_player.rounds[(int)current_game.round].favorite));
            }
        }

        /// <summary>
        /// Same rating for a raise: the amount risked is the call plus the raise, while only the
        /// raise is added to the pot.
        /// </summary>
        public void EvaluateRaise(Game current_game, float call_amount, float bet_amount, Player current_player)
        {
            if (current_player.processable)
            {
                float total_pot = current_player.available_pot + bet_amount;
                // A pot of 40, a call of 10 and a raise of 20 give 60 / 30 = 2 pot odds. Equity 40
                // then gives an EV of -0.2, so the raise is bad unless equity is 50 or more.
                float amount = call_amount + bet_amount;
                float pot_odds = total_pot / amount;
                float expected_value = pot_odds * current_player.rounds[(int)current_game.round]._expected_equity / 100f - 1f;

                current_player.rounds[(int)current_game.round].pot_odds_bet = pot_odds;
                current_player.rounds[(int)current_game.round].expected_value_bet = expected_value;

                if (current_player.rounds[(int)current_game.round]._expected_equity >= 50 || expected_value > 0)
                {
                    current_player.number_good_bets++;
                    current_player.rounds[(int)current_game.round].good_bet = 1;
                }
                else
                {
                    current_player.number_bad_bets++;
                    current_player.rounds[(int)current_game.round].bad_bet = 1;
                }

                current_game.hand_history.AppendLine(String.Format("### {0} ({1},{2}): AMT: {3}, EXEQ: {4}, APOT: {5} ({6}+{7}), PO: {8}, EV: {9}, BB: {10}, GB: {11}, FAV: {12}",
                    current_player._player_name, current_player.hole_cards[0], current_player.hole_cards[1], amount,
                    current_player.rounds[(int)current_game.round]._expected_equity, total_pot, current_player.available_pot, bet_amount,
                    pot_odds, expected_value, current_player.number_bad_bets, current_player.number_good_bets,
                    current_player.rounds[(int)current_game.round].favorite));
            }
        }

        /// <summary>
        /// Counts players who have not folded. On the river it also marks each of them
        /// went_to_showdown, which DetermineProcessablePlayers and CountNumberAtShowdown rely on.
        /// </summary>
        public int CountPlayersInHand(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                Player player = entry.Value;
                if (player.folded == 0)
                {
                    count++;
                    if (current_game.round == GameRound.River)
                    {
                        player.went_to_showdown = true;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Counts players already marked by DetermineProcessablePlayers.
        /// </summary>
        public int CountProcessablePlayers(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.processable)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts players whose allin flag is set. EvaluateRIBH skips its rules whenever this count
        /// is non-zero.
        /// </summary>
        public int CountAllinPlayers(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                if (entry.Value.allin != 0)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
