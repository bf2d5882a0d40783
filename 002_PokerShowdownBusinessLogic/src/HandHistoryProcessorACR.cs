/*
 * Parses hand history lines for the site labelled "ACR_BCP" on top of HandHistoryProcessor. The
 * constructor sets the site-specific regular expressions, and each Process* override turns the
 * first match of its MatchCollection into changes on the current Game and its Player entries.
 * Money actions go through the Model: ProcessCall and ProcessBet move the chips, and the Evaluate*
 * methods score the action only for processable players with a non-zero amount. Bets, raises,
 * calls and all-ins are skipped entirely unless ParseMajor is set. Folds and dealt cards are
 * always recorded, and antes and blinds always set the game's stake and seat fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Variant for lines of the form "Player &lt;name&gt; &lt;action&gt;" and for start and end
    /// timestamps that may carry an "ET" marker.
    /// </summary>
    class HandHistoryProcessorACR : HandHistoryProcessor
    {
        public HandHistoryProcessorACR(Model model) : base(model)
        {
            // Site label kept by the base class for this processor.
            site = "ACR_BCP";
            // Everything after "Game started at: " is captured as group 1. The pattern is added to
            // the inherited header list rather than replacing it.
            Regex reg = new Regex("^Game started at: (.*)$", RegexOptions.IgnoreCase); // ACR Specific
            RegExHeaders.Add(reg);

            // Group 1 is the game ID, group 2 the small blind and group 3 the big blind, each with
            // an optional dollar sign. For example, "Game ID: 123 0.25/0.50 ..." gives 123, 0.25
            // and 0.50.
            RegExGameID = new Regex("^Game ID: ([0-9\\.]*) \\$?([0-9\\.]*)/\\$?([0-9\\.]*).*$"); // Shared with all sites
            RegExGameTimestampEnd = new Regex("^Game ended at: (.*)$"); // Shared with FTP sites

            RegExButtonPosition = new Regex("^Seat ([0-9]+) is the button$");
            // Group 1 is the seat, group 2 the lazily matched name and group 3 the stack. The
            // final "." requires exactly one character after the closing parenthesis.
            RegExPlayerSeats = new Regex("^Seat ([0-9]+): (.*?) \\(\\$?([0-9\\.]+)\\).$");
            // Group 1 is the name, group 2 the action keyword and group 3 an optional amount or
            // card inside parentheses or brackets. For example, "Player Bob raises (4.50)" gives
            // Bob, raises and 4.50. The bracket classes also accept a "|" character.
            RegExPlayerActions = new Regex("^Player (.*?) (posts ante|ante|has small blind|has big blind|folds|bets|raises|calls|checks|allin|received a card\\.|received card:) ?(?:[\\(|\\[]\\$?([0-9a-zA-Z\\.]*)[\\)|\\]])?$");
            // Group 1 is the street and groups 2 to 4 are three cards. Group 5 is an optional
            // fourth card inside the same brackets, and group 6 is a card in a separate bracket.
            RegExBoard = new Regex("^.*(FLOP|TURN|RIVER).*\\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*) ([0-9a-zA-Z]*)(?: ([0-9a-zA-Z]*))?\\](?: ?\\[([0-9a-zA-Z]*)\\])?$");
            // Captures the name, two shown cards and the amount after "Collects:", with an
            // optional leading character before "Player".
            RegExPlayerShows = new Regex("^.?Player (.*?) shows:.*\\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\\].*Collects: \\$?([0-9\\.]*).*$");
            // Captures the name and the amount after "Collects:" for a player who mucked.
            RegExPlayerMucks = new Regex("^.?Player (.*?) mucks.*Collects: \\$?([0-9\\.]*).*$");

        }

        /// <summary>
        /// Removes "ET" and parses the rest with DateTime.Parse under the current culture, which
        /// throws on unparseable text. Every player already in the game is then marked folded. A
        /// later "received card:" or "received a card." line clears that flag, so only players
        /// shown as dealt in end up unfolded.
        /// </summary>
        protected override void ProcessTimestampStart(Game current_game, MatchCollection Matches_RegExGameTimestampStart)
        {
            GroupCollection groups = Matches_RegExGameTimestampStart[0].Groups;

            if (groups[1].Success)
            {
                string timestamp = groups[1].Value;
                // Replace removes every occurrence of "ET" in the captured text, not only a
                // trailing one.
                if (timestamp.Contains("ET"))
                {
                    timestamp = timestamp.Replace("ET", string.Empty);
                }
                current_game.timestamp_start = DateTime.Parse(timestamp);

                foreach (KeyValuePair<string, Player> entry in current_game.players)
                {
                    entry.Value.folded = 1;
                }
            }
            else
            {
                throw (new Exception("Error find start timestamp"));
            }
        }

        /// <summary>
        /// Reads the game ID from group 1 as Int64. The blinds are filled only where the game still
        /// holds zero, so values already set elsewhere are kept. An empty stake group throws.
        /// </summary>
        protected override void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {
            GroupCollection groups = Matches_RegExGameID[0].Groups;

            // Count includes group 0 for the whole match, so 4 covers the ID and both stake
            // groups.
            if (groups.Count >= 4)
            {
                long game_id = Convert.ToInt64(groups[1].Value);
                current_game.game_id = game_id;

                if (current_game.game_id == 743767014)
                {
                    dummy_var = 9292;
                }

                if (current_game.amt_bb == 0)
                {
                    if (!string.IsNullOrEmpty(groups[3].Value))
                    {
                        current_game.amt_bb = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        throw (new Exception("Error getting BB amount"));
                    }
                }

                if (current_game.amt_sb == 0)
                {
                    if (!string.IsNullOrEmpty(groups[2].Value))
                    {
                        current_game.amt_sb = Convert.ToSingle(groups[2].Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        throw (new Exception("Error getting SB amount"));
                    }
                }

                // A stake that parsed to zero passes the empty check above. For example, "0/0.50"
                // leaves amt_sb at 0, and this check then throws when ParseMajor is set.
                if (ParseMajor && (current_game.amt_sb == 0 || current_game.amt_bb == 0))
                {
                    throw (new Exception("Error getting SB/BB amounts"));
                }
            }
            else
            {
                throw (new Exception("Error find game id"));
            }
        }

        /// <summary>
        /// Same "ET" removal and current-culture DateTime.Parse as the start time. The results
        /// argument is not used here.
        /// </summary>
        protected override void ProcessTimestampEnd(Game current_game, MatchCollection Matches_RegExGameTimestampEnd, ProcessingResults results)
        {
            GroupCollection groups = Matches_RegExGameTimestampEnd[0].Groups;

            if (groups.Count >= 2)
            {
                // The "ET" suffix is removed as for the start time, since DateTime.Parse would
                // reject it.
                current_game.timestamp_end = DateTime.Parse(groups[1].Value.Replace("ET", string.Empty));
            }
            else
            {
                throw (new Exception("Error find end timestamp"));
            }
        }

        /// <summary>
        /// Looks up the acting player by the captured name and throws if no such player is seated,
        /// then dispatches on the keyword in group 2. Amounts come from group 3, parsed with the
        /// invariant culture so "." is the decimal separator. An empty group 3 makes
        /// Convert.ToSingle throw a FormatException, which the pattern's group count cannot
        /// prevent.
        /// </summary>
        protected override void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
            GroupCollection groups = Matches_RegExPlayerActions[0].Groups;

            if (groups.Count >= 3)
            {
                string player_name = groups[1].Value;
                string action_text = groups[2].Value;
                float amount = 0;
                float call_amount = 0;
                float bet_amt = 0;
                Player current_player;
                if (!current_game.players.TryGetValue(player_name, out current_player))
                {
                    throw (new Exception("Error finding player"));
                }

                switch (action_text)
                {
                    case "posts ante":
                    case "ante":

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting ante amount"));
                        }
                        // The ante is stored on the game, so each ante line overwrites the
                        // previous one. With ParseMajor it is then charged as a call.
                        current_game.amt_ante = amount;
                        if (!ParseMajor)
                        {
                            break;
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        break;

                    case "has small blind":

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting small blind amount"));
                        }
                        // A small blind already taken from the game ID line wins. The posted
                        // amount is only used when the stake is still zero.
                        if (current_game.amt_sb == 0)
                        {
                            current_game.amt_sb = amount;
                        }

                        // Records who sits in the small blind by name. The blind is charged
                        // through ProcessCall only when ParseMajor is set.
                        current_game.in_sb = current_player._player_name;

                        if (!ParseMajor)
                        {
                            break;
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        break;

                    case "has big blind":
                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting big blind amount"));
                        }
                        if (current_game.amt_bb == 0)
                        {
                            current_game.amt_bb = amount;
                        }

                        // Records the big blind seat by name. The same zero-only rule as the small
                        // blind applies to amt_bb above.
                        current_game.in_bb = current_player._player_name;
                        if (!ParseMajor)
                        {
                            break;
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        break;

                    case "folds":
                        // Folding only sets the flag; no chips move and the Model is not called.
                        current_player.folded = 1;
                        break;

                    case "bets":
                        if (!ParseMajor)
                        {
                            break;
                        }

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting bet amount"));
                        }

                        _model.ProcessBet(current_game, amount, current_player);

                        // ProcessBet has already run, so chips are accounted for even when
                        // evaluation is skipped for a non-processable player or a zero bet.
                        if (!current_player.processable || amount == 0)
                        {
                            break;
                        }

                        _model.EvaluateBet(current_game, amount, current_player);
                        break;

                    case "raises":
                        if (!ParseMajor)
                        {
                            break;
                        }

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting raise amount"));
                        }

                        // The captured amount is split into the part owed and the extra raise. For
                        // example, a player owing 2 who raises 10 is charged a call of 2 and a bet
                        // of 8.
                        call_amount = current_player.bet_to_be_called;
                        bet_amt = amount - current_player.bet_to_be_called;

                        _model.ProcessCall(current_game, call_amount, current_player);
                        _model.ProcessBet(current_game, bet_amt, current_player);

                        if (!current_player.processable || amount == 0)
                        {
                            break;
                        }

                        _model.EvaluateRaise(current_game, call_amount, bet_amt, current_player);

                        break;

                    case "calls":

                        if (!ParseMajor)
                        {
                            break;
                        }

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting call amount"));
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        // Post-flop calls are always evaluated. Preflop calls are evaluated only
                        // when at least one big blind. With a big blind of 1, a small blind
                        // calling 0.5 is charged but not scored.
                        if ((current_game.round > GameRound.Preflop || (current_game.round == GameRound.Preflop &&
                            amount >= current_game.amt_bb)) && current_player.processable && amount != 0)
                        {
                            _model.EvaluateCall(current_game, amount, current_player);
                        }

                        break;

                    case "checks":
                        // "checks" wont display amt
                        break;

                    case "allin":
                        if (!ParseMajor)
                        {
                            break;
                        }

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(groups[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting allin amount"));
                        }

                        // An all-in below the amount owed is a short call; otherwise it is a call
                        // plus a raise of the excess. With 5 owed, all-in 3 is a call of 3, and
                        // all-in 12 is a call of 5 plus a bet of 7.
                        if (amount < current_player.bet_to_be_called)
                        {
                            call_amount = amount;
                            _model.ProcessCall(current_game, call_amount, current_player);

                            if (current_player.processable && amount != 0)
                            {
                                _model.EvaluateCall(current_game, amount, current_player);
                            }
                        }
                        else
                        {
                            call_amount = current_player.bet_to_be_called;
                            bet_amt = amount - current_player.bet_to_be_called;

                            _model.ProcessCall(current_game, call_amount, current_player);
                            _model.ProcessBet(current_game, bet_amt, current_player);

                            if (current_player.processable && amount != 0)
                            {
                                _model.EvaluateRaise(current_game, call_amount, bet_amt, current_player);
                            }
                        }

                        current_player.allin = 1;

                        // After the Model has deducted the all-in, the stack must be exactly zero
                        // as a float, or parsing stops with an exception.
                        if (current_player._chip_count != 0)
                        {
                            throw (new Exception("Chip count != 0 after allin"));
                        }

                        break;

                    case "received card:":
                        if (current_game.game_id == 777384353)
                        {
                            dummy_var = 53464236;
                        }
                        // The card comes from group 3, with a "10" rank rewritten as "T" and a
                        // repeated card ignored. The player is then marked as dealt in, undoing
                        // the fold set at the start timestamp.
                        if (!string.IsNullOrEmpty(groups[3].Value))
                        {
                            if (!current_game.players[player_name].hole_cards.Contains(groups[3].Value.Replace("10", "T")))
                                current_game.players[player_name].hole_cards.Add(groups[3].Value.Replace("10", "T"));
                        }
                        current_game.players[player_name].folded = 0;
                        break;

                    // A hidden card only marks the player as dealt in; no card is stored.
                    case "received a card.":
                        if (current_game.game_id == 777384353)
                        {
                            dummy_var = 53464236;
                        }
                        current_game.players[player_name].folded = 0;
                        break;

                    case "receives card:":
                        current_game.players[player_name].folded = 0;
                        break;
                }
            }
            else
            {
                throw (new Exception("Error reading player actions"));
            }
        }

        /// <summary>
        /// Marks the named player as having mucked and throws if the player is unknown. The
        /// collected amount is set only when group 2 holds digits, so an empty "Collects:" leaves
        /// amount_collected unchanged.
        /// </summary>
        protected override void ProcessPlayerMucks(Game current_game, MatchCollection Matches_RegExPlayerMucks)
        {
            GroupCollection groups = Matches_RegExPlayerMucks[0].Groups;

            if (groups[1].Success)
            {
                string player_name = groups[1].Value;
                Player current_player;
                if (!current_game.players.TryGetValue(player_name, out current_player))
                {
                    throw (new Exception("Error finding player"));
                }

                current_player.mucked_cards = true;

                if (groups[2].Success && !string.IsNullOrEmpty(groups[2].Value))
                {
                    current_player.amount_collected = Convert.ToSingle(groups[2].Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                throw (new Exception("Error reading muck"));
            }
        }
    }
}
