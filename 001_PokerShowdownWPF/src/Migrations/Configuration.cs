/*
 * Migration settings for the compact SQL Server context. Model changes without a migration are
 * applied automatically, even when they drop data, and ContextKey ties history rows to this
 * context.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<PS_Data_SQLServerCompactContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
            ContextKey = "PokerShowdown_WPF.PS_Data_SQLServerCompactContext";
        }

        protected override void Seed(PS_Data_SQLServerCompactContext context)
        {
        }
    }
}
