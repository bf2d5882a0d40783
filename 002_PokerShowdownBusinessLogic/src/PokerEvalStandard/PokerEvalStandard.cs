/*
 * Works out each Hold'em player's win percentage and pot equity by dealing every completion of the
 * board from the unused cards and ranking each player's seven cards. CalculatePlayerOdds turns the
 * cards into per-suit 13-bit rank masks, builds the remaining deck and calls Deal. Deal recurses
 * over the card combinations and calls Score once for each complete board. Score ranks every
 * player with HandValue and adds to the wins and shares counters. Those counters, the players'
 * masks and the deck are instance fields reset on each call, so one instance must not run two
 * calculations at once.
 */
using System;
using System.Collections.Generic;

namespace PokerEvalStandard
{
    /// <summary>
    /// Texas Hold'em odds by exhaustive enumeration: the board is completed to five cards in every
    /// possible way from the cards not in play, each player's best five of seven cards is ranked,
    /// and outright wins and shares of the pot are counted.
    /// </summary>
    public class PokerEvalStandard
    {
        /// <summary>
        /// A card is numbered suit * 13 + rank, with rank its index in RANKS (deuce 0, ace 12) and
        /// suit its index in SUITS, so hearts are 0 to 12 and spades 39 to 51; all 52 fit in the
        /// bits of one long.
        /// </summary>
        const string RANKS = "23456789TJQKA";
        const string SUITS = "hdcs";
        const string BOARD_SEPARATOR = "--";
        const int NUMBER_RANKS = 13;
        const int NUMBER_SUITS = 4;
        const int BOARD_SIZE = 5;
        /// <summary>
        /// A hand value packs the category into bits 26 and up, the deciding ranks as a rank mask
        /// in bits 13 to 25 and the kickers in bits 0 to 12, so plain integer comparison orders
        /// hands; the largest category, 8 &lt;&lt; 26, still fits in an int.
        /// </summary>
        const int CATEGORY_SHIFT = 26;
        const int MAJOR_SHIFT = 13;

        const int PAIR = 1;
        const int TWO_PAIR = 2;
        const int THREE_OF_A_KIND = 3;
        const int STRAIGHT = 4;
        const int FLUSH = 5;
        const int FULL_HOUSE = 6;
        const int FOUR_OF_A_KIND = 7;
        const int STRAIGHT_FLUSH = 8;

        // Tables over 13-bit rank masks, where bit 0 is a deuce and bit 12 an ace.
        static readonly int[] bit_count = new int[1 << NUMBER_RANKS];
        static readonly int[] straight_high = new int[1 << NUMBER_RANKS];
        // top_bits[k][mask] keeps only the k highest ranks of mask.
        static readonly int[][] top_bits = new int[BOARD_SIZE + 1][];

        /// <summary>
        /// Per-calculation state: player_suits[p, s] is player p's hole cards of suit s as a rank
        /// mask, hand_values holds the current board's value per player, wins counts boards won
        /// alone, shares sums fractions of pots won, boards counts boards scored, and deck is the
        /// unused cards in ascending order.
        /// </summary>
        int[,] player_suits;
        int[] hand_values;
        long[] wins;
        double[] shares;
        long boards;
        int[] deck;

        static PokerEvalStandard()
        {
            for (int k = 0; k <= BOARD_SIZE; k++)
            {
                top_bits[k] = new int[1 << NUMBER_RANKS];
            }

            for (int mask = 0; mask < (1 << NUMBER_RANKS); mask++)
            {
                int kept = 0;
                int count = 0;
                // Walking from the ace down, kept grows one rank at a time and row count records
                // it, so for a mask of A, K, 5 and 2, row 1 is the ace, row 2 ace and king, and
                // rows 4 and 5 the whole mask.
                for (int rank = NUMBER_RANKS - 1; rank >= 0; rank--)
                {
                    if ((mask & (1 << rank)) != 0)
                    {
                        kept |= 1 << rank;
                        count++;
                        if (count <= BOARD_SIZE)
                        {
                            top_bits[count][mask] = kept;
                        }
                    }
                }
                bit_count[mask] = count;
                for (int k = count + 1; k <= BOARD_SIZE; k++)
                {
                    top_bits[k][mask] = mask;
                }

                // The highest five ranks in a row; the ace also plays low in A-2-3-4-5, whose
                // high card is the five (rank 3).
                straight_high[mask] = -1;
                // straight_high holds the rank of the straight's top card, or -1; starting from
                // the ace gives the highest run, so for deuce through seven, high 6 fails without
                // an eight and high 5 matches, the seven.
                for (int high = NUMBER_RANKS - 1; high >= 4 && straight_high[mask] < 0; high--)
                {
                    int run = 0x1F << (high - 4);
                    if ((mask & run) == run)
                    {
                        straight_high[mask] = high;
                    }
                }
                // The wheel counts only when no higher run exists, so A-2-3-4-5-6 is a six-high
                // straight, rank 4.
                if (straight_high[mask] < 0 && (mask & 0x100F) == 0x100F)
                {
                    straight_high[mask] = 3;
                }
            }
        }

