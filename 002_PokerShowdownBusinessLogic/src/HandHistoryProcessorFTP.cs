/*
 * Parses Full Tilt Poker style hand histories, labelled "FTP", on top of HandHistoryProcessor. The
 * constructor supplies header, seat, dealt-card, action, board, showdown, muck, pot-collection and
 * total-pot patterns, and ProcessPlayerActions applies each matched action to the current Game
 * through the Model. Amounts may contain commas and pass through removeComma before
 * invariant-culture parsing. Unlike the ACR parser, this one keeps a running amt_in_round per
 * player and the posted blind in amt_blind. That lets a raise line, which gives the new total, be
 * converted into the chips actually added.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Variant for lines of the form "&lt;name&gt; &lt;action&gt;", with dollar amounts that can
    /// include thousands separators.
    /// </summary>
    class HandHistoryProcessorFTP : HandHistoryProcessor
    {
        public HandHistoryProcessorFTP(Model model) : base(model)
        {
            site = "FTP";
            // Group 1 is the site name and group 2 the game number. Groups 3 and 4 are the
            // optional small blind and the big blind, and group 5 is the trailing text after the
            // final dash separator. The pattern is case-insensitive and is appended to the
            // inherited header list.
            Regex reg = new Regex("^.*?(Full Tilt Poker|FullTiltPoker) Game #([0-9]*):?.*? - " +       // FTP Specific
                ".*?\\(?\\$?([0-9,\\.]+)?/?\\$?([0-9,\\.]+)(?: USD)??\\)?.*? " +                         // Shared
                "(?:- [a-zA-Z' ]+ )?- (.*)$", RegexOptions.IgnoreCase);  // Shared
            RegExHeaders.Add(reg);

            RegExGameTimestampEnd = new Regex("^Game ended at: (.*)$", RegexOptions.IgnoreCase);      // Shared with ACR sites
            RegExButtonPosition = new Regex("^The button is in seat #([0-9]+)$", RegexOptions.IgnoreCase);   // FTP specific - may need to modify based on subclass
            // Group 1 is the seat, group 2 the name and group 3 the stack, which may contain
            // commas. Group 4 captures an optional "out of hand" or "is sitting out" marker.
            RegExPlayerSeats = new Regex("^Seat ([0-9]+): (.*?) \\(\\$?([0-9,\\.]+)\\)" +           // FTP Specific - may need to modify based on subclass
                "( out of hand|, is sitting out)?$", RegexOptions.IgnoreCase);
            // Captures the receiving player and the two hole cards.
            RegExDealtTo = new Regex("^Dealt to (.*?) \\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\\].*$", RegexOptions.IgnoreCase);

            // Group 1 is the name and group 2 the keyword. Group 3 is a single amount, groups 4
            // and 5 hold the "to" form, and group 6 is a bracketed card; a ", and is all in"
            // suffix is accepted. For "Ann raises $6.36 to $26.96", group 3 is 6.36 and group 5 is
            // 26.96.
            RegExPlayerActions = new Regex("^(.*?) (posts the ante|posts the small blind of|posts the big blind of|" +
                "has returned|folds|bets|raises|calls|checks|allin|received a card\\.|received card:) ?" + // FTP Specific
                "(?:\\$?([0-9,\\.]*))?(?:\\$?([0-9,\\.]*) to \\$?([0-9,\\.]*))?" +      // FTP Specific, e.g. "raises [$6.36 to $26.96]"
                "(?:[\\(|\\[]([0-9a-zA-Z]*)[\\)|\\]])?(?:, and is all in)?$", RegexOptions.IgnoreCase);  // Shared?

            // Same street and card groups as the shared board format, plus an optional "(Total
            // Pot: ...)" suffix.
            RegExBoard = new Regex("" +
                "^.*(FLOP|TURN|RIVER).*\\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*) ([0-9a-zA-Z]*)(?: ([0-9a-zA-Z]*))?\\]" + // Shared ?
                "(?: \\[([0-9a-zA-Z]*)\\])?(?: \\(Total Pot:.*\\))?$", RegexOptions.IgnoreCase);

            // An optional "Seat n: " prefix and any position labels are skipped. Groups 2 and 3
            // are the shown cards, and group 4 is an optional amount won.
            RegExPlayerShows = new Regex("^(?:Seat [0-9]+: )?(.*?) (?:\\((?:button|big blind|small blind)\\) )*?" +   // FTP specific - may need to modify based on subclass
                "(?:showed|shows) \\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\\](?: and won )?(?:\\(\\$?([0-9,\\.]*)\\))?.*$", RegexOptions.IgnoreCase);   // One line previous is probably FTP specific

            // Unlike the show pattern, the bracketed pair of cards is required here, so a muck
            // line without cards does not match.
            RegExPlayerMucks = new Regex("^(?:Seat [0-9]+: )?(.*?) (?:\\((?:button|big blind|small blind)\\) )*?" +   
                "(?:mucked|mucks)(?: \\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\\]).*?$", RegexOptions.IgnoreCase);

            // Captures the winner and the amount for a main or side pot.
            RegExPlayerCollects = new Regex("" +
                "^(.*?) wins the (?:main|side)? ?pot \\(\\$?([0-9,\\.]*)\\).*$", RegexOptions.IgnoreCase);
            // Captures the total pot amount.
            RegExPot = new Regex("" +
                "^Total pot \\$?([0-9,\\.]*).*$", RegexOptions.IgnoreCase);


        }
        protected override void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {

        }

        /// <summary>
        /// Follows the same dispatch as the ACR parser, with the amount from group 3, except for
        /// raises. Bets, calls, raises and all-ins also add to amt_in_round. That running total is
        /// what a raise in the same round subtracts.
        /// </summary>
        protected override void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
            GroupCollection groups = Matches_RegExPlayerActions[0].Groups;

            if (groups.Count >= 3)
            {
                string player_name = groups[1].Value;
                string action_text = groups[2].Value;
                float amount = 0;
                Player current_player;
                if (!current_game.players.TryGetValue(player_name, out current_player))
                {
                    // The name must match a seated player exactly, including case.
                    throw (new Exception("Error finding player, current line: "));
                }

                switch (action_text)
                {
                    case "posts the ante":

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting ante amount"));
                        }
                        // Each ante line overwrites the game's ante. It is charged as a call only
                        // under ParseMajor.
                        current_game.amt_ante = amount;
                        if (!ParseMajor)
                        {
                            break;
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        break;

                    // Blinds may not always be set in Game ID - but blind can be all in
                    case "posts the small blind of":

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting small blind amount"));
                        }
                        if (current_game.amt_sb == 0)
                        {
                            current_game.amt_sb = amount;
                        }

                        current_game.in_sb = current_player._player_name;
                        // The blind is kept per player because blind posts do not add to
                        // amt_in_round. A preflop raise subtracts it separately.
                        current_player.amt_blind = amount;

                        if (!ParseMajor)
                        {
                            break;
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        break;

                    case "posts the big blind of":
                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting big blind amount"));
                        }
                        if (current_game.amt_bb == 0)
                        {
                            current_game.amt_bb = amount;
                        }

                        current_game.in_bb = current_player._player_name;
                        current_player.amt_blind = amount;
                        if (!ParseMajor)
                        {
                            break;
                        }

                        _model.ProcessCall(current_game, amount, current_player);

                        break;

                    case "folds":
                        current_player.folded = 1;
                        break;

                    // A player returning changes nothing.
                    case "has returned":
                        break;
                    case "bets":
                        if (!ParseMajor)
                        {
                            break;
                        }

                        if (groups.Count >= 4)
                        {
                            amount = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting bet amount"));
                        }

                        _model.ProcessBet(current_game, amount, current_player);
                        // Recorded so a later raise this round counts the chips already bet.
                        current_player.amt_in_round += amount;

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

                        if (current_game.game_id == 7289246354)
                        {
                            dummy_var = 6342;
                        }

                        // The raise total comes from group 5, the value after "to".
                        if (groups.Count >= 6)
                        {
                            amount = Convert.ToSingle(removeComma(groups[5].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting raise amount"));
                        }

                        // The bet is the "to" total minus what was already owed and what the player
                        // already bet or called this round. So with 4 to call and "to 20", the bet
                        // is 16, or 14 after an earlier bet of 2.
                        float call_amount = current_player.bet_to_be_called;
                        float bet_amt = amount - call_amount - current_player.amt_in_round;

                        if(current_game.round == GameRound.Preflop)
                        {
                            // Preflop, the posted blind is also already in the pot. With a small
                            // blind of 0.5 owing 0.5 and raising to 3, the bet is 3 - 0.5 - 0 -
                            // 0.5 = 2.
                            bet_amt -= current_player.amt_blind;
                        }

                        _model.ProcessCall(current_game, call_amount, current_player);
                        _model.ProcessBet(current_game, bet_amt, current_player);
                        // Both parts are added, so a re-raise later in the same round subtracts
                        // everything this player has put in.
                        current_player.amt_in_round += call_amount + bet_amt;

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
                            amount = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting call amount"));
                        }

                        _model.ProcessCall(current_game, amount, current_player);
                        // Kept in the round total for later raises by this player.
                        current_player.amt_in_round += amount;

                        // Same rule as the ACR parser: post-flop calls are always evaluated, and
                        // preflop calls only from one big blind upward.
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
                            amount = Convert.ToSingle(removeComma(groups[3].Value), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw (new Exception("Error getting allin amount"));
                        }

                        // Three cases. With nothing owed, the all-in is a bet. Up to the amount
                        // owed, it is a call. Above it, it is a call plus a raise of the excess;
                        // with 4 owed, all-in 3 is a call of 3 and all-in 10 is a call of 4 plus a
                        // bet of 6. The amount is split as given, without the amt_in_round or
                        // blind adjustments used for raises.
                        if (current_player.bet_to_be_called == 0)
                        {
                            _model.ProcessBet(current_game, amount, current_player);

                            if (current_player.processable && amount != 0)
                            {
                                _model.EvaluateBet(current_game, amount, current_player);
                            }
                        }
                        else if (amount <= current_player.bet_to_be_called)
                        {
                            _model.ProcessCall(current_game, amount, current_player);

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
                        // The whole all-in amount is added to the round total.
                        current_player.amt_in_round += amount;

                        // The Model must leave the stack at exactly zero after an all-in,
                        // otherwise an exception stops parsing.
                        if (current_player._chip_count != 0)
                        {
                            throw (new Exception("Chip count != 0 after allin"));
                        }

                        break;
                    case "received card:":
                        // The card is in the bracket group 6. A "10" rank becomes "T", and a
                        // duplicate card line is ignored. Unlike the ACR parser, the fold flag is
                        // not reset here.
                        if (!string.IsNullOrEmpty(groups[6].Value))
                        {
                            if (!current_game.players[player_name].hole_cards.Contains(groups[6].Value.Replace("10", "T")))
                                current_game.players[player_name].hole_cards.Add(groups[6].Value.Replace("10", "T"));
                        }
                        break;
                    case "received a card.":
                        //this is the same as dealt to
                        break;
                    case "receives card:":
                        break;
                }
            }
            else
            {
                throw (new Exception("Error reading player actions"));
            }
        }
    }
}
