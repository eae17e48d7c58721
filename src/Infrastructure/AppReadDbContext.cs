/*
 * Entity Framework Core context for the four catalog entity sets; each property calls Set<T>() on
 * every access instead of holding a field.
 */
using Microsoft.EntityFrameworkCore;
using ObsaDex.Domain;

namespace ObsaDex.Infrastructure.Persistence;

public class AppReadDbContext(DbContextOptions<AppReadDbContext> options) : DbContext(options)
{
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Vendor> Vendors => Set<Vendor>();
    public DbSet<ProductImage> ProductImages => Set<ProductImage>();
}
