// Stand-in for the program's ShowdownRepository, which stores through EF6 over SQL Server Compact
// (Windows only). It keeps the saved rows in lists so that the library's callers on other machines,
// the example and the tests, can run Model end to end.
using System.Collections.Generic;
using System.Linq;
using PokerShowdown_BusinessLogic;

namespace PokerShowdown_Stubs
{
    /// <summary>
    /// Rows added are staged until SaveChanges, which gives them their ids. Saved rows are handed
    /// out by reference, as EF hands out its tracked entities, so changes made to them in place are
    /// kept.
    /// </summary>
    public class InMemoryShowdownRepository : IShowdownRepository
    {
        private readonly List<Showdowns> saved_showdowns = new List<Showdowns>();
        private readonly List<Handhistories> saved_hand_histories = new List<Handhistories>();
        private readonly List<Showdowns> added_showdowns = new List<Showdowns>();
        private readonly List<Handhistories> added_hand_histories = new List<Handhistories>();
        private long next_showdown_id = 1;
        private long next_hand_history_id = 1;

        public IQueryable<Showdowns> Showdowns => saved_showdowns.AsQueryable();

        public IQueryable<Handhistories> HandHistories => saved_hand_histories.AsQueryable();

        public void Add(Showdowns s)
        {
            added_showdowns.Add(s);
        }

        public void AddRange(List<Showdowns> ss)
        {
            added_showdowns.AddRange(ss);
        }

        public void Add(Handhistories hh)
        {
            added_hand_histories.Add(hh);
        }

        public void AddRange(List<Handhistories> hhs)
        {
            added_hand_histories.AddRange(hhs);
        }

        /// <summary>
        /// Removes every saved row at once, without waiting for SaveChanges.
        /// </summary>
        public void DeleteData()
        {
            saved_showdowns.Clear();
            saved_hand_histories.Clear();
        }

        public void SaveChanges()
        {
            foreach (Showdowns s in added_showdowns)
            {
                s.Id = next_showdown_id++;
                saved_showdowns.Add(s);
            }
            added_showdowns.Clear();

            foreach (Handhistories hh in added_hand_histories)
            {
                hh.Id = next_hand_history_id++;
                saved_hand_histories.Add(hh);
            }
            added_hand_histories.Clear();
        }
    }
}
