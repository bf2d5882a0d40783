/*
 * Drops the unique hh_fk index on handhistories, so rows with the same site and game_id pair
 * become allowed.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemovedHHFKConstraint : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.handhistories", "hh_fk");
        }
        
        public override void Down()
        {
            // Recreating the unique index fails if such duplicates were inserted in the meantime.
            CreateIndex("dbo.handhistories", new[] { "site", "game_id" }, unique: true, name: "hh_fk");
        }
    }
}
