/*
 * Recreates the unique hh_fk index over handhistories site and game_id; Down drops it again.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RestoredHHFK_And_AddedMaxLength : DbMigration
    {
        public override void Up()
        {
            // Fails if existing rows already share a site and game_id pair.
            CreateIndex("dbo.handhistories", new[] { "site", "game_id" }, unique: true, name: "hh_fk");
        }
        
        public override void Down()
        {
            DropIndex("dbo.handhistories", "hh_fk");
        }
    }
}
