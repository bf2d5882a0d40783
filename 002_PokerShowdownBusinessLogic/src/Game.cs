/*
 * Holds the mutable state of one poker hand: pot, blind and ante amounts, timestamps, button seat,
 * showdown counts, exclusion flags, board cards and players keyed by string. Every constructor
 * chains to the parameterless one, so each collection and StringBuilder is non-null and the round
 * is GameRound.Preflop before site or file is assigned. GetKey joins site and game_id into one
 * string.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace PokerShowdown_BusinessLogic
{
    public class Game
    {
        public long game_id;

        /// <summary>
        /// Stays null when the parameterless constructor is used directly, since only the
        /// constructors that take a site assign it.
        /// </summary>
        public string site = null;
        public string game_type = null;
        public float amt_pot;
        public float amt_bb;
        public float amt_ante;
        public int id_win_hand;
        public DateTime timestamp_start;
        public DateTime timestamp_end;
        public DateTime date_played;
        public int id_hand;
        public long hand_no;
        public int id_tourney;
        public int id_winner;
        
        public StringBuilder hand_history;

        public float amt_sb;
        public int button;
        public bool button_found;
        public bool isshowdown;
        public bool processable_showdown;
        public int number_winners;
        public int number_at_flop;
        public int number_mucked;
        public int number_at_showdown;
        public int number_processable_players;
        public string in_sb;
        public string in_bb;
        public int skip;
        public string bad_beat_playername;
        public string suckout_playername;
        public bool exclude;
        public string exclude_reason;
        public bool processing_done;

        public GameRound round;

        public StringBuilder summary;
        public string file;

        public List<Player> bad_beat_players;
        public List<string> board;
        public Dictionary<string, Player> players;

        /// <summary>
        /// The chained call runs first, so site and file are written after all defaults are in
        /// place.
        /// </summary>
        public Game(string site, string file) : this()
        {
            this.site = site;
            this.file = file;
        }

        public Game(string site) : this()
        {
            this.site = site;
        }

        /// <summary>
        /// Sets each counter to zero and each flag to false, and allocates empty summary, history,
        /// board, bad-beat list and player dictionary so callers can append without null checks.
        /// </summary>
        public Game()
        {
            this.game_id = 0;
            this.amt_pot = 0;
            this.amt_bb = 0;
            this.amt_ante = 0;
            this.id_win_hand = 0;
            this.id_hand = 0;
            this.hand_no = 0;
            this.id_tourney = 0;
            this.id_winner = 0;

            //hand//pot info
            this.amt_sb = 0;
            this.button = 0;
            this.button_found = false;
            this.isshowdown = false;
            this.processable_showdown = false;
            this.number_winners = 0;
            this.number_at_flop = 0;
            this.number_mucked = 0;
            this.number_at_showdown = 0;
            this.number_processable_players = 0;
            this.skip = 0;
            this.exclude = false;

            this.round = GameRound.Preflop;
            this.summary = new StringBuilder();
            this.bad_beat_players = new List<Player>();
            this.hand_history = new StringBuilder();

            //initialize collections
            this.board = new List<string>();
            this.players = new Dictionary<string, Player>();
        }

        public string GetKey()
        {
            // No separator is inserted: site "A" with game_id 12 gives "A12". A null site formats
            // as empty, giving just "12".
            return String.Format("{0}{1}", this.site, this.game_id);
        }
    }
}
