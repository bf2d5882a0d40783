/*
 * Turns poker hand-history text into Game objects and keeps the hands that reach a showdown. A
 * file or stream is first cut into hands at blank lines. Each hand is then read twice, line by
 * line, and each line goes to the first regular expression in a fixed chain that matches it, which
 * picks a Process* handler to update the Game. Between the two passes the Model counts showdown
 * players, winners and mucks, decides whether the hand is a processable showdown and computes
 * odds; the second pass replays the lines so the Model can rate each street and bad beats. Derived
 * classes supply the site-specific patterns and the action handler, and the instance field pass is
 * state shared by the loop and the handlers that branch on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Base for one site's parser. Before processFile or processStream runs, a derived class must
    /// assign RegExGameTimestampEnd, RegExPlayerSeats, RegExPlayerActions, RegExPlayerShows and
    /// RegExPlayerMucks, and must add at least one pattern to RegExHeaders. The loops call Matches
    /// on these fields and read the header result's Count with no null checks, so an unset field or
    /// an empty list throws for every hand. The per-hand state in pass means one instance handles
    /// one hand at a time.
    /// </summary>
    internal abstract class HandHistoryProcessor
    {
        private const int MAX_PLAYERS = 10;

        /// <summary>
        /// Does all counting and evaluation on a Game. The handlers and the loops call it in a set
        /// order around the two passes.
        /// </summary>
        protected Model _model;
        /// <summary>
        /// Passed to every new Game. ProcessTimestampStart can overwrite it with "FTP (PS)", and
        /// because the field persists, that value also applies to every later hand parsed by the
        /// same instance.
        /// </summary>
        protected string site;
        /// <summary>
        /// Groups are the game id, then two amounts split by a slash, each optionally prefixed by
        /// $. For example, "Game ID: 987 0.25/0.50 ..." gives "987", "0.25" and "0.50". The base
        /// ProcessGameID ignores the match.
        /// </summary>
        protected Regex RegExGameID = new Regex("^Game ID: ([0-9\\.]*) \\$?([0-9\\.]*)/\\$?([0-9\\.]*).*$");
        protected Regex RegExGameTimestampStart;
        protected Regex RegExGameTimestampEnd;
        protected Regex RegExPlayerSeats;
        /// <summary>
        /// Tried in list order, and the first pattern that matches a line is used.
        /// ProcessTimestampStart reads group 1 as the site name, group 2 as the numeric game id,
        /// group 4 as the big blind and group 5 as the start time, so every header pattern must
        /// keep those group numbers.
        /// </summary>
        protected List<Regex> RegExHeaders = new List<Regex>();
        protected Regex RegExButtonPosition = new Regex("^Seat ([0-9]+) is the button$");
        protected Regex RegExPlayerActions;
        /// <summary>
        /// Group 1 is the street; the leading greedy .* makes it the last FLOP, TURN or RIVER on
        /// the line. Groups 2 to 4 hold three cards, group 5 an optional fourth card in the same
        /// brackets and group 6 an optional card in a second bracket. For example, "*** TURN ***
        /// [Ah Kd 7c] [2s]" gives TURN, then Ah, Kd and 7c; group 5 fails and group 6 is 2s.
        /// </summary>
        protected Regex RegExBoard = new Regex("^.*(FLOP|TURN|RIVER).*\\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*) ([0-9a-zA-Z]*)(?: ([0-9a-zA-Z]*))?\\](?: \\[([0-9a-zA-Z]*)\\])?$");
        protected Regex RegExPlayerShows;
        protected Regex RegExPlayerMucks;
        /// <summary>
        /// Matches only a whole line of "Pot:" followed by digits and dots, with an optional $. For
        /// example, "Pot: $12.50" gives "12.50".
        /// </summary>
        protected Regex RegExPot = new Regex("^Pot: \\$?([0-9\\.]*)$");
        /// <summary>
        /// The lazy name stops at the first " [" and is followed by exactly two cards. For example,
        /// "Dealt to Hero [Ah Kd]" gives "Hero", "Ah" and "Kd". Matching ignores case.
        /// </summary>
        protected Regex RegExDealtTo = new Regex("^Dealt to (.*?) \\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\\].*$", RegexOptions.IgnoreCase);
        /// <summary>
        /// The lazy name stops at the first " collected ", so the name is everything before that
        /// word. For example, "Bob collected $3.25 from pot" gives "Bob" and "3.25".
        /// </summary>
        protected Regex RegExPlayerCollects = new Regex("^(.*?) collected \\$?([0-9\\.]*).*$", RegexOptions.IgnoreCase);
        protected string debug_timestamp = "2015/10/3 20:3:43";

        /// <summary>
        /// Set by the hand loop to 0 on the first pass and 1 on the second. ProcessTimestampStart
        /// and ProcessBoard read it directly, so it must only change through the loop in
        /// processFile or processStream.
        /// </summary>
        protected int pass = 0;
        /// <summary>
        /// True on the second pass of a hand, when the model takes chips off and rates bets. The
        /// first pass only collects seats, cards, board and pot.
        /// </summary>
        protected bool ParseMajor { get { return pass == 1; } }
        protected int dummy_var = 0;
        protected bool append_summary = false;
        /// <summary>
        /// Handles bet, call, fold and similar lines. It is called only when no header, game id,
        /// end timestamp, seat or dealt-to pattern matched first. It runs on pass 0 for every hand,
        /// and on pass 1 only when the hand is a processable showdown; it can use ParseMajor to
        /// tell the passes apart.
        /// </summary>
        protected abstract void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions);

        public static object locker;

        /// <summary>
        /// Only the model is stored here. Any regex field that has no initializer must be set by
        /// the derived constructor.
        /// </summary>
        public HandHistoryProcessor(Model model)
        {
            this._model = model;
        }

        /// <summary>
        /// Only the first line is tested, and it counts if any header pattern matches it. An empty
        /// file gives a null line, which is no hand history.
        /// </summary>
        public bool isHandHistory(string file)
        {
            bool ret = false;
            // The using block closes the file after the first line is read.
            using (StreamReader reader = new StreamReader(file))
            {
                string line = reader.ReadLine();
                foreach (Regex re in RegExHeaders)
                {
                    if (line != null && re.Matches(line).Count > 0)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same test as the file overload, but the stream is rewound to position 0 first, so it
        /// must be seekable. The StreamReader is not disposed, so the stream stays open and
        /// processStream can rewind and read it again.
        /// </summary>
        public bool isHandHistory(Stream stream)
        {
            bool ret = false;
            stream.Position = 0;
            string line = new StreamReader(stream).ReadLine();
            foreach (Regex re in RegExHeaders)
            {
                if (line != null && re.Matches(line).Count > 0)
                {
                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// Strips thousands separators so the invariant-culture float conversion accepts the
        /// amount. For example, "1,250.50" becomes "1250.50".
        /// </summary>
        protected string removeComma(string s)
        {
            string ret;
            if (s.Contains(","))
            {
                ret = String.Join("", s.Split(','));
            }
            else
            {
                ret = s;
            }
            return ret;
        }
        /// <summary>
        /// Removes the dash only when there is exactly one. For example, "A - B" becomes "A  B",
        /// while "A-B-C" (three tokens) comes back unchanged.
        /// </summary>
        protected string removeDash(string s)
        {
            string ret;
            if (s.Contains("-"))
            {
                string[] toks = s.Split('-');
                if(toks.Length == 2)
                {
                    ret = String.Join("", toks);
                }
                else
                {
                    ret = s;
                }
            }
            else
            {
                ret = s;
            }
            return ret;
        }
        /// <summary>
        /// Removes every $, so "$1,200" becomes "1,200". Commas are left for removeComma.
        /// </summary>
        protected string removeDollarSign(string s)
        {
            return String.Join("", s.Split('$'));
        }
        /// <summary>
        /// Swaps the first two parts of a timestamp, splitting on a dash if there is one and
        /// otherwise on spaces. Any parts after the second are dropped. For example, "TIME - DAY"
        /// splits into "TIME " and " DAY" and returns " DAY TIME ". A string with neither a dash
        /// nor a space throws, which aborts the current hand.
        /// </summary>
        protected string flipTimestamp(string s)
        {
            string ret = String.Empty;
            string[] toks = s.Split('-');
            if (toks.Length >= 2)
            {
                ret = toks[1] + " " + toks[0]; 
            }
            else
            {
                toks = s.Split(' ');
                if (toks.Length >= 2)
                {
                    ret = toks[1] + " " + toks[0];
                }
                else
                {
                    throw new Exception("Timestamp incorrect format");
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the header line. The big blind is required. When no small blind was set, it is
        /// derived as half the big blind; for example, a big blind of 0.50 gives 0.25. The start
        /// time and game id are stored only on pass 0. On pass 1 the method instead checks that
        /// both blinds are nonzero. If group 2 or group 5 did not take part in the match, it throws
        /// and the hand is abandoned.
        /// </summary>
        protected virtual void ProcessTimestampStart(Game current_game, MatchCollection Matches_RegExGameTimestampStart)
        {
            GroupCollection groups = Matches_RegExGameTimestampStart[0].Groups;
            if (groups[5].Success && groups[2].Success)
            {
                String timestamp_start = groups[5].Value;
                long game_id = Convert.ToInt64(groups[2].Value);
                if (game_id == 743767014)
                {
                    dummy_var = 9292;
                }
                // The big blind is only filled while it is still 0, so an amount set earlier (on
                // pass 0 or by a derived handler) is kept on the replay.
                if (current_game.amt_bb == 0)
                {
                    if (groups[4].Success && !String.IsNullOrEmpty(groups[4].Value))
                    {
                        current_game.amt_bb = Convert.ToSingle(groups[4].Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        throw new Exception("Error getting BB amount");
                    }
                }

                if (current_game.amt_sb == 0)
                {
                    current_game.amt_sb = current_game.amt_bb / 2;
                }
                // Changing site here means the "FTP" test below no longer holds for this header,
                // so the timestamp is not flipped.
                if (groups[1].Success && groups[1].Value == "Full Tilt")
                {
                    site = "FTP (PS)";
                }
                if (pass == 0)
                {
                    // "(ET)" is tried first so the parentheses go with the letters; otherwise a
                    // bare "ET" is removed and any parentheses would be left behind.
                    if (timestamp_start.Contains("(ET)"))
                    {
                        timestamp_start = timestamp_start.Replace("(ET)", String.Empty);
                    }
                    else if (timestamp_start.Contains("ET"))
                    {
                        timestamp_start = timestamp_start.Replace("ET", String.Empty);
                    }
                    if (site == "FTP")
                    {
                        timestamp_start = flipTimestamp(timestamp_start);
                    }
                    timestamp_start = removeDash(timestamp_start);
                    // DateTime.Parse uses the current culture. A failure is swallowed, so the hand
                    // goes on with whatever default timestamp_start the Game holds.
                    try
                    {
                        current_game.timestamp_start = DateTime.Parse(timestamp_start);
                    }
                    catch (Exception)
                    {
                        dummy_var = 9292;
                    }
                    current_game.game_id = game_id;
                }
                else
                {
                    // Only reached on pass 1. A header whose big blind reads "0" gives a big blind
                    // of 0 and a small blind of 0 on pass 0, and then fails here on pass 1, so the
                    // hand is dropped.
                    if (current_game.amt_sb == 0 || current_game.amt_bb == 0)
                    {
                        throw new Exception("Error getting SB/BB amounts");
                    }
                }
            }
            else
            {
                throw new Exception("Error finding start timestamp");
            }
        }
        /// <summary>
        /// Empty in the base class. Because the dispatch chain stops at the first match, a line
        /// that matches RegExGameID is not offered to any later pattern.
        /// </summary>
        protected virtual void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {
        }
        /// <summary>
        /// Empty in the base class. It also receives the processing results, so a derived class can
        /// count or record something when a hand ends.
        /// </summary>
        protected virtual void ProcessTimestampEnd(Game current_game, MatchCollection Matches_RegExGameTimestampEnd, ProcessingResults results)
        {
        }
        /// <summary>
        /// Group 1 is the seat number, group 2 the name and group 3 the chip count with commas
        /// allowed. An optional group 4 marks the player as folded. For example, "Seat 3: Bob
        /// (1,500)" gives seat 3, "Bob" and 1500.
        /// </summary>
        protected virtual void ProcessPlayerSeats(Game current_game, MatchCollection Matches_RegExPlayerSeats)
        {
            GroupCollection groups = Matches_RegExPlayerSeats[0].Groups;
            int seat_num;
            string player;
            float amt_chips;
            if (groups[1].Success && groups[2].Success && groups[3].Success)
            {
                seat_num = Convert.ToInt32(groups[1].Value);
                player = groups[2].Value;
                amt_chips = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
            }
            else
            {
                throw new Exception("Error reading seat info");
            }
            // The player is created only the first time the name is seen. On pass 1 the object
            // built on pass 0 is kept, with its hole cards and odds; the chip count is not read
            // again.
            if (!current_game.players.ContainsKey(player))
            {
                Player play = new Player(player, current_game.site, amt_chips, seat_num);
                current_game.players[player] = play;
            }
            // This runs on both passes, so the folded flag that was cleared at the end of pass 0
            // is set again when the replay reaches the seat line.
            if (groups.Count >= 5 && groups[4].Success)
            {
                current_game.players[player].folded = 1;
            }
        }
        protected virtual void ProcessBoard(Game current_game, MatchCollection Matches_RegExBoard)
        {
            GroupCollection groups = Matches_RegExBoard[0].Groups;

            // EvaluateBadBeat runs before round and board are updated, so it sees the street that
            // is ending.
            if (pass == 1)
            {
                _model.EvaluateBadBeat(current_game);
            }

            // Each street starts a new round of bets.
            foreach (KeyValuePair<string, Player> entry in current_game.players)
            {
                entry.Value.amt_in_round = 0;
            }

            // The street name picks the new round. An unmatched name throws and abandons the hand.
            if (groups.Count >= 2)
            {
                if (groups[1].Value.Contains("FLOP"))
                {
                    if (pass == 1)
                    {
                        // The flop gets one evaluation with the preflop round still set. Then,
                        // after round and number_at_flop change, it gets the same post-street
                        // evaluation as the turn and river.
                        _model.EvaluateRIBH(current_game, true);
                    }
                    current_game.round = GameRound.Flop;
                    // This is recomputed on each pass from the players' current state.
                    current_game.number_at_flop = _model.CountPlayersInHand(current_game);
                    if (pass == 1)
                    {
                        _model.EvaluateRIBH(current_game, false);
                    }
                }
                else if (groups[1].Value.Contains("TURN"))
                {
                    current_game.round = GameRound.Turn;
                    if (pass == 1)
                    {
                        _model.EvaluateRIBH(current_game, false);
                    }
                }
                else if (groups[1].Value.Contains("RIVER"))
                {
                    current_game.round = GameRound.River;
                    if (pass == 1)
                    {
                        _model.EvaluateRIBH(current_game, false);
                    }
                }
                else
                {
                    throw new Exception("Error reading game round");
                }

                if (groups.Count >= 3)
                {
                    // Covers groups 2 to 6. Optional groups that did not match are skipped by the
                    // Success check. "10" is rewritten to "T", so "[Ah 10d 7c]" adds "Ah", "Td"
                    // and "7c". Cards already on the board are skipped, and the board is not
                    // cleared between passes.
                    for (int k = 2; k < groups.Count; k++)
                    {
                        if (groups[k].Success && !String.IsNullOrEmpty(groups[k].Value) && !current_game.board.Contains(groups[k].Value.Replace("10", "T")))
                        {
                            current_game.board.Add(groups[k].Value.Replace("10", "T"));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The shown player must already be seated, or the hand is abandoned. Groups 2 and 3 are
        /// the cards and are added unless already held; an optional group 4 is the amount won, and
        /// any nonzero amount marks the player as a winner.
        /// </summary>
        protected virtual void ProcessPlayerShows(Game current_game, MatchCollection Matches_RegExPlayerShows)
        {
            GroupCollection groups = Matches_RegExPlayerShows[0].Groups;
            if (groups[1].Success)
            {
                string playername = groups[1].Value;
                Player p;
                if (!current_game.players.TryGetValue(playername, out p))
                {
                    throw new Exception("Error finding player");
                }
                // A show clears the mucked flag that an earlier muck line may have set.
                p.mucked_cards = false;
                for (int k = 2; k < 4; k++)
                {
                    if (groups[k].Success && !String.IsNullOrEmpty(groups[k].Value) && !current_game.players[playername].hole_cards.Contains(groups[k].Value.Replace("10", "T")))
                    {
                        current_game.players[playername].hole_cards.Add(groups[k].Value.Replace("10", "T"));
                    }
                }
                if (groups[4].Success && !String.IsNullOrEmpty(groups[4].Value))
                {
                    p.amount_collected = Convert.ToSingle(removeComma(groups[4].Value), CultureInfo.InvariantCulture);
                    if (p.amount_collected != 0)
                    {
                        p.won_game = 1;
                    }
                }
            }
            else
            {
                throw new Exception("Error reading show");
            }
        }
        /// <summary>
        /// Unlike a show, a muck line for a name not seated is ignored. Any cards it reveals are
        /// added the same way as in ProcessPlayerShows.
        /// </summary>
        protected virtual void ProcessPlayerMucks(Game current_game, MatchCollection Matches_RegExPlayerMucks)
        {
            GroupCollection groups = Matches_RegExPlayerMucks[0].Groups;
            if (groups[1].Success)
            {
                string playername = groups[1].Value;
                Player p;
                if (current_game.players.TryGetValue(playername, out p))
                {
                    p.mucked_cards = true;
                    for (int k = 2; k < 4; k++)
                    {
                        if (groups[k].Success && !String.IsNullOrEmpty(groups[k].Value) && !current_game.players[playername].hole_cards.Contains(groups[k].Value.Replace("10", "T")))
                        {
                            current_game.players[playername].hole_cards.Add(groups[k].Value.Replace("10", "T"));
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Error reading muck");
            }
        }
        /// <summary>
        /// The showdown count set here is a running figure. At the end of pass 0 it is replaced by
        /// the result of CountNumberAtShowdown.
        /// </summary>
        protected virtual void ProcessPot(Game current_game, MatchCollection Matches_RegExPot, ProcessingResults results)
        {
            GroupCollection groups = Matches_RegExPot[0].Groups;
            if (groups[1].Success)
            {
                current_game.amt_pot = Convert.ToSingle(removeComma(groups[1].Value), CultureInfo.InvariantCulture);
                current_game.number_at_showdown = _model.CountPlayersInHand(current_game);
            }
            else
            {
                throw new Exception("Error reading pot amount");
            }
        }
        /// <summary>
        /// The player is looked up with the dictionary indexer, so a dealt-to line for a name with
        /// no earlier seat line throws KeyNotFoundException and abandons the hand. An empty card
        /// group also throws.
        /// </summary>
        protected virtual void ProcessDealtTo(Game current_game, MatchCollection Matches_RegExDealtTo)
        {
            GroupCollection groups = Matches_RegExDealtTo[0].Groups;
            if (groups[1].Success && (groups[2].Success && groups[3].Success))
            {
                string playername = groups[1].Value;
                string hole_card1 = groups[2].Value;
                string hole_card2 = groups[3].Value;
                if (!String.IsNullOrEmpty(hole_card1) && !String.IsNullOrEmpty(hole_card2))
                {
                    hole_card1 = hole_card1.Replace("10", "T");
                    hole_card2 = hole_card2.Replace("10", "T");
                    if (!current_game.players[playername].hole_cards.Contains(hole_card1))
                    {
                        current_game.players[playername].hole_cards.Add(hole_card1);
                    }
                    if (!current_game.players[playername].hole_cards.Contains(hole_card2))
                    {
                        current_game.players[playername].hole_cards.Add(hole_card2);
                    }
                }
                else
                {
                    throw new Exception("Error reading hole cards");
                }
            }
            else
            {
                throw new Exception("Error reading hole cards");
            }
        }
        /// <summary>
        /// A collect line for a name not seated is ignored. The amount is assigned, not added, so
        /// when one player has two collect lines the later amount is kept.
        /// </summary>
        protected virtual void ProcessPlayerCollects(Game current_game, MatchCollection Matches_RegExPlayerCollects)
        {
            GroupCollection groups = Matches_RegExPlayerCollects[0].Groups;
            if (groups[1].Success)
            {
                string playername = groups[1].Value;
                Player p;
                if (current_game.players.TryGetValue(playername, out p))
                {
                    if (groups[2].Success && !String.IsNullOrEmpty(groups[2].Value))
                    {
                        p.amount_collected = Convert.ToSingle(removeComma(groups[2].Value), CultureInfo.InvariantCulture);
                        if (p.amount_collected != 0)
                        {
                            p.won_game = 1;
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Error reading collected amount");
            }
        }
        /// <summary>
        /// Reads the whole file into hand-sized buffers first, then parses each hand. Every hand
        /// adds to results.total_number_games. Only hands that reached a showdown are appended to
        /// new_games_in_file, and a hand that throws is recorded in results.exceptions instead.
        /// </summary>
        public void processFile(string file, List<Game> new_games_in_file, ProcessingResults results)
        {
            string player;
            string holecard1;
            string holecard2;
            player = holecard1 = holecard2 = string.Empty;

            List<StringBuilder> game_builders = new List<StringBuilder>();
            using (StreamReader reader = new StreamReader(file))
            {
                // One buffer per hand. The length checks below mean that runs of blank lines never
                // produce empty hands.
                StringBuilder current_game = new StringBuilder(1024);
                while (true)
                {
                    string line = reader.ReadLine();
                    // End of file flushes the last hand even when no blank line follows it.
                    if (line == null)
                    {
                        if (current_game.Length > 0)
                        {
                            game_builders.Add(current_game);
                        }
                        break;
                    }

                    if (line == string.Empty)
                    {
                        if (current_game.Length > 0)
                        {
                            game_builders.Add(current_game);
                            current_game = new StringBuilder(1024);
                        }
                    }
                    else
                    {
                        current_game.AppendLine(line);
                    }
                }
            }

            foreach (StringBuilder hand in game_builders)
            {
                // The split is on both newline characters, so each CRLF leaves an empty entry
                // between lines. Empty entries are kept out of hand_history by the check below.
                string[] lines = hand.ToString().Split(Environment.NewLine.ToCharArray());
                
                // The site value may already have been changed by an earlier hand's header.
                Game current_game = new Game(site);
                results.total_number_games++;

                try
                {
                    // Every hand is parsed twice. Pass 0 (pass == 0) collects seats, cards, board and
                    // pot so the model can decide whether the hand is a processable showdown and
                    // compute odds. Pass 1 (pass == 1) replays the same lines in order, so the
                    // round-by-round evaluations see the state as it stood at each street. The
                    // field pass is shared with ProcessTimestampStart and ProcessBoard, which branch
                    // on it.
                    for (pass = 0; pass < 2; pass++)
                    {
                        foreach (string this_line in lines)
                        {
                            // After the split no newline characters remain, so this trim changes
                            // nothing on the usual input.
                            string line = this_line.TrimEnd(Environment.NewLine.ToCharArray());
                            // hand_history is built only on pass 1, so the text is not stored
                            // twice. Every non-empty line is kept, even ones the filter below
                            // skips.
                            if (pass == 1 && !String.IsNullOrEmpty(line))
                            {
                                current_game.hand_history.AppendLine(line);
                            }
                            MatchCollection Matches_RegExHeader = null;
                            MatchCollection Matches_RegExGameID = null;
                            MatchCollection Matches_RegExGameTimestampEnd = null;
                            MatchCollection Matches_RegExPlayerSeats = null;
                            MatchCollection Matches_RegExDealtTo = null;
                            MatchCollection Matches_RegExPlayerActions = null;
                            MatchCollection Matches_RegExBoard = null;
                            MatchCollection Matches_RegExPlayerShows = null;
                            MatchCollection Matches_RegExPlayerMucks = null;
                            MatchCollection Matches_RegExPlayerCollects = null;
                            MatchCollection Matches_RegExPot = null;

                            // The first header that matches wins. If none match, the variable
                            // holds the last pattern's empty collection, which is why the list
                            // must not be empty.
                            foreach (Regex re in RegExHeaders)
                            {
                                Matches_RegExHeader = re.Matches(line);
                                if (Matches_RegExHeader.Count > 0)
                                {
                                    break;
                                }
                            }
                            // Evaluated before the filter because the filter itself depends on it.
                            Matches_RegExGameTimestampEnd = RegExGameTimestampEnd.Matches(line);

                            // On pass 0 every line is handled. On pass 1, a hand that is not a
                            // processable showdown only has its header and end-timestamp lines
                            // handled, so the blind check and the end hook still run while the
                            // Model's per-street evaluations are skipped.
                            if (current_game.processable_showdown || pass == 0 || Matches_RegExHeader.Count > 0 || Matches_RegExGameTimestampEnd.Count > 0)
                            {
                                Matches_RegExGameID = RegExGameID.Matches(line);
                                Matches_RegExPlayerSeats = RegExPlayerSeats.Matches(line);
                                Matches_RegExDealtTo = RegExDealtTo.Matches(line);
                                Matches_RegExPlayerActions = RegExPlayerActions.Matches(line);
                                Matches_RegExBoard = RegExBoard.Matches(line);
                                Matches_RegExPlayerShows = RegExPlayerShows.Matches(line);
                                Matches_RegExPlayerMucks = RegExPlayerMucks.Matches(line);
                                Matches_RegExPlayerCollects = RegExPlayerCollects.Matches(line);
                                Matches_RegExPot = RegExPot.Matches(line);

                                // The order of this chain is the priority. A line that matches
                                // several patterns is handled only by the first; for example, a
                                // winning show line that also contains "collected" goes to
                                // ProcessPlayerShows.
                                if (Matches_RegExHeader.Count >= 1)
                                {
                                    ProcessTimestampStart(current_game, Matches_RegExHeader);
                                }
                                else if (Matches_RegExGameID.Count >= 1)
                                {
                                    ProcessGameID(current_game, Matches_RegExGameID);
                                }
                                else if (Matches_RegExGameTimestampEnd.Count >= 1)
                                {
                                    ProcessTimestampEnd(current_game, Matches_RegExGameTimestampEnd, results);
                                }
                                else if (Matches_RegExPlayerSeats != null && Matches_RegExPlayerSeats.Count >= 1)
                                {
                                    ProcessPlayerSeats(current_game, Matches_RegExPlayerSeats);
                                }
                                else if (Matches_RegExDealtTo != null && Matches_RegExDealtTo.Count >= 1)
                                {
                                    ProcessDealtTo(current_game, Matches_RegExDealtTo);
                                }
                                else if (Matches_RegExPlayerActions != null && Matches_RegExPlayerActions.Count >= 1)
                                {
                                    ProcessPlayerActions(current_game, Matches_RegExPlayerActions);
                                }
                                else if (Matches_RegExBoard != null && Matches_RegExBoard.Count >= 1)
                                {
                                    ProcessBoard(current_game, Matches_RegExBoard);
                                }
                                else if (Matches_RegExPlayerShows != null && Matches_RegExPlayerShows.Count >= 1)
                                {
                                    ProcessPlayerShows(current_game, Matches_RegExPlayerShows);
                                }
                                else if (Matches_RegExPlayerMucks != null && Matches_RegExPlayerMucks.Count >= 1)
                                {
                                    ProcessPlayerMucks(current_game, Matches_RegExPlayerMucks);
                                }
                                else if (Matches_RegExPlayerCollects != null && Matches_RegExPlayerCollects.Count >= 1)
                                {
                                    ProcessPlayerCollects(current_game, Matches_RegExPlayerCollects);
                                }
                                else if (Matches_RegExPot != null && Matches_RegExPot.Count >= 1)
                                {
                                    ProcessPot(current_game, Matches_RegExPot, results);
                                }
                            }
                        }

                        // End of pass 0. Two or more players at showdown marks the hand as a
                        // showdown. The Model calls then run in this order on the state the first
                        // pass built, and processable_showdown, set last, gates both the odds
                        // evaluation and which lines pass 1 handles.
                        if (pass == 0)
                        {
                            if (current_game.game_id == 182228369663)
                            {
                                dummy_var = 870893805;
                            }
                            current_game.number_at_showdown = _model.CountNumberAtShowdown(current_game);
                            if (current_game.number_at_showdown >= 2)
                            {
                                current_game.isshowdown = true;
                            }
                            _model.DetermineProcessablePlayers(current_game);
                            current_game.number_winners = _model.CountNumberWinners(current_game);
                            current_game.number_mucked = _model.CountNumberMucked(current_game);
                            current_game.number_processable_players = _model.CountProcessablePlayers(current_game);
                            current_game.processable_showdown = _model.DetermineIfProcessableShowdown(current_game);
                            if (current_game.processable_showdown)
                            {
                                _model.EvaluatePlayerOdds(current_game);
                            }
                            // Round, folded and bet_to_be_called are reset so that pass 1 replays
                            // the betting from preflop. For example, a big blind of 1.00 and an
                            // ante of 0.10 give every player 1.10 to call.
                            current_game.round = GameRound.Preflop;
                            foreach (KeyValuePair<string,Player> kvp in current_game.players)
                            {
                                kvp.Value.folded = 0;
                            }
                            foreach (KeyValuePair<string,Player> kvp in current_game.players)
                            {
                                kvp.Value.bet_to_be_called = current_game.amt_bb + current_game.amt_ante;
                            }
                        }
                        else
                        {
                            // End of pass 1. For processable showdowns, the bad-beat result is
                            // turned into two summary lines. For example, an empty
                            // bad_beat_playername gives "### Bad Beat: none".
                            if (current_game.processable_showdown)
                            {
                                results.number_showdowns_found++;
                                _model.EvaluateBadBeat(current_game);
                                if (String.IsNullOrEmpty(current_game.bad_beat_playername))
                                {
                                    current_game.summary.AppendLine("### Bad Beat: none");
                                }
                                else
                                {
                                    current_game.summary.AppendLine(String.Format("### Bad Beat: {0}", current_game.bad_beat_playername));
                                }
                                if (String.IsNullOrEmpty(current_game.suckout_playername))
                                {
                                    current_game.summary.AppendLine("### Suckout: none");
                                }
                                else
                                {
                                    current_game.summary.AppendLine(String.Format("### Suckout: {0}", current_game.suckout_playername));
                                }

                                // The summary goes after the replayed lines, so it ends the stored
                                // hand text.
                                current_game.hand_history.Append(current_game.summary.ToString());
                            }

                            // Showdowns that are not processable are still returned. They carry
                            // the replayed text but no summary lines.
                            if (current_game.isshowdown)
                            {
                                new_games_in_file.Add(current_game);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The hand is not added to new_games_in_file, because that add is the last
                    // step of pass 1. The message is stored in the results and logged, and the
                    // loop goes on to the next hand.
                    string ret;
                    if (current_game != null)
                    {
                        ret = String.Format("Exception: {0}\nFile: {1}\nGame {2}\nStack trace {3}\n\n", e.Message, file, current_game.game_id, e.StackTrace);
                    }
                    else
                    {
                        ret = String.Format("Exception: {0}\nFile: {1}\nCurrent_game is null\nStack trace {2}\n\n", e.Message, file, e.StackTrace);
                    }
                    results.exceptions.Add(ret);
                    Logger.getInstance().Log(ret);
                    continue;
                }
            }
        }

        /// <summary>
        /// Parses hands the same way as processFile but takes them from a stream rewound to
        /// position 0. The reader is not disposed, so closing the stream is left to the caller. The
        /// error text has no file name.
        /// </summary>
        public void processStream(Stream stream, List<Game> new_games_in_file, ProcessingResults results)
        {
            string player;
            string holecard1;
            string holecard2;
            player = holecard1 = holecard2 = string.Empty;

            List<StringBuilder> game_builders = new List<StringBuilder>();

            // Rewinding lets the same stream be read again after isHandHistory(Stream) read its
            // first line.
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            StringBuilder current_builder = new StringBuilder(1024);
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    if (current_builder.Length > 0)
                    {
                        game_builders.Add(current_builder);
                    }
                    break;
                }

                // A blank line ends the current hand; runs of blank lines add nothing because of
                // the length check.
                if (line == string.Empty)
                {
                    if (current_builder.Length > 0)
                    {
                        game_builders.Add(current_builder);
                        current_builder = new StringBuilder(1024);
                    }
                }
                else
                {
                    current_builder.AppendLine(line);
                }
            }

            foreach (StringBuilder hand in game_builders)
            {
                // The same split as in processFile: each CRLF leaves an empty entry, and those
                // entries are kept out of hand_history.
                string[] lines = hand.ToString().Split(Environment.NewLine.ToCharArray());

                Game current_game = new Game(site);
                results.total_number_games++;

                try
                {
                    // The same two-pass replay as processFile. Pass 0 gathers state for the Model,
                    // and pass 1 replays the lines in order for the per-street evaluations.
                    for (pass = 0; pass < 2; pass++)
                    {
                        foreach (string this_line in lines)
                        {
                            string line = this_line.TrimEnd(Environment.NewLine.ToCharArray());
                            if (pass == 1 && !String.IsNullOrEmpty(line))
                            {
                                current_game.hand_history.AppendLine(line);
                            }
                            MatchCollection Matches_RegExHeader = null;
                            MatchCollection Matches_RegExGameID = null;
                            MatchCollection Matches_RegExGameTimestampEnd = null;
                            MatchCollection Matches_RegExPlayerSeats = null;
                            MatchCollection Matches_RegExDealtTo = null;
                            MatchCollection Matches_RegExPlayerActions = null;
                            MatchCollection Matches_RegExBoard = null;
                            MatchCollection Matches_RegExPlayerShows = null;
                            MatchCollection Matches_RegExPlayerMucks = null;
                            MatchCollection Matches_RegExPlayerCollects = null;
                            MatchCollection Matches_RegExPot = null;

                            foreach (Regex re in RegExHeaders)
                            {
                                Matches_RegExHeader = re.Matches(line);
                                if (Matches_RegExHeader.Count > 0)
                                {
                                    break;
                                }
                            }
                            Matches_RegExGameTimestampEnd = RegExGameTimestampEnd.Matches(line);

                            // On pass 1, a hand that is not a processable showdown only has its
                            // header and end-timestamp lines handled.
                            if (current_game.processable_showdown || pass == 0 || Matches_RegExHeader.Count > 0 || Matches_RegExGameTimestampEnd.Count > 0)
                            {
                                Matches_RegExGameID = RegExGameID.Matches(line);
                                Matches_RegExPlayerSeats = RegExPlayerSeats.Matches(line);
                                Matches_RegExDealtTo = RegExDealtTo.Matches(line);
                                Matches_RegExPlayerActions = RegExPlayerActions.Matches(line);
                                Matches_RegExBoard = RegExBoard.Matches(line);
                                Matches_RegExPlayerShows = RegExPlayerShows.Matches(line);
                                Matches_RegExPlayerMucks = RegExPlayerMucks.Matches(line);
                                Matches_RegExPlayerCollects = RegExPlayerCollects.Matches(line);
                                Matches_RegExPot = RegExPot.Matches(line);

                                // The order of this chain is the priority, the same as in
                                // processFile: only the first matching pattern handles a line.
                                if (Matches_RegExHeader.Count >= 1)
                                {
                                    ProcessTimestampStart(current_game, Matches_RegExHeader);
                                }
                                else if (Matches_RegExGameID.Count >= 1)
                                {
                                    ProcessGameID(current_game, Matches_RegExGameID);
                                }
                                else if (Matches_RegExGameTimestampEnd.Count >= 1)
                                {
                                    ProcessTimestampEnd(current_game, Matches_RegExGameTimestampEnd, results);
                                }
                                else if (Matches_RegExPlayerSeats != null && Matches_RegExPlayerSeats.Count >= 1)
                                {
                                    ProcessPlayerSeats(current_game, Matches_RegExPlayerSeats);
                                }
                                else if (Matches_RegExDealtTo != null && Matches_RegExDealtTo.Count >= 1)
                                {
                                    ProcessDealtTo(current_game, Matches_RegExDealtTo);
                                }
                                else if (Matches_RegExPlayerActions != null && Matches_RegExPlayerActions.Count >= 1)
                                {
                                    ProcessPlayerActions(current_game, Matches_RegExPlayerActions);
                                }
                                else if (Matches_RegExBoard != null && Matches_RegExBoard.Count >= 1)
                                {
                                    ProcessBoard(current_game, Matches_RegExBoard);
                                }
                                else if (Matches_RegExPlayerShows != null && Matches_RegExPlayerShows.Count >= 1)
                                {
                                    ProcessPlayerShows(current_game, Matches_RegExPlayerShows);
                                }
                                else if (Matches_RegExPlayerMucks != null && Matches_RegExPlayerMucks.Count >= 1)
                                {
                                    ProcessPlayerMucks(current_game, Matches_RegExPlayerMucks);
                                }
                                else if (Matches_RegExPlayerCollects != null && Matches_RegExPlayerCollects.Count >= 1)
                                {
                                    ProcessPlayerCollects(current_game, Matches_RegExPlayerCollects);
                                }
                                else if (Matches_RegExPot != null && Matches_RegExPot.Count >= 1)
                                {
                                    ProcessPot(current_game, Matches_RegExPot, results);
                                }
                            }
                        }

                        // The Model calls run in the same order as in processFile.
                        // processable_showdown gates the odds and the pass 1 filter, and the
                        // resets that follow let the replay start again from preflop.
                        if (pass == 0)
                        {
                            if (current_game.game_id == 173975465432)
                            {
                                dummy_var = 870893805;
                            }
                            current_game.number_at_showdown = _model.CountNumberAtShowdown(current_game);
                            if (current_game.number_at_showdown >= 2)
                            {
                                current_game.isshowdown = true;
                            }
                            _model.DetermineProcessablePlayers(current_game);
                            current_game.number_winners = _model.CountNumberWinners(current_game);
                            current_game.number_mucked = _model.CountNumberMucked(current_game);
                            current_game.number_processable_players = _model.CountProcessablePlayers(current_game);
                            current_game.processable_showdown = _model.DetermineIfProcessableShowdown(current_game);
                            if (current_game.processable_showdown)
                            {
                                _model.EvaluatePlayerOdds(current_game);
                            }
                            current_game.round = GameRound.Preflop;
                            foreach (KeyValuePair<string, Player> kvp in current_game.players)
                            {
                                kvp.Value.folded = 0;
                            }
                            foreach (KeyValuePair<string, Player> kvp in current_game.players)
                            {
                                kvp.Value.bet_to_be_called = current_game.amt_bb + current_game.amt_ante;
                            }
                        }
                        else
                        {
                            // Processable showdowns get the bad-beat and suckout summary lines
                            // appended after the replayed text.
                            if (current_game.processable_showdown)
                            {
                                results.number_showdowns_found++;
                                _model.EvaluateBadBeat(current_game);
                                if (String.IsNullOrEmpty(current_game.bad_beat_playername))
                                {
                                    current_game.summary.AppendLine("### Bad Beat: none");
                                }
                                else
                                {
                                    current_game.summary.AppendLine(String.Format("### Bad Beat: {0}", current_game.bad_beat_playername));
                                }
                                if (String.IsNullOrEmpty(current_game.suckout_playername))
                                {
                                    current_game.summary.AppendLine("### Suckout: none");
                                }
                                else
                                {
                                    current_game.summary.AppendLine(String.Format("### Suckout: {0}", current_game.suckout_playername));
                                }

                                current_game.hand_history.Append(current_game.summary.ToString());
                            }

                            // Only hands with two or more players at showdown are returned.
                            if (current_game.isshowdown)
                            {
                                new_games_in_file.Add(current_game);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    string ret;
                    if (current_game != null)
                    {
                        // With no file name available, the hand is identified only by its game id.
                        ret = String.Format("Exception: {0}\nGame {1}\nStack trace {2}\n\n", e.Message, current_game.game_id, e.StackTrace);
                    }
                    else
                    {
                        ret = String.Format("Exception: {0}\nCurrent_game is null\nStack trace {1}\n\n", e.Message, e.StackTrace);
                    }
                    results.exceptions.Add(ret);
                    Logger.getInstance().Log(ret);
                    continue;
                }
            }
        }

    }
    
}
