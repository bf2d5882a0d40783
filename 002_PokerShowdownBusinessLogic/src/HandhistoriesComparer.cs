/*
 * Treats two Handhistories as equal when Site and GameId match, ignoring Id and Hh. Collections
 * built with this comparer therefore group records by site and game id alone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace PokerShowdown_BusinessLogic
{
    public class HandhistoriesComparer : EqualityComparer<Handhistories>
    {
        public override bool Equals(Handhistories hh1, Handhistories hh2)
        {
            if (hh1 == null && hh2 == null)
                return true;
            else if (hh1 == null || hh2 == null)
                return false;
            else if (hh1.Site == hh2.Site && hh1.GameId == hh2.GameId)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hashes the concatenation of Site and GameId with MD5 and takes the first four bytes as
        /// the int. Records that Equals matches therefore get equal hashes, and a null GameId adds
        /// nothing to the text.
        /// </summary>
        public override int GetHashCode(Handhistories hh)
        {
            var tc = hh.Site + hh.GameId;
            return BitConverter.ToInt32(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(tc)), 0);
        }
    }
}
