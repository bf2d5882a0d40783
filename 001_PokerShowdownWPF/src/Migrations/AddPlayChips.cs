/*
 * Adds a required smallint play_chips column to showdowns; Down drops it again, losing any stored
 * values.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPlayChips : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.showdowns", "play_chips", c => c.Short(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.showdowns", "play_chips");
        }
    }
}
