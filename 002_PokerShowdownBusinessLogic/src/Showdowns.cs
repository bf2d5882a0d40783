/*
 * Represents one player's result in one showdown, keyed by site, game id and player name, with win
 * percentage, bad-beat and suckout figures and assorted counters. Equals compares a long list of
 * fields and, on the first mismatch, stores a short reason in UpdateReason, so comparing also
 * changes the left-hand object. Hashing uses only the three key fields, which every equal pair
 * must share, and sorting orders records by timestamp with greater values first. DeepCopyFrom
 * copies values from another record while keeping this record's Id.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace PokerShowdown_BusinessLogic
{
    public class Showdowns : IEquatable<Showdowns>, IComparable<Showdowns>
    {
        public long Id { get; set; }
        public string PlayerName { get; set; }
        public string Site { get; set; }
        public string timestamp { get; set; }
        public long GameId { get; set; }
        public string GameType { get; set; }
        
        // This field may or may not be filled in, depends on whether player lost all their play chips
        public short? PlayChips { get; set; }

        public float ExWp { get; set; }
        /// <summary>
        /// Treats ExWp as a percentage p from 0 to 100 and returns (p/100)(1 - p/100), the variance
        /// of one win-or-lose trial; ExWp 60 gives 60*40/10000 = 0.24, and the peak of 0.25 comes
        /// at 50. It is worked out on each read and has no setter.
        /// </summary>
        public float Var { get { return ExWp * (100 - ExWp) / 10000; } }
        public short Won { get; set; }
        public short Bb { get; set; }
        public short So { get; set; }
        public short BbO { get; set; }
        public short SoO { get; set; }
        public float BbOw { get; set; }
        public float SoOw { get; set; }
        public float BbCw { get; set; }
        public float SoCw { get; set; }
        public float BbF { get; set; }
        public float SoF { get; set; }
        public short Ribha { get; set; }
        public short Ribhb { get; set; }
        public short Nas { get; set; }
        public string HoleCards { get; set; }
        public short Nw { get; set; }
        public short Npp { get; set; }
        public short Nsf { get; set; }
        public DateTime LastModified { get; set; }
        public short Nm { get; set; }

        public string UpdateReason { get; set; }
        public short? exclude { get; set; }
        public string ExcludeReason { get; set; }

        // These constants are used for comparisons
        public const float TOLERANCE = 0.01f;

        // This allows us to combine different sites and game ids into a single dictionary
        public string GetKey()
        {
            // Site, game id and player name are joined with a "|" between them, so a name that
            // starts with digits cannot run into the game id. For example, site "A", game 42 and
            // player "bob" give "A|42|bob".
            return string.Format("{0}|{1}|{2}", this.Site, this.GameId.ToString(), this.PlayerName);
        }

        /// <summary>
        /// Site and player name are joined with no separator and no game id, so one key covers
        /// every game that player has on that site.
        /// </summary>
        public string GetCumulativeStatsKey()
        {
            return string.Format("{0}{1}", this.Site, this.PlayerName);
        }

		/// <summary>
		/// The as cast turns any argument that is not a Showdowns into null, so such calls return
		/// false and set this record's UpdateReason to "Null reference".
		/// </summary>
		public override bool Equals(Object obj)
		{
			return Equals(obj as Showdowns);
		}

        // Compare two showdowns
        public bool Equals(Showdowns p)
        {
            // If parameter is null, return false.
            if (Object.ReferenceEquals(p, null))
            {
                // Equals writes its reason onto this object, so even a plain comparison changes
                // UpdateReason on the left-hand record.
                this.UpdateReason = "Null reference";
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, p))
            {
                // Returns before any check, leaving UpdateReason untouched.
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != p.GetType())
            {
                this.UpdateReason = "Type difference";
                return false;
            }

            // Return true if the required fields match:
            if (this.Id != p.Id)
            {
                // Checks run in this fixed order and stop at the first mismatch, so UpdateReason
                // names only that one difference. GameType, PlayChips, LastModified, Nm, exclude
                // and ExcludeReason are never compared.
                this.UpdateReason = "ID difference";
                return false;
            }
            else if (this.PlayerName != p.PlayerName)
            {
                // Character differences in player names from one site to another
                this.UpdateReason = "PlayerName difference";
                return false;
            }
            else if (this.Site != p.Site)
            {
                this.UpdateReason = "Site difference";
                return false;
            }
            else if (this.timestamp != p.timestamp)
            {
                this.UpdateReason = "Timestamp difference";
                return false;
            }
            else if (this.GameId != p.GameId)
            {
                this.UpdateReason = "GameID difference";
                return false;
            }
            else if (this.HoleCards != p.HoleCards)
            {
                this.UpdateReason = "Hole card difference";
                return false;
            }
            else if (this.Won != p.Won)
            {
                this.UpdateReason = "Win flag difference";
                return false;
            }
            else if (this.Nw != p.Nw)
            {
                this.UpdateReason = "NW difference";
                return false;
            }
            else if (this.Npp != p.Npp)
            {
                this.UpdateReason = "NPP difference";
                return false;
            }
            else if (this.Nsf != p.Nsf)
            {
                this.UpdateReason = "NSF difference";
                return false;
            }
            else if (this.Nas != p.Nas)
            {
                this.UpdateReason = "NAS difference";
                return false;
            }
            else if (Math.Abs(this.ExWp - p.ExWp) > TOLERANCE)
            {
                this.UpdateReason = "EXWP difference";
                return false;
            }
            else if (Math.Abs(this.Var - p.Var) > TOLERANCE)
            {
                this.UpdateReason = "VAR difference";
                return false;
            }
            else if (this.Bb != p.Bb)
            {
                this.UpdateReason = "BB difference";
                return false;
            }
            else if (this.BbO != p.BbO)
            {
                this.UpdateReason = "BBO difference";
                return false;
            }
            else if (this.So != p.So)
            {
                this.UpdateReason = "SO difference";
                return false;
            }
            else if (this.SoO != p.SoO)
            {
                this.UpdateReason = "SOO difference";
                return false;
            }
            else if (Math.Abs(this.BbOw - p.BbOw) > TOLERANCE)
            {
                this.UpdateReason = "BB_OW difference";
                return false;
            }
            else if (Math.Abs(this.SoOw - p.SoOw) > TOLERANCE)
            {
                this.UpdateReason = "SO_OW difference";
                return false;
            }
            else if (Math.Abs(this.BbCw - p.BbCw) > TOLERANCE)
            {
                this.UpdateReason = "BB_CW difference";
                return false;
            }
            else if (Math.Abs(this.SoCw - p.SoCw) > TOLERANCE)
            {
                this.UpdateReason = "SO_CW difference";
                return false;
            }
            else if (Math.Abs(this.BbF - p.BbF) > TOLERANCE)
            {
                this.UpdateReason = "BB_F difference";
                return false;
            }
            else if (Math.Abs(this.SoF - p.SoF) > TOLERANCE)
            {
                this.UpdateReason = "SO_F difference";
                return false;
            }
            else if (this.Ribha != p.Ribha)
            {
                this.UpdateReason = "RIBHA difference";
                return false;
            }
            else if (this.Ribhb != p.Ribhb)
            {
                this.UpdateReason = "RIBHB difference";
                return false;
            }

            // A match leaves UpdateReason as it was, so a reason from an earlier failed comparison
            // can remain on an equal record.
            return true;
        }

        /// <summary>
        /// Copies every stored field except Id, PlayChips and ExcludeReason, which keep this
        /// record's values; Var needs no copy since it comes from ExWp. The copied fields are value
        /// types or strings, so a later change to s cannot reach this record through them.
        /// </summary>
        public void DeepCopyFrom(Showdowns s)
        {
            this.PlayerName = s.PlayerName;
            this.Site = s.Site;
            this.timestamp = s.timestamp;
            this.GameId = s.GameId;
            this.GameType = s.GameType;
            this.ExWp = s.ExWp;
            this.Won = s.Won;
            this.Bb = s.Bb;
            this.So = s.So;
            this.BbO = s.BbO;
            this.SoO = s.SoO;
            this.BbOw = s.BbOw;
            this.SoOw = s.SoOw;
            this.BbCw = s.BbCw;
            this.SoCw = s.SoCw;
            this.BbF = s.BbF;
            this.SoF = s.SoF;
            this.Ribha = s.Ribha;
            this.Ribhb = s.Ribhb;
            this.Nas = s.Nas;
            this.HoleCards = s.HoleCards;
            this.Nw = s.Nw;
            this.Npp = s.Npp;
            this.Nsf = s.Nsf;
            this.LastModified = s.LastModified;
            this.Nm = s.Nm;
            this.exclude = s.exclude;
            this.UpdateReason = s.UpdateReason;
        }

        // Hash combined fields to keep sorted order from one site to another
        public override int GetHashCode()
        {
            // Only Site, GameId and PlayerName feed the hash, and Equals fails whenever these
            // differ, so equal records always hash alike. The first four bytes of an MD5 digest of
            // their concatenation become the int, and a new MD5 instance is made on each call.
            string input_string = Site + GameId.ToString() + PlayerName;
            MD5 md5 = MD5.Create();
            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(input_string)), 0);
        }

		/// <summary>
		/// Both sides null is equal and only the left null is not; otherwise the field-by-field
		/// Equals runs, so a == b may set a.UpdateReason.
		/// </summary>
		public static bool operator ==(Showdowns lhs, Showdowns rhs)
		{
			// Check for null on left side.
			if (Object.ReferenceEquals(lhs, null))
			{
				if (Object.ReferenceEquals(rhs, null))
				{
					// null == null = true.
					return true;
				}

				// Only the left side is null.
				return false;
			}
			// Equals handles case of null on right side.
			return lhs.Equals(rhs);
		}

        public static bool operator !=(Showdowns lhs, Showdowns rhs)
        {
            // Negates ==, so it has the same side effect on the left operand's UpdateReason.
            return !(lhs == rhs);
        }

        public int CompareTo(Showdowns s)
        {
            // A timestamp that compares greater puts this record first, so sorting gives
            // descending timestamp order. String.Compare on two strings is culture-sensitive and
            // ranks null below any string, so records without a timestamp sort last; s itself must
            // not be null.
            if (String.Compare(this.timestamp, s.timestamp) > 0) return -1;
            else if (String.Compare(this.timestamp, s.timestamp) < 0) return +1;
            return 0;
        }

    }
}
