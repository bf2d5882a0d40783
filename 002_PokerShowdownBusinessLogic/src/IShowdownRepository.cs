/*
 * Declares a store for showdown and hand-history records: queryable sets to read from, single and
 * batch adds, a delete of stored data and a save step.
 */
using System.Collections.Generic;
using System.Linq;

namespace PokerShowdown_BusinessLogic
{
    public interface IShowdownRepository
    {
        IQueryable<Showdowns> Showdowns { get; }
        IQueryable<Handhistories> HandHistories { get; }

        void Add(Showdowns s);
        void AddRange(List<Showdowns> ss);
        void Add(Handhistories hh);
        void AddRange(List<Handhistories> hhs);
        void DeleteData();
        void SaveChanges();
    }
}
