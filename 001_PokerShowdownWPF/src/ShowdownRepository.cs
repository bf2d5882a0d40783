/*
 * Implements IShowdownRepository over the data context, exposing its Showdowns and Handhistories
 * sets as queries and passing additions straight to them. Add and AddRange only stage rows in the
 * context, so nothing reaches the database until SaveChanges is called. DeleteData is the
 * exception: it clears both tables and saves at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace PokerShowdown_WPF
{
    public class ShowdownRepository : PokerShowdown_BusinessLogic.IShowdownRepository
    {
        private PS_Data_SQLServerCompactContext context;

        public ShowdownRepository(PS_Data_SQLServerCompactContext ctx)
        {
            this.context = ctx;
        }

        public IQueryable<PokerShowdown_BusinessLogic.Showdowns> Showdowns => this.context.Showdowns;

        public IQueryable<PokerShowdown_BusinessLogic.Handhistories> HandHistories => this.context.Handhistories;

        public void Add(PokerShowdown_BusinessLogic.Showdowns s)
        {
            this.context.Showdowns.Add(s);
        }

        public void AddRange(List<PokerShowdown_BusinessLogic.Showdowns> ss)
        {
            this.context.Showdowns.AddRange(ss);
        }

        public void Add(PokerShowdown_BusinessLogic.Handhistories hh)
        {
            this.context.Handhistories.Add(hh);
        }

        public void AddRange(List<PokerShowdown_BusinessLogic.Handhistories> hhs)
        {
            this.context.Handhistories.AddRange(hhs);
        }

        public void DeleteData()
        {
            // Each set is passed to RemoveRange, which marks every row it contains for deletion;
            // the rows are removed only when SaveChanges runs below.
            this.context.Showdowns.RemoveRange(this.context.Showdowns);
            this.context.Handhistories.RemoveRange(this.context.Handhistories);
            this.context.SaveChanges();
        }

        public void SaveChanges()
        {
            this.context.SaveChanges();
        }
    }
}
