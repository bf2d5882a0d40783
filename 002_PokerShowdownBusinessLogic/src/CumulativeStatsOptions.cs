/*
 * Holds the filter settings for cumulative statistics, as a mode string and three exclusion flags.
 */
using System.Xml.Serialization;


namespace PokerShowdown_BusinessLogic
{
    public class CumulativeStatsOptions
    {
        public string mode { get; set; }
        public bool exclude_mucked_cards { get; set; }
        public bool exclude_split_pot { get; set; }
        public bool exclude_more_flop_players_than_showdown { get; set; }

        /// <summary>
        /// Defaults: the "All_Time" mode, hands with mucked cards or split pots excluded, and hands
        /// with more flop players than showdown players kept.
        /// </summary>
        public CumulativeStatsOptions()
        {
            mode = "All_Time";
            exclude_mucked_cards = true;
            exclude_split_pot = true;
            exclude_more_flop_players_than_showdown = false;
        }
    }
}
