namespace PokerEvalStandard
{
    /// <summary>
    /// Stored heads-up preflop figures for one key: p1 is the hand listed first, p2 the second.
    /// </summary>
    public class ProbabilitiesHU
    {
        public float ex_wp_p1;
        public float ex_eq_p1;
        public float ex_wp_p2;
        public float ex_eq_p2;
    }
}
