using System.Data.Entity;
using System.Text.RegularExpressions;

using PokerShowdown_BusinessLogic;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// The program's database, SQL Server Compact opened from the Database1ConnectionString
    /// setting (App.config names the provider). Showdowns and hand histories map onto the tables
    /// dbo.showdowns and dbo.handhistories that the migrations name.
    /// </summary>
    public class PS_Data_SQLServerCompactContext : DbContext
    {
        public PS_Data_SQLServerCompactContext()
            : base(Properties.Settings.Default.Database1ConnectionString)
        {
        }

        public DbSet<Showdowns> Showdowns { get; set; }
        public DbSet<Handhistories> Handhistories { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Columns are the properties in snake case: PlayerName is player_name, Id is id.
            modelBuilder.Properties().Configure(p => p.HasColumnName(
                Regex.Replace(p.ClrPropertyInfo.Name, "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant()));

            modelBuilder.Entity<Showdowns>().ToTable("showdowns");
            modelBuilder.Entity<Showdowns>().Ignore(s => s.Var);
            modelBuilder.Entity<Showdowns>().Property(s => s.PlayerName).HasMaxLength(25);
            modelBuilder.Entity<Showdowns>().Property(s => s.Site).HasMaxLength(10);
            modelBuilder.Entity<Showdowns>().Property(s => s.timestamp).HasMaxLength(25);
            modelBuilder.Entity<Showdowns>().Property(s => s.GameType).HasMaxLength(10);
            modelBuilder.Entity<Showdowns>().Property(s => s.HoleCards).HasMaxLength(8);

            modelBuilder.Entity<Handhistories>().ToTable("handhistories");
            modelBuilder.Entity<Handhistories>().Property(h => h.Site).HasMaxLength(8);
        }
    }
}
