/*
 * Runs Model over an in-memory repository against sample hand histories kept under the test output
 * folder, one subfolder per site, and checks ProcessingResults counts and the rows stored. Each
 * test builds its own repository and Model, so rows saved by one test never reach another. Scan
 * blocks on the asynchronous folder scan without rescanning subfolders. The helpers look rows up
 * by game id and player and check the fields a bad beat and a set of stored games must carry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PokerShowdown_BusinessLogic;
using PokerShowdown_Stubs;
using Xunit;

namespace PokerShowdown.Tests
{
    /// <summary>
    /// Scanning the sample hand histories as the program does: Model.ProcessDirectoryAsync (or
    /// ProcessStream) over a repository.
    /// </summary>
    public class HandHistoryScanTests
    {
        public static string Folder(string site)
        {
            return Path.Combine(AppContext.BaseDirectory, "HandHistories", site);
        }

        public static ProcessingResults Scan(Model model, string site)
        {
            // Result waits for the scan, so a failure inside it surfaces wrapped in an
            // AggregateException.
            return model.ProcessDirectoryAsync(Folder(site), false).Result;
        }

        private static Showdowns Row(InMemoryShowdownRepository repo, long game_id, string player)
        {
            // Single fails unless exactly one row exists for the game and player, so it also
            // catches duplicated rows.
            return repo.Showdowns.Single(s => s.GameId == game_id && s.PlayerName == player);
        }

        // Both players of a heads-up showdown are stored; the favourite who lost is the bad beat
        // and the player who called badly and won is the suckout.
        private static void AssertBadBeat(InMemoryShowdownRepository repo, long game_id, string bad_beat, string suckout)
        {
            Showdowns beaten = Row(repo, game_id, bad_beat);
            Showdowns winner = Row(repo, game_id, suckout);
            Assert.Equal(new short[] { 1, 1, 0, 0, 0 }, new[] { beaten.Bb, beaten.BbO, beaten.So, beaten.SoO, beaten.Won });
            Assert.Equal(new short[] { 0, 0, 1, 1, 1 }, new[] { winner.Bb, winner.BbO, winner.So, winner.SoO, winner.Won });
            Assert.True(beaten.BbF > 0 && winner.SoF > 0);
        }

        private static void AssertStoredGames(InMemoryShowdownRepository repo, ProcessingResults results, params long[] game_ids)
        {
            Assert.Empty(results.exceptions);
            Assert.Equal(1, results.number_files_processed);
            Assert.Equal(game_ids.Length, results.number_showdowns_found);
            // Each stored showdown is heads-up and gives two rows, one per player, but only one
            // hand history, so game ids are made distinct for the showdown rows and compared
            // sorted.
            Assert.Equal(game_ids.Length * 2, results.number_showdown_inserts);
            Assert.Equal(game_ids, repo.Showdowns.Select(s => s.GameId).Distinct().OrderBy(g => g));
            Assert.Equal(game_ids, repo.HandHistories.Select(h => h.GameId.Value).OrderBy(g => g));
        }

        [Fact]
        public void ScanningPokerStarsStoresTheShowdownsAndMarksTheBadBeat()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);

            ProcessingResults results = Scan(model, "PokerStars");

            // Hand 3 ends before the river; hand 4 is the raise of 0.13 that the small blind
            // calls with 0.18.
            Assert.Equal(4, results.total_number_games);
            AssertStoredGames(repo, results, 250000000001, 250000000002, 250000000004);
            AssertBadBeat(repo, 250000000001, "Hero", "Villain2");
            // The third argument is the number of decimal places both floats are rounded to before
            // comparing.
            Assert.Equal(81.06f, Row(repo, 250000000001, "Hero").ExWp, 2);
            Assert.All(repo.Showdowns.Where(s => s.GameId == 250000000002), s => Assert.Equal(1, s.Nm));
            Assert.Equal(0, Row(repo, 250000000004, "Villain1").Nm);
            Assert.Equal("8h8d", Row(repo, 250000000004, "Villain1").HoleCards);
        }

        [Fact]
        public void ScanningFullTiltStoresTheShowdownsAndMarksTheBadBeat()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);

            ProcessingResults results = Scan(model, "FullTilt");

            Assert.Equal(3, results.total_number_games);
            AssertStoredGames(repo, results, 33000000001, 33000000002);
            AssertBadBeat(repo, 33000000001, "Hero", "Blue");
            Assert.Equal(71.95f, Row(repo, 33000000001, "Hero").ExWp, 2);
            Assert.Equal(1, Row(repo, 33000000002, "Red").Nm);
            Assert.Equal("KcQd", Row(repo, 33000000002, "Red").HoleCards);
            // The stored timestamp is compared with the current culture's string form, so it
            // matches under whatever culture the tests run in.
            Assert.Equal(new DateTime(2026, 11, 21, 21, 47, 52).ToString(), Row(repo, 33000000001, "Hero").timestamp);
        }

        [Fact]
        public void ScanningAcrStoresTheShowdownsAndMarksTheBadBeat()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);

            ProcessingResults results = Scan(model, "ACR");

            // Hand 4 is the stack of 1 that calls 0.15 and then goes all in for 0.80; its start and
            // end lines carry the "ET" suffix.
            Assert.Equal(4, results.total_number_games);
            AssertStoredGames(repo, results, 880000001, 880000002, 880000004);
            AssertBadBeat(repo, 880000001, "Hero", "Ben");
            // Aces against kings is in the lookup table.
            Assert.Equal(1, results.cache_hits);
            Assert.Equal(81.715f, Row(repo, 880000001, "Hero").ExWp, 3);
            Assert.Equal(1, Row(repo, 880000002, "Hero").Nm);
            Assert.Equal(1, Row(repo, 880000004, "Ana").Won);
        }

        [Fact]
        public void HoleCardsOnReceivedCardLinesAndAReRaiseAfterABetAreRead()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);

            ProcessingResults results = Scan(model, "ReceivedCards");

            // Hero's cards are only on "received card:" lines, and Hero mucks at showdown.
            Assert.Empty(results.exceptions);
            Assert.Equal("JhJd", Row(repo, 33000000004, "Hero").HoleCards);
            Assert.Equal("KdKs", Row(repo, 250000000005, "Hero").HoleCards);
            // Hero bets 0.20 on the flop and raises to 1.80, putting in 1.60 more, so the pot of
            // the bad beat is 7.85, or 78.5 big blinds.
            Assert.Equal(78.5f, Row(repo, 33000000004, "Hero").BbCw, 2);
        }

        [Fact]
        public void AmountsAreReadTheSameUnderACultureWithADecimalComma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A decimal comma makes culture-sensitive parsing read "0.13" differently; the old
            // culture is restored in finally so later tests on this thread are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
                ProcessingResults results = Scan(new Model(repo), "PokerStars");

                AssertStoredGames(repo, results, 250000000001, 250000000002, 250000000004);
                Assert.Equal(200.5f, Row(repo, 250000000001, "Hero").BbCw, 2);
                Assert.Equal(81.06f, Row(repo, 250000000001, "Hero").ExWp, 2);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RescanningAFolderReadsTheHandHistoriesOfItsSubfolders()
        {
            Model model = new Model(new InMemoryShowdownRepository());

            // The sample folder holds no file itself, only the site folders.
            ProcessingResults results = model.ProcessDirectoryAsync(Path.Combine(AppContext.BaseDirectory, "HandHistories"), true).Result;

            Assert.Equal(5, results.number_files_processed);
            Assert.Equal(10, results.number_showdowns_found);
        }

        [Fact]
        public void ProcessFilesAsyncGathersTheResultsOfEveryFile()
        {
            Model model = new Model(new InMemoryShowdownRepository());
            ProcessingResults results = new ProcessingResults();

            // The results object is filled in place rather than returned, and the asserts read it
            // directly afterwards.
            model.ProcessFilesAsync(Directory.GetFiles(Folder("ReceivedCards")).ToList(), results);

            Assert.Equal(2, results.number_files_processed);
            Assert.Equal(2, results.number_showdowns_found);
            // Two showdowns give four rows, one per player.
            Assert.Equal(4, results.Showdowns.Count);
        }

        [Fact]
        public void MergedResultsWorkOutTheRateFromTheTotals()
        {
            ProcessingResults total = new ProcessingResults();
            for (int i = 0; i < 2; i++)
            {
                // Each part is 30 games in 10 seconds; merged, 60 games over 20 seconds is still 3
                // per second.
                total.AccumulateResults(new ProcessingResults { total_number_games = 30, processing_time = TimeSpan.FromSeconds(10), games_per_second = 3 });
            }

            Assert.Equal(3, total.games_per_second);
        }

        [Fact]
        public void RescanningAddsNothingAndUpdatesOnlyRowsThatDiffer()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);
            Scan(model, "PokerStars");
            int showdowns = repo.Showdowns.Count();

            ProcessingResults rescan = Scan(model, "PokerStars");

            Assert.Equal(0, rescan.number_showdown_inserts + rescan.number_showdown_updates);
            Assert.Equal(0, rescan.number_hand_history_inserts + rescan.number_hand_history_updates);
            Assert.Equal(showdowns, repo.Showdowns.Count());
            // Distinct keys equal the row count, so the second scan created no duplicate of any
            // showdown.
            Assert.Equal(showdowns, repo.Showdowns.Select(s => s.GetKey()).Distinct().Count());

            // The repository hands out its stored objects, so these edits change the saved rows
            // themselves, as a tracked entity would.
            Showdowns changed = Row(repo, 250000000001, "Hero");
            changed.ExWp = 50;
            repo.HandHistories.First().Hh = "edited";

            rescan = Scan(model, "PokerStars");

            Assert.Equal(1, rescan.number_showdown_updates);
            Assert.Equal(1, rescan.number_hand_history_updates);
            Assert.Equal(0, rescan.number_showdown_inserts);
            // The edited row is updated where it is rather than replaced, and its figure is
            // recomputed from the file.
            Assert.Same(changed, Row(repo, 250000000001, "Hero"));
            Assert.Equal(81.06f, changed.ExWp, 2);
            Assert.StartsWith("PokerStars Hand #", repo.HandHistories.First().Hh);
        }

        [Fact]
        public void ProcessStreamStoresTheShowdownsOfOneFile()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);

            ProcessingResults results;
            // The ACR folder holds one file; using closes the stream once ProcessStream returns.
            using (Stream stream = File.OpenRead(Directory.GetFiles(Folder("ACR")).Single()))
            {
                results = model.ProcessStream(stream);
            }

            Assert.Empty(results.exceptions);
            Assert.Equal(3, results.number_showdowns_found);
            Assert.Equal(6, repo.Showdowns.Count());
            Assert.Equal(3, repo.HandHistories.Count());
            Assert.Equal(1, Row(repo, 880000001, "Hero").Bb);
        }

        [Fact]
        public void AFileOfNoSupportedSiteIsReportedNotThrown()
        {
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);

            ProcessingResults results = Scan(model, "Unsupported");

            // Single also asserts there is exactly one error, and the file is not counted as
            // processed.
            Assert.Contains("Not a hand history of a supported site", Assert.Single(results.exceptions));
            Assert.Equal(0, results.number_files_processed);
            Assert.Empty(repo.Showdowns);
        }
    }
}
