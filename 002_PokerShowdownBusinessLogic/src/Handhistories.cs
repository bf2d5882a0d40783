using System;
using System.Text;
using System.Security.Cryptography;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Equals compares Id, Hh, Site and GameId. The hash uses only Site and GameId, so records that
    /// are equal always hash alike.
    /// </summary>
    public class Handhistories : IEquatable<Handhistories>
    {
        public long Id { get; set; }
        public string Hh { get; set; }
        public string Site { get; set; }
        public long? GameId { get; set; }
        
        public override bool Equals(object obj)
        {
            // Any argument that is not a Handhistories becomes null and compares false.
            return this.Equals(obj as Handhistories);
        }

        public bool Equals(Handhistories p)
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
             if (this.Id != p.Id)
                return false;

              // Ordinal string comparison, so history text that differs only in case or whitespace
              // is not equal.
              if (this.Hh!= p.Hh)
                return false;

                if (this.Site != p.Site)
                return false;

                // Lifted comparison, so two null GameIds count as equal.
                if (this.GameId != p.GameId)
                return false;

            return true; ;
        }

        /// <summary>
        /// Implements GetHasCode()
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A null GameId contributes an empty string, so the hash depends on Site alone. Site
            // "x" with GameId 12 hashes the text "x12".
            var tc = Site + GameId ;
            return BitConverter.ToInt32(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(tc)), 0);
        }

        /// <summary>
        /// Implements = (equality operator)
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static bool operator ==(Handhistories lhs, Handhistories rhs)
        {
            // Check for null on left side.
            if (Object.ReferenceEquals(lhs, null))
            {
                // Only the left side is checked here, because Equals handles a null right side.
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
        public static bool operator !=(Handhistories lhs, Handhistories rhs)
        {
            return !(lhs == rhs);
        }
        
        //copy object
        public void DeepCopyFrom(Handhistories h)
        {
            this.Hh = h.Hh;
            this.Site = h.Site;
            this.GameId = h.GameId;
        }
    }
}
