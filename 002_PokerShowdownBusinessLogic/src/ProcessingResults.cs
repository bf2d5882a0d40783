/*
 * Gathers the totals of one processing run: counts of directories, files, games, showdowns and
 * hand histories, cache hits and misses, elapsed time, derived rates, caught exception messages
 * and the records produced. Partial results are merged with AccumulateResults, which adds the
 * counts and works both rates out again from the merged totals, and ToString prints a summary of
 * the main figures.
 */
using System;
using System.Collections.Generic;

namespace PokerShowdown_BusinessLogic
{
    public class ProcessingResults
    {
        public List<string> exceptions;
        /// <summary>
        /// Not set in the constructor, so it starts as TimeSpan.Zero until a run assigns it.
        /// </summary>
        public TimeSpan processing_time;
        public int number_directories;
        public int total_number_files;
        public int number_showdown_inserts;
        public int number_showdown_updates;
        public int number_hand_history_inserts;
        public int number_hand_history_updates;
        public int number_showdowns_found;
        public int duplicate_games;
        public int cache_hits;
        public int cache_misses;
        public float cache_hit_percentage;
        public int number_games_processed;
        public int total_number_games;
        public float games_per_second;
        public int number_files_processed;
        public int number_files_moved;

        /// <summary>
        /// Both record lists are created at declaration, so every instance starts with empty,
        /// non-null lists.
        /// </summary>
        public List<Showdowns> Showdowns = new List<Showdowns>();
        public List<Handhistories> HandHistories = new List<Handhistories>();

        public ProcessingResults()
        {
            exceptions = new List<string>();
            number_directories = 0;
            total_number_files = 0;
            number_showdowns_found = 0;
            number_showdown_inserts = 0;
            number_showdown_updates = 0;
            number_hand_history_inserts = 0;
            number_hand_history_updates = 0;
            duplicate_games = 0;
            cache_hits = 0;
            cache_misses = 0;
            cache_hit_percentage = 0;
            number_games_processed = 0;
            total_number_games = 0;
            games_per_second = 0;
            number_files_processed = 0;
            number_files_moved = 0;
        }

        /// <summary>
        /// Folds another run's results into this one. Counts and the elapsed time are added
        /// together, the rates are worked out again from the totals, and exceptions, showdowns and
        /// hand histories are appended after the existing entries.
        /// </summary>
        public void AccumulateResults(ProcessingResults rhs)
        {
            // AddRange appends references, so the same exception strings and record objects then
            // sit in both results.
            exceptions.AddRange(rhs.exceptions);
            processing_time += rhs.processing_time;
            number_directories += rhs.number_directories;
            total_number_files += rhs.total_number_files;
            number_showdown_inserts += rhs.number_showdown_inserts;
            number_showdown_updates += rhs.number_showdown_updates;
            number_hand_history_inserts += rhs.number_hand_history_inserts;
            number_hand_history_updates += rhs.number_hand_history_updates;
            number_showdowns_found += rhs.number_showdowns_found;
            duplicate_games += rhs.duplicate_games;
            cache_hits += rhs.cache_hits;
            cache_misses += rhs.cache_misses;
            // Computed from the summed hits and misses, not by averaging two percentages; 30 hits
            // and 10 misses give 30*100/40 = 75. With no hits and no misses the float division
            // gives NaN instead of throwing.
            cache_hit_percentage = (float)cache_hits * 100 / ((float)cache_hits + cache_misses);
            number_games_processed += rhs.number_games_processed;
            total_number_games += rhs.total_number_games;
            // Uses total_number_games, not number_games_processed, over the merged elapsed time;
            // 600 games over 120 seconds give 5. A zero total time yields infinity or NaN rather
            // than an exception.
            games_per_second = total_number_games / (float)processing_time.TotalSeconds;
            number_files_processed += rhs.number_files_processed;
            number_files_moved += rhs.number_files_moved;
            this.Showdowns.AddRange(rhs.Showdowns);
            this.HandHistories.AddRange(rhs.HandHistories);
        }

        public override string ToString()
        {
            // The whole minutes, hours included, and the Seconds part are printed, each padded to
            // two digits. For example, 1 hour 2 minutes 7 seconds prints as "62 minutes, 07 seconds".
            string results = string.Format("Processing Time: {0:00} minutes, {1:00} seconds, for {2} games ({3} games/sec)\n",
                (int)processing_time.TotalMinutes, processing_time.Seconds, total_number_games, games_per_second);
            results += string.Format("Number Files Processed: {0}\n", number_files_processed);
            results += string.Format("Number Files Moved: {0}\n", number_files_moved);
            results += string.Format("Number Showdowns Found {0}\n", number_showdowns_found);
            results += string.Format("Number Showdowns Added: {0}\n", number_showdown_inserts);
            results += string.Format("Number Showdowns Updated: {0}\n", number_showdown_updates);
            results += string.Format("Number HandHistories Added: {0}\n", number_hand_history_inserts);
            results += string.Format("Number HandHistories Updated: {0}\n", number_hand_history_updates);
            // Only the exception count is printed; directories, file totals, duplicates, cache
            // figures and games processed do not appear in the summary.
            results += string.Format("Number Exceptions: {0}\n", exceptions.Count);
            return results;
        }
    }
}
