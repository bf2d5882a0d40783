/*
 * Holds the per-game state of one player in a hand: identity, seat and chip amounts, many integer
 * flags and counters for bad beats, suckouts and bet quality, plus hole cards and a list of
 * per-round results. The parameterless constructor zeroes the numeric fields and creates the two
 * lists, and the four-argument constructor runs it first, then fills in name, site, chips and
 * seat. Two enums give the betting rounds and a numbered scale of hand kinds.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PokerEvalStandard;

namespace PokerShowdown_BusinessLogic
{
    public enum GameRound { Preflop = 0, Flop = 1, Turn = 2, River = 3, NumberRounds = 4 } // numerical order corresponds to order in the game, so we can use this to index array of time periods

    /// <summary>
    /// Values are numbered 0 to 12 in the listed order, so a cast to int gives an order that can be
    /// compared directly.
    /// </summary>
    public enum HandRanks { Nothin = 0, PocketPair = 1, BigPocketPair = 2, Pair = 3, TopPair = 4,
        OverPair = 5, TwoPair = 6, Set = 7, Straight = 8, Flush = 9, FullHouse = 10, FourOfAKind = 11, StraightFlush = 12 }

    public class Player
    {
        public string _player_name;
        public string site;
        public int m_player_id;
        public int m_site_id;
        public bool went_to_showdown;
        public bool mucked_cards;
        
        public int _seat;
        public float amt_before;
        public float amt_blind;
        // Bets, calls and raises of the current round, blinds and antes left out.
        public float amt_in_round;
        public float amt_ante;
        public int won_game;
        public int is_this_me;
        public int folded;
        public int allin;
        public int bet_called_flag;
        public int stop_updates;
        public float available_pot;
        public float bet_to_be_called;
        public float original_wager;
        public float amount_put_in_pot;
        public float _chip_count;
        public int cannot_be_bad_beat_flag;
        public int cannot_be_suckout_flag;
        public int bad_beat_opportunity_flag;
        public int suckout_opportunity_flag;
        public int bad_beat_flag;
        public int suckout_flag;
        public int headsup_flag;
        public int pf_allin_flag;
        public float expected_win_percentage;
        public float expected_equity;
        public float opponent_expected_equity;
        public float available_chips;
        public int bad_beat_draws;
        public int suckout_draws;
        public int number_bad_bets;
        public int number_good_bets;
        public float bad_beat_factor;
        public float suckout_factor;
        public float bad_beat_odds_weight;
        public float bad_beat_chips_weight;
        public float suckout_odds_weight;
        public float suckout_chips_weight;
        public int good_bet_by_player;
        public int bad_bet_by_player;
        public int good_bet_by_opponent;
        public int bad_bet_by_opponent;
        public float amount_collected;
        public int ribha;
        public int ribhb;
        public bool processable;

        public List<string> hole_cards;

        // Betting rounds for the player
        public List<PlayerRound> rounds;

		// Constructor
		public Player(string player_name, string site, float chip_count, int seat) : this()
        {
            this._player_name = player_name;
            this.site = site;
            this._chip_count = chip_count;
            this._seat = seat;
        }

        /// <summary>
        /// Sets the numeric fields to zero and the flags to false; _player_name and site stay null,
        /// so two players built this way count as equal under Equals, since null == null holds for
        /// strings.
        /// </summary>
        public Player()
        {
            // initialize members
            m_player_id = 0;
            m_site_id = 0;
            went_to_showdown = false;
            mucked_cards = false;
            _seat = 0;
            amt_before = 0;
            amt_blind = 0;
            amt_in_round = 0;
            amt_ante = 0;
            won_game = 0;
            is_this_me = 0;
            folded = 0;
            allin = 0;
            bet_called_flag = 0;
            stop_updates = 0;
            available_pot = 0;
            bet_to_be_called = 0;
            original_wager = 0;
            amount_put_in_pot = 0;
            _chip_count = 0;
            cannot_be_bad_beat_flag = 0;
            cannot_be_suckout_flag = 0;
            bad_beat_opportunity_flag = 0;
            suckout_opportunity_flag = 0;
            bad_beat_flag = 0;
            suckout_flag = 0;
            headsup_flag = 0;
            pf_allin_flag = 0;
            expected_win_percentage = 0.0f;
            expected_equity = 0.0f;
            opponent_expected_equity = 0.0f;
            available_chips = 0;
            bad_beat_draws = 0;
            suckout_draws = 0;
            number_bad_bets = 0;
            number_good_bets = 0;
            bad_beat_factor = 0;
            suckout_factor = 0;
            bad_beat_odds_weight = 0;
            bad_beat_chips_weight = 0;
            suckout_odds_weight = 0;
            suckout_chips_weight = 0;
            amount_collected = 0;
            ribha = 0;
            ribhb = 0;
            processable = false;
            // Hole cards start empty, and nothing here limits how many are added.
            hole_cards = new List<string>();
            // The argument is only a capacity: the list starts with no PlayerRound entries, so
            // rounds[(int)GameRound.Flop], index 1, throws until rounds have been added.
            rounds = new List<PlayerRound>((int)GameRound.NumberRounds);
        }

        /// <summary>
        /// Players match on _player_name alone, compared as strings with ==, and other must not be
        /// null. This overloads rather than overrides Equals, so collections that use default
        /// equality still compare Player objects by reference.
        /// </summary>
        public bool Equals(Player other)
        {
			bool eq = false;
			if (_player_name == other._player_name)
			{
				eq = true;
			}

            return eq;
        }

    }
}
