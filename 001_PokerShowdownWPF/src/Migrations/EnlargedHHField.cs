/*
 * Up and Down are both empty, so applying or reverting this migration changes no schema.
 */
namespace PokerShowdown_WPF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EnlargedHHField : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
