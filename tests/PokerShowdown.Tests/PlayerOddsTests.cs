/*
 * Checks the odds that Model.EvaluatePlayerOdds writes into each player's per-round records, using
 * games built in memory instead of parsed hand histories. MakeGame seats one player per hand
 * string and sets the round from the board size. Round reads back one player's figures for a
 * street, and each test compares win percentage, equity, boards evaluated and the favorite flag
 * against fixed values. The cache_hits and cache_misses counters show whether a heads-up preflop
 * matchup was answered from the lookup table or by running the evaluator.
 */
using System.Linq;
using PokerShowdown_BusinessLogic;
using PokerShowdown_Stubs;
using Xunit;

namespace PokerShowdown.Tests
{
    /// <summary>
    /// Odds as the parsers obtain them, through Model.EvaluatePlayerOdds and the evaluator and
    /// lookup table behind it.
    /// </summary>
    public class PlayerOddsTests
    {
        /// <summary>
        /// 52 cards less the four hole cards leaves 48, and 48 choose 5 is 1,712,304 possible
        /// boards.
        /// </summary>
        private const int HEADS_UP_PREFLOP_BOARDS = 1712304;

        /// <summary>
        /// Each hand is a space-separated pair of cards, and board is space-separated cards or
        /// empty; player i is named "player" + i.
        /// </summary>
        private static Game MakeGame(string board, params string[] hands)
        {
            Game game = new Game("PS");
            for (int i = 0; i < hands.Length; i++)
            {
                Player player = new Player("player" + i, "PS", 100, i + 1);
                player.hole_cards.AddRange(hands[i].Split(' '));
                // Each player is marked processable, and number_processable_players is kept equal
                // to the hand count so that every hand takes part in the evaluation.
                player.processable = true;
                game.players[player._player_name] = player;
            }
            game.number_processable_players = hands.Length;
            if (board.Length > 0)
            {
                game.board.AddRange(board.Split(' '));
            }
            // An empty board means preflop; otherwise a board of 3, 4 or 5 cards becomes round
            // value 1, 2 or 3.
            game.round = game.board.Count == 0 ? GameRound.Preflop : (GameRound)(game.board.Count - 2);
            return game;
        }

        private static PlayerRound Round(Game game, int player, GameRound round)
        {
            // The player index is the position in players.Values, and a player's rounds list is
            // indexed by the round's enum value.
            return game.players.Values.ElementAt(player).rounds[(int)round];
        }

        [Fact]
        public void HeadsUpPreflopAcesAgainstKingsIsEvaluatedOverEveryBoard()
        {
            Model model = new Model(new InMemoryShowdownRepository());
            Game game = MakeGame("", "As Ad", "Kc Ks");

            model.EvaluatePlayerOdds(game);

            // One miss shows that this heads-up preflop matchup was looked up in the table, not
            // found, and then evaluated.
            Assert.Equal(1, model.cache_misses);
            Assert.Equal(81.715f, Round(game, 0, GameRound.Preflop)._expected_win_percentage, 3);
            Assert.Equal(17.823f, Round(game, 1, GameRound.Preflop)._expected_win_percentage, 3);
            // The win percentages add up to 99.538, which leaves 0.462 for ties, while equity
            // splits ties so that the two shares total 100.
            Assert.Equal(100f, Round(game, 0, GameRound.Preflop)._expected_equity + Round(game, 1, GameRound.Preflop)._expected_equity, 3);
            Assert.Equal(HEADS_UP_PREFLOP_BOARDS, Round(game, 0, GameRound.Preflop)._boards_evaluated);
            Assert.Equal(1, Round(game, 0, GameRound.Preflop).favorite);
        }

        [Fact]
        public void EachStreetCountsItsBoardsAndATieOnTheRiverSplitsThePot()
        {
            Model model = new Model(new InMemoryShowdownRepository());
            // Both players hold an ace-high straight once the river falls.
            Game game = MakeGame("Ah Ks Qs 2d Th", "Jc 3d", "Jd 4c");

            model.EvaluatePlayerOdds(game);

            // With a five-card board the player gets a record for preflop and for each of the
            // three later streets.
            Assert.Equal(4, game.players["player0"].rounds.Count);
            // After the flop 45 cards are unseen, and 45 choose 2 gives 990 turn-and-river pairs;
            // after the turn 44 rivers remain; on the river the actual board is the only one.
            Assert.Equal(990, Round(game, 0, GameRound.Flop)._boards_evaluated);
            Assert.Equal(44, Round(game, 0, GameRound.Turn)._boards_evaluated);
            Assert.Equal(1, Round(game, 0, GameRound.River)._boards_evaluated);
            for (int player = 0; player < 2; player++)
            {
                // A tie counts as no outright win but gives each player half the equity, and both
                // players are flagged favorite.
                Assert.Equal(0f, Round(game, player, GameRound.River)._expected_win_percentage);
                Assert.Equal(50f, Round(game, player, GameRound.River)._expected_equity);
                Assert.Equal(1, Round(game, player, GameRound.River).favorite);
            }
        }

        [Fact]
        public void ThreeWayHandGoesToTheEvaluatorAndSharesTheWholePot()
        {
            Model model = new Model(new InMemoryShowdownRepository());
            Game game = MakeGame("", "Ah Ad", "Kh Kd", "Qh Qd");

            model.EvaluatePlayerOdds(game);

            // Neither counter moves, so three-way hands skip the lookup table entirely.
            Assert.Equal(0, model.cache_hits + model.cache_misses);
            float[] equity = Enumerable.Range(0, 3).Select(p => Round(game, p, GameRound.Preflop)._expected_equity).ToArray();
            Assert.Equal(100f, equity.Sum(), 3);
            Assert.True(equity[0] > equity[1] && equity[1] > equity[2]);
            Assert.Equal(67.47f, Round(game, 0, GameRound.Preflop)._expected_win_percentage, 2);
            // Six hole cards leave 46 cards, and 46 choose 5 is 1,370,754 boards, checked here for
            // the third player.
            Assert.Equal(1370754, Round(game, 2, GameRound.Preflop)._boards_evaluated);
        }

        [Fact]
        public void LookupHitWithTheKeyInReversedOrderGivesEachPlayerHisOwnFigures()
        {
            Model model = new Model(new InMemoryShowdownRepository());
            // The table holds "Ah Ad Kh Kd"; here the kings are the first player.
            Game game = MakeGame("", "Kd Kh", "Ah Ad");

            model.EvaluatePlayerOdds(game);

            // The reversed key still hits, and the figures are swapped so that the kings player
            // gets the smaller share and the aces player the larger one.
            Assert.Equal(1, model.cache_hits);
            Assert.Equal(0, model.cache_misses);
            Assert.Equal(17.092f, Round(game, 0, GameRound.Preflop)._expected_win_percentage, 3);
            Assert.Equal(17.363f, Round(game, 0, GameRound.Preflop)._expected_equity, 3);
            Assert.Equal(82.365f, Round(game, 1, GameRound.Preflop)._expected_win_percentage, 3);
            Assert.Equal(1, Round(game, 1, GameRound.Preflop).favorite);
        }
    }
}