        /// <summary>
        /// cards holds two hole cards per player in player order, optionally followed by "--"
        /// and the board ("Ah Kd Qs Qc -- 2h 7d 9c"); number_cards counts its tokens, "--"
        /// included. player_odds[i] receives player i's figures.
        /// </summary>
        public void CalculatePlayerOdds(string cards, int number_cards, PlayerOdds[] player_odds)
        {
            string[] tokens = cards.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<int> hole_cards = new List<int>();
            List<int> board = new List<int>();
            bool on_board = false;

            for (int i = 0; i < number_cards && i < tokens.Length; i++)
            {
                // Tokens after the separator are board cards; those before it pair up in order,
                // cards 0 and 1 to player 0, cards 2 and 3 to player 1.
                if (tokens[i] == BOARD_SEPARATOR)
                {
                    on_board = true;
                }
                else if (on_board)
                {
                    board.Add(ParseCard(tokens[i]));
                }
                else
                {
                    hole_cards.Add(ParseCard(tokens[i]));
                }
            }

            int number_players = hole_cards.Count / 2;
            player_suits = new int[number_players, NUMBER_SUITS];
            hand_values = new int[number_players];
            wins = new long[number_players];
            shares = new double[number_players];
            boards = 0;

            long cards_in_play = 0;
            for (int i = 0; i < number_players * 2; i++)
            {
                int card = hole_cards[i];
                player_suits[i / 2, card / NUMBER_RANKS] |= 1 << (card % NUMBER_RANKS);
                cards_in_play |= 1L << card;
            }

            int[] board_suits = new int[NUMBER_SUITS];
            foreach (int card in board)
            {
                board_suits[card / NUMBER_RANKS] |= 1 << (card % NUMBER_RANKS);
                cards_in_play |= 1L << card;
            }

            List<int> remaining = new List<int>();
            for (int card = 0; card < NUMBER_RANKS * NUMBER_SUITS; card++)
            {
                if ((cards_in_play & (1L << card)) == 0)
                {
                    remaining.Add(card);
                }
            }
            deck = remaining.ToArray();

            // The board is completed with 5 minus the known board cards: heads-up with no board
            // leaves 48 cards and C(48,5) = 1,712,304 boards, while a dealt flop leaves 45 cards
            // and 990 turn and river pairs.
            Deal(0, BOARD_SIZE - board.Count, board_suits[0], board_suits[1], board_suits[2], board_suits[3]);

            for (int i = 0; i < number_players; i++)
            {
                // wins counts only boards won alone while shares also splits ties, so a player's
                // equity is never below their win percentage.
                player_odds[i].expected_win_percentage = (float)(wins[i] * 100.0 / boards);
                player_odds[i].expected_equity = (float)(shares[i] * 100.0 / boards);
                player_odds[i].boards_evaluated = (int)boards;
            }
        }

        private static int ParseCard(string card)
        {
            int rank = card.Length == 2 ? RANKS.IndexOf(char.ToUpperInvariant(card[0])) : -1;
            int suit = card.Length == 2 ? SUITS.IndexOf(char.ToLowerInvariant(card[1])) : -1;
            if (rank < 0 || suit < 0)
            {
                throw new ArgumentException(String.Format("Invalid card: {0}", card));
            }
            return suit * NUMBER_RANKS + rank;
        }

        // Adds cards_to_deal more cards from deck[start..] to the board, one suit mask per suit.
        private void Deal(int start, int cards_to_deal, int hearts, int diamonds, int clubs, int spades)
        {
            if (cards_to_deal == 0)
            {
                Score(hearts, diamonds, clubs, spades);
                return;
            }

            // Picks go in ascending deck order past the last card chosen, and the bound leaves
            // room for the picks still owed, so each board is dealt once with no card repeated;
            // with 2 to deal from 45, the first pick stops at index 43.
            for (int i = start; i <= deck.Length - cards_to_deal; i++)
            {
                int card = deck[i];
                int bit = 1 << (card % NUMBER_RANKS);
                switch (card / NUMBER_RANKS)
                {
                    case 0:
                        Deal(i + 1, cards_to_deal - 1, hearts | bit, diamonds, clubs, spades);
                        break;
                    case 1:
                        Deal(i + 1, cards_to_deal - 1, hearts, diamonds | bit, clubs, spades);
                        break;
                    case 2:
                        Deal(i + 1, cards_to_deal - 1, hearts, diamonds, clubs | bit, spades);
                        break;
                    default:
                        Deal(i + 1, cards_to_deal - 1, hearts, diamonds, clubs, spades | bit);
                        break;
                }
            }
        }

