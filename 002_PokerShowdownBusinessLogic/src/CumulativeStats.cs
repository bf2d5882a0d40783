using System;
using System.Text;
using System.Security.Cryptography;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Orders by parsed Timestamp with the newest first and then by NS, largest first. Equality
    /// compares most counters exactly and the float statistics to within 0.01.
    /// </summary>
    public class CumulativeStats : IComparable<CumulativeStats>, IEquatable<CumulativeStats>
    {
        public long id { get; set; }
        public string PlayerName { get; set; }
        public string Site { get; set; }
        public string Timestamp { get; set; }
        public int VM { get; set; }
        public int NS { get; set; } //NUM_SHOWDOWNS
        public float? AEXWP { get; set; } //Actual_EXWP

        public int? NW { get; set; } //num of wins
        public int? NAS { get; set; }//nas = num all wins
        public float? EXNW { get; set; } //exnw = EXWP - NW/NS, if exwp<nw/ns then a player wins once in a while but ignores pot-odds/expected value, player is a lucky donkey
        public float? LF1 { get; set; }
        /// <summary>
        /// Preflop Aggression factor
        /// </summary>
        public float SD { get; set; }

        /// <summary>
        /// No Limit Aggression Factor
        /// </summary>
        public float NSD { get; set; }

        /// <summary>
        /// playercode, can correlate players between sites on chance. 
        /// </summary>
        public float PC { get; set; }

        public int? NBB { get; set; } // num bb_being the bet we were facing
        public int? NBB_O { get; set; } //player won at showdown with hand that called the opponents bb 
        public float? BBP { get; set; } //bb_percentage

        public int? NSO { get; set; } // num so_next_to_be_so
        public int? NSO_O { get; set; } // hand against sb participant_won
        public float? SOP { get; set; } //so_percentage <last survivor in SB PERCENTAGE = so_percentage

        public float? LF2 { get; set; }
        public float? ABB_F { get; set; }
        public float? ASO_F { get; set; }
        public float? LF3 { get; set; }

        public float? LF { get; set; }
        public int? NRIBHA { get; set; } //num rake in previous hand calls
        public int? NRIBHB { get; set; } //num rake in subsequent hand

        /// <summary>
        /// Returns null when Timestamp is null or does not parse. Lifted comparisons against null
        /// are false, so CompareTo returns 0 in that case unless NS differs.
        /// </summary>
        public DateTime? Timestamp_sort
        {
            get
            {
                DateTime testdate;
                if (DateTime.TryParse(Timestamp, out testdate)) return (DateTime?)testdate;
                return null;
            }
        }

        public float? LF4 { get; set; }
        /// <summary>
        /// These four fields are not compared in Equals, so two objects that differ only here are
        /// equal.
        /// </summary>
        public float? abb_cw = 0;
        public float? abb_ow = 0;
        public float? aso_cw = 0;
        public float? aso_ow = 0;

        public CumulativeStats(string site)
            : this()
        {
            Site = site;
        }

        /// <summary>
        /// Every nullable statistic starts at 0 rather than null, because Equals calls .Value on
        /// their differences and would throw if either side were null.
        /// </summary>
        public CumulativeStats()
        {
            // PlayerName and Timestamp are left null.
            id = 0;
            VM = 0;
            NS = 0;
            NW = 0;
            NAS = 0;
            AEXWP = 0;
            EXNW = 0;
            SD = 0;
            NSD = 0;
            PC  = 0;
            NBB = 0;
            NBB_O = 0;
            BBP = 0;
            NSO = 0;
            NSO_O = 0;
            SOP = 0;
            LF1 = 0;
            LF2 = 0;
            LF3 = 0;
            LF4 = 0;
            LF = 0;
            abb_cw = 0;
            abb_ow = 0;
            aso_cw = 0;
            aso_ow = 0;
            NRIBHA = 0;
            NRIBHB = 0;
            ASO_F = 0;
            ABB_F = 0;
        }


        public override bool Equals(object obj)
        {
            // A non-CumulativeStats argument becomes null through "as", so the result is false.
            return this.Equals(obj as CumulativeStats);
        }

        public bool Equals(CumulativeStats p)
        {
            // If parameter is null, return false.
            if (Object.ReferenceEquals(p, null))
            {
                return false;
            }
            
             // Optimization for a common success case.
            if (Object.ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != p.GetType())
            {
                return false;
            }

            // Return true if the fields match:
            if (id != p.id)
                return false ;

            if (this.PlayerName != p.PlayerName)
                return false;

            if (this.Site != p.Site)
                return false;

            if (this.Timestamp != p.Timestamp)
                return false;

            if (this.NS != p.NS)
                return false;

            if (this.NW != p.NW)
                return false;

            // Tolerance of 0.01, so EXNW values of 0.504 and 0.51 count as equal. This throws
            // InvalidOperationException if either side is null.
            if (Math.Abs((this.EXNW - p.EXNW).Value) > 0.01f)
                return false;

            if (Math.Abs(this.SD - p.SD) > 0.01f)
                return false;

            if (Math.Abs(this.NSD - p.NSD) > 0.01f)
                return false;

            if (Math.Abs(this.PC - p.PC) > 0.01f)
                return false;

            if (Math.Abs((this.LF1 - p.LF1).Value) > 0.01f)
                return false;

            if (Math.Abs((this.AEXWP - p.AEXWP).Value) > 0.01f)
                return false;

            if (this.NBB != p.NBB)
                return false;

            if (this.NBB_O != p.NBB_O)
                return false;

            if (Math.Abs((this.BBP - p.BBP).Value) > 0.01f)
                return false;

            if (this.NSO != p.NSO)
                return false;

            if (this.NSO_O != p.NSO_O)
                return false;

            if (Math.Abs((this.SOP - p.SOP).Value) > 0.01f)
                return false;

            if (Math.Abs((this.LF2 - p.LF2).Value) > 0.01f)
                return false;

            if (Math.Abs((this.ABB_F - p.ABB_F).Value) > 0.01f)
                return false;

           
            if (Math.Abs((this.ASO_F - p.ASO_F).Value) > 0.01f)
                return false;

            if (Math.Abs((this.LF3 - p.LF3).Value) > 0.01f)
               return false;

            if (Math.Abs((this.ABB_F - p.ABB_F).Value) > 0.01f)
                return false;

            if (Math.Abs((this.ASO_F - p.ASO_F).Value) > 0.01f)
                return false;

            if (Math.Abs((this.LF3 - p.LF3).Value) > 0.01f)
                return false;

            if (this.NRIBHA != p.NRIBHA)
                return false;

            if (this.NRIBHB != p.NRIBHB)
                return false;

            if (Math.Abs((this.LF4 - p.LF4).Value) > 0.01f)
                return false;

            if (Math.Abs((this.LF - p.LF).Value) > 0.01f)
                return false;

            return true; 
        }

        /// <summary>
        /// Implements GetHasCode()
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses only PlayerName, Site and Timestamp. Objects that are equal share
            // these fields, so their hashes match. A fresh MD5 instance is created on every call.
            var tc = PlayerName + Site + Timestamp;
            // The first 4 bytes of the MD5 digest, read as an Int32, become the hash.
            return BitConverter.ToInt32(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(tc)), 0);
        }

        /// <summary>
        /// Implements = (equality operator)
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static bool operator ==(CumulativeStats lhs, CumulativeStats rhs)
        {
            // Check for null on left side.
            if (Object.ReferenceEquals(lhs, null))
            {
                // Only the left side needs an explicit null check, because Equals already returns
                // false for a null argument.
                if (Object.ReferenceEquals(rhs, null))
                {
                    // null == null; a null reference equals a null reference.
                    return true;
                }

                // Only the left side is null.
                return false;
            }
            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Implements != (inequality operator)
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static bool operator !=(CumulativeStats lhs, CumulativeStats rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// icomparable
        /// </summary>
        /// <param name="cs"></param>
        /// <returns></returns>
        public int CompareTo(CumulativeStats cs)
        {
            // Reversed sign order puts later dates first when sorting. Timestamps of 2020-01-02
            // and 2020-01-01 give -1.
            if (Timestamp_sort > cs.Timestamp_sort) return -1;
            if (Timestamp_sort < cs.Timestamp_sort) return 1;
            // For equal timestamps, the entry with more showdowns sorts first.
            if (NS > cs.NS) return -1;
            if (NS < cs.NS) return 1;
            return 0;
        }
    }
}
