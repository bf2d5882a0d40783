/*
 * Empty baseline migration: neither Up nor Down alters the schema.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
