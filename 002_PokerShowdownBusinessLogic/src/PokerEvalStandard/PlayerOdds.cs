namespace PokerEvalStandard
{
    /// <summary>
    /// One player's figures over every board the evaluator dealt. Both percentages run from 0 to
    /// 100.
    /// </summary>
    public class PlayerOdds
    {
        // percent of boards the player wins outright
        public float expected_win_percentage;
        // percent of the pot, with a tied board shared between its winners
        public float expected_equity;
        public int boards_evaluated;
    }
}
