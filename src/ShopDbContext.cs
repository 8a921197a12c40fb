using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using YGOVN2.Shared;

namespace YGOVN2
{
    /// <summary>The shop's database: Identity's users and the placed orders.</summary>
    public class ShopDbContext : IdentityDbContext<CustomUser>
    {
        public ShopDbContext(DbContextOptions<ShopDbContext> options) : base(options)
        {
        }

        public DbSet<Order> Orders { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // Each line gets its own generated key: SQLite numbers only a single-column key.
            builder.Entity<Order>().OwnsMany(o => o.Lines, line =>
            {
                line.ToTable("OrderLines");
                line.Property<int>("Id");
                line.HasKey("Id");
            });
        }
    }
}
