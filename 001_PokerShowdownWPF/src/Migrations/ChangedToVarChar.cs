/*
 * Converts the showdown and hand-history text columns from fixed-length non-Unicode strings to
 * plain strings of the same maximum lengths. Down restores the fixed-length form.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangedToVarChar : DbMigration
    {
        public override void Up()
        {
            // The unique indexes cover site, player_name and game_id, so they are dropped before
            // those columns change and recreated afterwards with the same keys.
            DropIndex("dbo.handhistories", "hh_fk");
            DropIndex("dbo.showdowns", "UX_Constraint");
            AlterColumn("dbo.handhistories", "site", c => c.String(maxLength: 8));
            AlterColumn("dbo.showdowns", "player_name", c => c.String(maxLength: 25));
            AlterColumn("dbo.showdowns", "site", c => c.String(maxLength: 10));
            AlterColumn("dbo.showdowns", "timestamp", c => c.String(maxLength: 25));
            AlterColumn("dbo.showdowns", "game_type", c => c.String(maxLength: 10));
            AlterColumn("dbo.showdowns", "hole_cards", c => c.String(maxLength: 8));
            // Recreated as unique, so the converted columns still reject a duplicate (site,
            // game_id) pair or (player_name, site, game_id) triple.
            CreateIndex("dbo.handhistories", new[] { "site", "game_id" }, unique: true, name: "hh_fk");
            CreateIndex("dbo.showdowns", new[] { "player_name", "site", "game_id" }, unique: true, name: "UX_Constraint");
        }
        
        public override void Down()
        {
            DropIndex("dbo.showdowns", "UX_Constraint");
            DropIndex("dbo.handhistories", "hh_fk");
            // Fixed-length columns pad shorter values; for example, a 4-character hole_cards value
            // is stored padded to 8 characters.
            AlterColumn("dbo.showdowns", "hole_cards", c => c.String(maxLength: 8, fixedLength: true, unicode: false));
            AlterColumn("dbo.showdowns", "game_type", c => c.String(maxLength: 10, fixedLength: true, unicode: false));
            AlterColumn("dbo.showdowns", "timestamp", c => c.String(maxLength: 25, fixedLength: true, unicode: false));
            AlterColumn("dbo.showdowns", "site", c => c.String(maxLength: 10, fixedLength: true, unicode: false));
            AlterColumn("dbo.showdowns", "player_name", c => c.String(maxLength: 25, fixedLength: true, unicode: false));
            AlterColumn("dbo.handhistories", "site", c => c.String(maxLength: 8, fixedLength: true, unicode: false));
            CreateIndex("dbo.showdowns", new[] { "player_name", "site", "game_id" }, unique: true, name: "UX_Constraint");
            CreateIndex("dbo.handhistories", new[] { "site", "game_id" }, unique: true, name: "hh_fk");
        }
    }
}
