/*
 * Tests luck statistics, exclusion rules, hand-history output and deletion against a Model backed
 * by InMemoryShowdownRepository. Showdowns come either from sample histories scanned through
 * HandHistoryScanTests.Scan or from Showdowns objects built by hand. CalculateCumulativeStats
 * groups the showdown list into player-and-period rows, and CalculateCumulativeDBStats folds those
 * rows into one totals row. DetermineIfShowdownExcluded sets exclude and ExcludeReason on a
 * showdown according to the options it is given.
 */
using System.Collections.Generic;
using System.Linq;
using PokerShowdown_BusinessLogic;
using PokerShowdown_Stubs;
using Xunit;

namespace PokerShowdown.Tests
{
    /// <summary>
    /// What the program does with stored showdowns: luck statistics, the exclusion rules, the hand
    /// history of a showdown and deleting the data.
    /// </summary>
    public class ShowdownStatisticsTests
    {
        /// <summary>
        /// groups is the expected number of player-period rows for a mode, and periods is the
        /// number of distinct timestamps among them: 8 rows over 4 days, 7 rows over 2 months, and
        /// 6 rows under one timestamp.
        /// </summary>
        [Theory]
        [InlineData("Per_Day", 8, 4)]
        [InlineData("Per_Month", 7, 2)]
        [InlineData("All_Time", 6, 1)]
        public void CumulativeStatisticsGroupPerPeriodAndTotalEveryGroup(string mode, int groups, int periods)
        {
            Model model = new Model(new InMemoryShowdownRepository());
            // Both sample sets are scanned into the same model, so the statistics span showdowns
            // from both.
            HandHistoryScanTests.Scan(model, "PokerStars");
            HandHistoryScanTests.Scan(model, "ACR");
            CumulativeStatsOptions options = new CumulativeStatsOptions { mode = mode };

            List<CumulativeStats> stats = model.CalculateCumulativeStats(model.getShowdownList(), options);
            // The totals are computed from the grouped rows, so they have to agree whichever
            // grouping the mode produced.
            CumulativeStats totals = model.CalculateCumulativeDBStats(stats);

            // 12 showdowns, less the four of the two hands where a player mucked.
            Assert.Equal(groups, stats.Count);
            // The NS sum stays at 8 in every mode, which shows that grouping only splits the same
            // showdowns into rows.
            Assert.Equal(8, stats.Sum(s => s.NS));
            Assert.Equal("***TOTALS***", totals.PlayerName);
            Assert.Equal(8, totals.NS);
            Assert.Equal(4, totals.NW);
            Assert.Equal(2, totals.NBB);
            Assert.Equal(2, totals.NSO);
            // Villain2 won at showdown on 20 and 27 November.
            int[] villain = stats.Where(s => s.PlayerName == "Villain2").Select(s => s.NS).ToArray();
            // Per_Day keeps Villain2's two showdowns on separate days as two rows of 1, and the
            // coarser modes merge them into one row of 2.
            Assert.Equal(mode == "Per_Day" ? new[] { 1, 1 } : new[] { 2 }, villain);
            Assert.Equal(periods, stats.Select(s => s.Timestamp).Distinct().Count());
        }

        [Fact]
        public void ExclusionRulesFollowTheOptions()
        {
            Model model = new Model(new InMemoryShowdownRepository());
            // defaults keeps the values as constructed, and the later asserts show that these
            // exclude mucked and split-pot showdowns but not the flop-versus-showdown case.
            CumulativeStatsOptions defaults = new CumulativeStatsOptions();
            CumulativeStatsOptions all = new CumulativeStatsOptions
            {
                exclude_mucked_cards = true,
                exclude_split_pot = true,
                exclude_more_flop_players_than_showdown = true
            };
            CumulativeStatsOptions none = new CumulativeStatsOptions
            {
                exclude_mucked_cards = false,
                exclude_split_pot = false,
                exclude_more_flop_players_than_showdown = false
            };

            // Each object differs in one field from a showdown that would otherwise be included,
            // so each rule can be triggered on its own.
            Showdowns one_player = new Showdowns { Npp = 1, Nw = 1, Nas = 2, Nsf = 2 };
            Showdowns mucked = new Showdowns { Npp = 2, Nm = 1, Nw = 1, Nas = 2, Nsf = 2 };
            Showdowns split = new Showdowns { Npp = 2, Nw = 2, Nas = 2, Nsf = 2 };
            Showdowns fewer_at_showdown = new Showdowns { Npp = 2, Nw = 1, Nas = 2, Nsf = 3 };

            // An Npp of 1 excludes the showdown even with every option turned off.
            model.DetermineIfShowdownExcluded(one_player, none);
            Assert.Equal((short?)1, one_player.exclude);
            Assert.Equal("Less than 2 processable players", one_player.ExcludeReason);

            model.DetermineIfShowdownExcluded(mucked, defaults);
            Assert.Equal("Showdown player mucked cards", mucked.ExcludeReason);
            model.DetermineIfShowdownExcluded(split, defaults);
            Assert.Equal("Split pot (more than 1 player won chips)", split.ExcludeReason);
            // Under defaults, the showdown with Nsf 3 against Nas 2 stays included; only the all
            // options exclude it.
            model.DetermineIfShowdownExcluded(fewer_at_showdown, defaults);
            Assert.Equal((short?)0, fewer_at_showdown.exclude);
            model.DetermineIfShowdownExcluded(fewer_at_showdown, all);
            Assert.Equal("More players saw flop than at showdown", fewer_at_showdown.ExcludeReason);

            foreach (Showdowns s in new[] { mucked, split, fewer_at_showdown })
            {
                // Running the same objects again with every option off clears the earlier results,
                // resetting exclude to 0 and the reason to an empty string.
                model.DetermineIfShowdownExcluded(s, none);
                Assert.Equal((short?)0, s.exclude);
                Assert.Equal(string.Empty, s.ExcludeReason);
            }
        }

        [Fact]
        public void HandHistoryOfAShowdownEndsWithItsSummaryAndDeleteEmptiesTheStore()
        {
            // The repository is kept so that the test can pick stored showdowns by GameId and
            // check its HandHistories afterwards.
            InMemoryShowdownRepository repo = new InMemoryShowdownRepository();
            Model model = new Model(repo);
            HandHistoryScanTests.Scan(model, "FullTilt");

            string bad_beat = model.getHandHistory(repo.Showdowns.First(s => s.GameId == 33000000001));
            string no_bad_beat = model.getHandHistory(repo.Showdowns.First(s => s.GameId == 33000000002));

            Assert.StartsWith("Full Tilt Poker Game #33000000001", bad_beat);
            // Line endings are normalised so that the expected ending matches whichever newline
            // the history text uses.
            Assert.EndsWith("### Bad Beat: Hero\n### Suckout: Blue\n", bad_beat.Replace("\r\n", "\n"));
            Assert.Contains("### Hero (Kh,Kd): AMT: 9.9", bad_beat);
            Assert.EndsWith("### Bad Beat: none\n### Suckout: none\n", no_bad_beat.Replace("\r\n", "\n"));

            // Deleting clears both the stored showdowns and the stored hand histories.
            model.DeletePSDatabaseData();

            Assert.Empty(model.getShowdownList());
            Assert.Empty(repo.HandHistories);
        }
    }
}
