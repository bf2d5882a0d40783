/*
 * Lets showdowns.play_chips hold null; Down makes it required again.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MakePlayChipsNullable : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.showdowns", "play_chips", c => c.Short());
        }
        
        public override void Down()
        {
            // Reverting fails if any row already holds a null play_chips value.
            AlterColumn("dbo.showdowns", "play_chips", c => c.Short(nullable: false));
        }
    }
}
