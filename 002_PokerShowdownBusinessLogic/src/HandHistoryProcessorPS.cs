/*
 * Sets up regular expressions for hand-history text whose headers name PokerStars or Full Tilt,
 * and turns matched player-action lines into changes on the game and its players plus calls into
 * the model. The constructor fills the header list and the pattern fields inherited from
 * HandHistoryProcessor. ProcessPlayerActions reads the groups of one action match by number.
 * Game-ID and end-timestamp matches are ignored here. Money moves reach the model only while
 * ParseMajor is set, but folds and received cards are recorded either way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PokerShowdown_BusinessLogic
{
    class HandHistoryProcessorPS : HandHistoryProcessor
    {
        public HandHistoryProcessorPS(Model model) : base(model)
        {
            site = "PS";

            // Groups: 1 the site word, 2 the hand number, 3 and 4 the two stakes figures on either
            // side of "/" (with an optional "$" and " USD"), 5 everything after " - ". For a
            // header like "PokerStars Hand #123: Hold'em ($0.01/$0.02 USD) - ...", group 2 is
            // "123", group 3 is "0.01" and group 4 is "0.02".
            Regex reg = new Regex(@"^.*?(PokerStars) (?:Game|Stage|Hand) #([0-9]*):?.*?\(\$?([0-9\.]+)/\$?([0-9\.]+)(?: USD)?\)?.*? - (.*)$", RegexOptions.IgnoreCase);
            RegExHeaders.Add(reg);

            // This header form has no stakes pair: group 3 is the text between the number and the
            // first "$", and group 4 is a single dollar amount.
            reg = new Regex(@"^.*?(Stage) #([0-9]*):?(.*?)\$([0-9\.]+) - (.*)$", RegexOptions.IgnoreCase);
            RegExHeaders.Add(reg);

            // Same group layout as the PokerStars header, keyed on "Full Tilt".
            reg = new Regex(@"^.*?(Full Tilt) (?:Game|Stage|Hand) #([0-9]*):?.*?\(\$?([0-9\.]+)/\$?([0-9\.]+)(?: USD)?\)?.*? - (.*)$", RegexOptions.IgnoreCase);
            RegExHeaders.Add(reg);

            RegExGameTimestampEnd = new Regex(@"^Game ended at: (.*)$", RegexOptions.IgnoreCase);
            RegExButtonPosition = new Regex(@"^.*Seat #([0-9]+) is the button$", RegexOptions.IgnoreCase);
            // The seat number may be followed by ":" or " -". The lazy name group stops at the
            // first " (amount in chips)", so names containing other parentheses still parse. Group
            // 4 is set only for "out of hand".
            RegExPlayerSeats = new Regex(@"^Seat ([0-9]+)(?:\:| -) (.*?) \(\$?([0-9\.]+) in chips\) ?(out of hand)?.*$", RegexOptions.IgnoreCase);
            RegExDealtTo = new Regex(@"^Dealt to (.*?) \[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\].*$", RegexOptions.IgnoreCase);
            // Groups: 1 the name up to the first ": ", 2 the action keyword, 3 a plain amount, 4
            // and 5 the "X to Y" pair, 6 bracketed or parenthesized text, 7 the " and is all-in"
            // suffix. For "raises $2 to $4", group 3 takes "2", group 4 is empty and group 5 is
            // "4".
            RegExPlayerActions = new Regex(@"^(.*?): (posts the ante|posts small blind|posts big blind|folds|bets|raises|calls|checks|allin|received a card\.|received card:) ?(?:\$?([0-9\.]*))?(?:\$?([0-9\.]*) to \$?([0-9\.]*))?(?:[\(|\[]([0-9a-zA-Z\s]*)[\)|\]])?( and is all-in)?$", RegexOptions.IgnoreCase);
            // Group 5 is a fourth card inside the same bracket. Group 6 is a card in a separate
            // trailing bracket.
            RegExBoard = new Regex(@"^.*(FLOP|TURN|RIVER).*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*) ([0-9a-zA-Z]*)(?: ([0-9a-zA-Z]*))?\](?: \[([0-9a-zA-Z]*)\])?$", RegexOptions.IgnoreCase);
            // Position tags before "showed" are skipped. The won amount in group 4 may contain
            // commas, unlike the other amount groups.
            RegExPlayerShows = new Regex(@"^Seat [0-9]+: (.*?) (?:\((?:button|big blind|small blind)\) )*?showed.*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\](?: and won )?(?:\(\$?([0-9,\.]*)\))?.*$", RegexOptions.IgnoreCase);
            RegExPlayerMucks = new Regex(@"^Seat [0-9]+: (.*?) (?:\((?:button|big blind|small blind)\) )*?mucked.*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\].*$", RegexOptions.IgnoreCase);
            RegExPlayerCollects = new Regex(@"^(.*?) collected \$?([0-9\.]*).*$", RegexOptions.IgnoreCase);
            RegExPot = new Regex(@"^Total pot \$?([0-9\.]*).*$", RegexOptions.IgnoreCase);
        }


        /// <summary>
        /// Intentionally empty: game-ID matches change nothing for this site.
        /// </summary>
        protected override void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {
        }
        protected override void ProcessTimestampEnd(Game current_game, MatchCollection Matches_RegExGameTimestampEnd, ProcessingResults results)
        {
        }
        protected override void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
            // Only the first match is read, so each call handles one line.
            System.Text.RegularExpressions.GroupCollection group = Matches_RegExPlayerActions[0].Groups;
            string name;
            string action;
            float amt = 0.0f;
            Player player;

            //For calculating total bet/raise amounts
            float bet_to_be_called = 0.0f, amt_raised = 0.0f;

            if (group[1].Success && group[2].Success)
            {
                name = group[1].Value;
                action = group[2].Value;

                // The name must match a key of current_game.players exactly. An action by an
                // unseated name stops processing.
                if (!current_game.players.TryGetValue(name, out player))
                {
                    throw new Exception("Error finding player, current line: ");
                }

                // Comparison is case-sensitive, although the regex ignores case, so a keyword in
                // other casing falls to default. "checks" and "received a card." also fall to
                // default and change nothing.
                switch (action)
                {
                    case "posts the ante":
                        if (group[3].Success)
                        {
                            // InvariantCulture makes "." the decimal separator whatever the
                            // machine locale.
                            amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting ante amount");
                        }
                        // An ante posted all-in may be short, so only an ante without the all-in
                        // suffix sets the game's ante amount.
                        if (!group[7].Success)
                        {
                            current_game.amt_ante = amt;
                        }
                        // Amounts are passed to the model only while ParseMajor is true;
                        // the action is still parsed and can throw either way.
                        if (ParseMajor)
                        {
                            // Antes and blinds go to the model as calls of the posted amount.
                            _model.ProcessCall(current_game, amt, player);
                        }
                        break;

                    case "posts small blind":
                        if (group[3].Success)
                        {
                            amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting small blind amount");
                        }
                        if (ParseMajor)
                        {
                            _model.ProcessCall(current_game, amt, player);
                        }
                        break;
                    case "posts big blind":
                        if (group[3].Success)
                        {
                            amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting big blind amount");
                        }
                        if (ParseMajor)
                        {
                            _model.ProcessCall(current_game, amt, player);
                        }
                        break;

                    case "folds":
                        // The fold is stored on the player even when ParseMajor is false.
                        player.folded = 1;
                        break;

                    case "bets":
                        if (ParseMajor)
                        {
                            if (group[3].Success)
                            {
                                amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                throw new Exception("Error getting bet amount");
                            }

                            _model.ProcessBet(current_game, amt, player);

                            // Zero amounts and non-processable players are moved through the model
                            // but not evaluated.
                            if (player.processable && amt != 0)
                            {
                                _model.EvaluateBet(current_game, amt, player);
                            }
                        }
                        break;

                    case "raises":
                        if (ParseMajor)
                        {
                            if (group[3].Success)
                            {
                                amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                throw new Exception("Error getting raise amount");
                            }

                            // amt is the raise increment (group 3), not the "to" total. The owed
                            // amount is copied before ProcessCall runs, so EvaluateRaise receives
                            // the value from before the call. Example: owing 2 and "raises $2 to
                            // $4" gives a call of 2, then a bet of 2.
                            bet_to_be_called = player.bet_to_be_called;
                            amt_raised = amt;

                            _model.ProcessCall(current_game, bet_to_be_called, player);
                            _model.ProcessBet(current_game, amt_raised, player);

                            if (player.processable && amt != 0)
                            {
                                _model.EvaluateRaise(current_game, bet_to_be_called, amt_raised, player);
                            }
                        }
                        break;

                    case "calls":
                        if (ParseMajor)
                        {
                            if (group[3].Success)
                            {
                                amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                throw new Exception("Error getting call amount");
                            }

                            _model.ProcessCall(current_game, amt, player);

                            // On later rounds any call is evaluated. Preflop, only calls of at
                            // least the big blind are evaluated. With amt_bb 0.02, a call of 0.01
                            // is processed but not evaluated.
                            if ((current_game.round > 0 || (current_game.round == 0 && amt >= current_game.amt_bb)) && player.processable && amt != 0)
                            {
                                _model.EvaluateCall(current_game, amt, player);
                            }
                        }
                        break;

                    case "allin":
                        if (ParseMajor)
                        {
                            if (group[3].Success)
                            {
                                amt = Convert.ToSingle(group[3].Value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                throw new Exception("Error getting allin amount");
                            }

                            // Here amt is the total pushed. Nothing owed makes it a bet. Up to the
                            // owed amount makes it a call, possibly short. Above that, it splits
                            // into the owed call and the remainder as a raise. Example: owing 3
                            // and all-in for 10 gives a call of 3 and a raise of 7.
                            if (player.bet_to_be_called == 0)
                            {
                                _model.ProcessBet(current_game, amt, player);

                                if (player.processable && amt != 0)
                                {
                                    _model.EvaluateBet(current_game, amt, player);
                                }
                            }
                            else if (amt <= player.bet_to_be_called)
                            {
                                _model.ProcessCall(current_game, amt, player);

                                if (player.processable && amt != 0)
                                {
                                    _model.EvaluateCall(current_game, amt, player);
                                }
                            }
                            else
                            {
                                bet_to_be_called = player.bet_to_be_called;
                                amt_raised = amt - player.bet_to_be_called;

                                _model.ProcessCall(current_game, bet_to_be_called, player);
                                _model.ProcessBet(current_game, amt_raised, player);

                                if (player.processable && amt != 0)
                                {
                                    _model.EvaluateRaise(current_game, bet_to_be_called, amt_raised, player);
                                }
                            }

                            player.allin = 1;
                            // After the all-in is processed, the player must hold no chips. Any
                            // other count means the amounts disagree, and processing stops.
                            if (player._chip_count != 0)
                            {
                                throw new Exception("Chip count != 0 after allin");
                            }
                        }
                        break;

                    case "received card:":
                        // The card is in the bracket group 6. "10" is rewritten to "T" before the
                        // duplicate check and the add, so both use the same card form and a card
                        // already held is not added again.
                        if (group[6].Success  && (!string.IsNullOrEmpty(group[6].Value) && !(current_game.players[name].hole_cards.Contains(group[6].Value.Replace("10", "T")))))
                        {
                                current_game.players[name].hole_cards.Add(group[6].Value.Replace("10", "T"));
                        }

                        break;

                    default:
                        break;
                };
            }
            else
            {
                // Reached when the name or action group did not succeed, so the line cannot be
                // attributed to a player.
                throw new Exception("Error reading player actions");
            }

        }
    }
}