        private void Score(int hearts, int diamonds, int clubs, int spades)
        {
            int best = -1;
            int number_winners = 0;
            int number_players = hand_values.Length;

            for (int i = 0; i < number_players; i++)
            {
                int value = HandValue(hearts | player_suits[i, 0], diamonds | player_suits[i, 1],
                    clubs | player_suits[i, 2], spades | player_suits[i, 3]);
                hand_values[i] = value;
                if (value > best)
                {
                    best = value;
                    number_winners = 1;
                }
                else if (value == best)
                {
                    number_winners++;
                }
            }

            // A second pass is needed because the number of winners is known only after every
            // player is ranked; with two of three players tied for best, each gets 0.5 of a share
            // and neither a win.
            for (int i = 0; i < number_players; i++)
            {
                if (hand_values[i] == best)
                {
                    if (number_winners == 1)
                    {
                        wins[i]++;
                    }
                    shares[i] += 1.0 / number_winners;
                }
            }
            boards++;
        }

        /// <summary>
        /// Ranks the best five of seven cards given as one rank mask per suit. A higher value is a
        /// better hand: the category sits above bit 26, then the ranks that decide it, then the
        /// kickers.
        /// </summary>
        private static int HandValue(int s0, int s1, int s2, int s3)
        {
            int all = s0 | s1 | s2 | s3;

            int flush = 0;
            if (bit_count[s0] >= BOARD_SIZE)
            {
                flush = s0;
            }
            else if (bit_count[s1] >= BOARD_SIZE)
            {
                flush = s1;
            }
            else if (bit_count[s2] >= BOARD_SIZE)
            {
                flush = s2;
            }
            else if (bit_count[s3] >= BOARD_SIZE)
            {
                flush = s3;
            }

            if (flush != 0 && straight_high[flush] >= 0)
            {
                return (STRAIGHT_FLUSH << CATEGORY_SHIFT) | straight_high[flush];
            }

            int four = s0 & s1 & s2 & s3;
            if (four != 0)
            {
                return (FOUR_OF_A_KIND << CATEGORY_SHIFT) | (four << MAJOR_SHIFT) | top_bits[1][all & ~four];
            }

            // Ranks held at least three times, and at least twice.
            int three = (s0 & s1 & s2) | (s0 & s1 & s3) | (s0 & s2 & s3) | (s1 & s2 & s3);
            int two = (s0 & s1) | (s0 & s2) | (s0 & s3) | (s1 & s2) | (s1 & s3) | (s2 & s3);

            if (three != 0)
            {
                // trips keeps only the highest rank held three times and pair takes the other
                // ranks held at least twice, so two sets of trips, sevens and fives, become sevens
                // full of fives.
                int trips = top_bits[1][three];
                int pair = two & ~trips;
                if (pair != 0)
                {
                    return (FULL_HOUSE << CATEGORY_SHIFT) | (trips << MAJOR_SHIFT) | top_bits[1][pair];
                }
            }

            if (flush != 0)
            {
                return (FLUSH << CATEGORY_SHIFT) | top_bits[BOARD_SIZE][flush];
            }

            if (straight_high[all] >= 0)
            {
                return (STRAIGHT << CATEGORY_SHIFT) | straight_high[all];
            }

            if (three != 0)
            {
                // Here three holds one rank, since any second rank held twice would already have
                // made a full house; the two best other ranks are the kickers.
                return (THREE_OF_A_KIND << CATEGORY_SHIFT) | (three << MAJOR_SHIFT) | top_bits[2][all & ~three];
            }

            if (bit_count[two] >= 2)
            {
                // With three pairs only the top two count, and the third pair's rank can still be
                // the kicker: kings, nines, fours and a deuce give kings and nines with a four
                // kicker.
                int pairs = top_bits[2][two];
                return (TWO_PAIR << CATEGORY_SHIFT) | (pairs << MAJOR_SHIFT) | top_bits[1][all & ~pairs];
            }

            if (two != 0)
            {
                return (PAIR << CATEGORY_SHIFT) | (two << MAJOR_SHIFT) | top_bits[3][all & ~two];
            }

            return top_bits[BOARD_SIZE][all];
        }
    }
}
