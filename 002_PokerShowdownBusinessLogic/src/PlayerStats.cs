/*
 * Declares an internal class whose constructor and finalizer do nothing.
 */
using System.Security.Cryptography;
using PokerEvalStandard;

namespace PokerShowdown_BusinessLogic
{
    class PlayerStats
    {
        public PlayerStats()
        {
        }

        ~PlayerStats()
        {

        }
    }
}
