/*
 * Supplies equality for showdowns that looks only at site, game id and player name, so a
 * dictionary or set using it treats two records of the same player in the same game as one,
 * whatever their statistics. Its hash is the same MD5-based value that Showdowns.GetHashCode
 * returns.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace PokerShowdown_BusinessLogic
{
    public class ShowdownsComparer : EqualityComparer<Showdowns>
    {
        // Custom comparer for comparing showdowns:
        public override bool Equals(Showdowns s1, Showdowns s2)
        {
            // These null tests use the Showdowns == operator, so a non-null s1 tested against null
            // gets its UpdateReason set to "Null reference".
            if (s1 == null && s2 == null)
            {
                return true;
            }
            else if (s1 == null || s2 == null)
            {
                return false;
            }
            else if (s1.Site == s2.Site && s1.GameId == s2.GameId && s1.PlayerName == s2.PlayerName)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode(Showdowns s)
        {
            String input_string = s.Site + s.GameId.ToString() + s.PlayerName;
            MD5 md5 = MD5.Create();
            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(input_string)), 0);
        }
    }
}
