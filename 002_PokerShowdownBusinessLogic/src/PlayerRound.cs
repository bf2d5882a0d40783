/*
 * Carries one player's figures for a single betting round: win percentage and equity with the
 * number of boards behind them, pot odds and expected values for calling and for betting, and
 * small integer markers for bad beats, suckouts, bet quality, favourite status and hand rank.
 */
namespace PokerShowdown_BusinessLogic
{
    public class PlayerRound
    {
        public int chip_count;
        public int bad_beat;
        public int suckout;
        public int good_bet;
        public int bad_bet;
        public int _boards_evaluated;

        public float _expected_win_percentage;
        public float _expected_equity;

        public float pot_odds_call;
        public float expected_value_call;
        public float pot_odds_bet;
        public float expected_value_bet;

        public int favorite;
        public int hand_rank;

        /// <summary>
        /// Only the three given values are set; every other field keeps its zero default.
        /// </summary>
        public PlayerRound(float expected_win_percentage, float expected_equity, int boards_evaluated)
        {
            _expected_win_percentage = expected_win_percentage;
            _expected_equity = expected_equity;
            _boards_evaluated = boards_evaluated;
		}

        public PlayerRound()
        {
            chip_count = 0;
            good_bet = 0;
            bad_bet = 0;
            _boards_evaluated = 0;
            _expected_win_percentage = 0.0f;
            _expected_equity = 0.0f;
            pot_odds_call = 0.0f;
            expected_value_call = 0.0f;
            pot_odds_bet = 0.0f;
            expected_value_bet = 0.0f;
            favorite = 0;
            hand_rank = 0;
        }
    }
}
