/*
 * Scans the folder named by the first argument into a Model over an in-memory repository, so every
 * run starts with no rows. It prints the processing counts and each error cut before its stack
 * trace, then the cumulative statistics for the chosen period, with a totals row worked out from
 * the sorted rows placed first. It ends with the hand history of the showdown whose timestamp is
 * latest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PokerShowdown_BusinessLogic;
using PokerShowdown_Stubs;

namespace ScanFolder
{
    /// <summary>
    /// Does the WPF program's part over the in-memory stand-in for its database: scans one folder,
    /// prints the processing results, the cumulative statistics with the totals row first, and the
    /// hand history of the newest showdown.
    /// Usage: ScanFolder &lt;folder&gt; [Per_Day|Per_Month|All_Time] [--rescan]
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ScanFolder <folder> [Per_Day|Per_Month|All_Time] [--rescan]");
                // A missing folder argument ends the run with exit code 1; a completed run returns
                // 0.
                return 1;
            }

            string folder = args[0];
            bool rescan = args.Contains("--rescan");
            CumulativeStatsOptions options = new CumulativeStatsOptions();
            // The mode is the first argument after the folder that is not "--rescan", so the flag
            // may come before or after it; an absent mode leaves the options' default.
            string mode = args.Skip(1).FirstOrDefault(a => a != "--rescan");
            if (mode != null)
            {
                options.mode = mode;
            }

            Model model = new Model(new InMemoryShowdownRepository());

            ProcessingResults results = await model.ProcessDirectoryAsync(folder, rescan);
            Console.WriteLine("Processing Results:");
            Console.Write(results.ToString());
            foreach (string exception in results.exceptions)
            {
                // Only the text before "Stack trace" is printed, or the whole message when it
                // holds none.
                int stack_trace = exception.IndexOf("Stack trace");
                Console.WriteLine(stack_trace < 0 ? exception : exception.Substring(0, stack_trace).TrimEnd());
            }

            // Sorted and totalled as ViewModel.CalculateCumulativeStats does.
            List<CumulativeStats> cumulative_stats = await model.CalculateCumulativeStatsAsync(model.getShowdownList(), options);
            // All_Time rows are ordered by showdown count, largest first; other modes use
            // CumulativeStats' own comparison.
            if (options.mode == "All_Time")
            {
                cumulative_stats = cumulative_stats.OrderByDescending(n => n.NS).ToList();
            }
            else
            {
                cumulative_stats.Sort();
            }
            List<CumulativeStats> final_stats_list = new List<CumulativeStats>();
            // The totals row is computed from the sorted per-player rows and placed ahead of them.
            final_stats_list.Add(await model.CalculateCumulativeDBStatsAsync(cumulative_stats));
            final_stats_list.AddRange(cumulative_stats);

            Console.WriteLine();
            Console.WriteLine("Cumulative statistics ({0}):", options.mode);
            Console.WriteLine("{0,-14} {1,-8} {2,-14} {3,3} {4,3} {5,6} {6,6} {7,7} {8,7} {9,6}",
                "Player", "Site", "Period", "NS", "NW", "EXNW", "AEXWP", "BB/BBO", "SO/SOO", "LF");
            foreach (CumulativeStats cs in final_stats_list)
            {
                Console.WriteLine("{0,-14} {1,-8} {2,-14} {3,3} {4,3} {5,6:0.00} {6,6:0.00} {7,7} {8,7} {9,6:0.00}",
                    cs.PlayerName, cs.Site, cs.Timestamp, cs.NS, cs.NW, cs.EXNW, cs.AEXWP,
                    cs.NBB + "/" + cs.NBB_O, cs.NSO + "/" + cs.NSO_O, cs.LF);
            }

            // Timestamps are parsed in the current culture; with no showdowns stored this is null
            // and the hand history section is skipped.
            Showdowns newest = model.getShowdownList().OrderByDescending(n => DateTime.Parse(n.timestamp)).FirstOrDefault();
            if (newest != null)
            {
                Console.WriteLine();
                Console.WriteLine("Hand history of the newest showdown ({0} game {1}):", newest.Site, newest.GameId);
                Console.WriteLine(model.getHandHistory(newest));
            }
            return 0;
        }
    }
}
