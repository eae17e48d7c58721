/*
 * Integration tests that send catalog queries through MediatR to a freshly seeded in-memory SQLite
 * database. Each test calls Host, so tests share no data.
 */
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ObsaDex.Domain;
using ObsaDex.Infrastructure.Persistence;
using ObsaDex.Module.Catalog.Categories;
using ObsaDex.Module.Catalog.Products;
using Xunit;

namespace ObsaDex.Module.Catalog.Tests;

public class CatalogQueryTests
{
    private static IMediator Host()
    {
        // An in-memory SQLite database lives only while its connection is open, so the connection
        // is opened here and handed to the context.
        var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var services = new ServiceCollection()
            .AddDbContext<AppReadDbContext>(o => o.UseSqlite(connection))
            .AddMediatR(c => c.RegisterServicesFromAssembly(typeof(GetCategoriesQuery).Assembly))
            .BuildServiceProvider();
        var db = services.GetRequiredService<AppReadDbContext>();
        db.Database.EnsureCreated();
        // The seed rows cover edge cases. Product 2 refers to vendor 9, which does not exist, and
        // has only a non-primary image. Product 3 has no slug, and category 5 is inactive.
        db.AddRange(
            new Category { Id = 1, Name = "Tools" },
            new Category { Id = 2, Name = "Books", DisplayOrder = 2 },
            new Category { Id = 3, Name = "Hammers", ParentId = 1 },
            new Category { Id = 4, Name = "Drills", ParentId = 1 },
            new Category { Id = 5, Name = "Archive", IsActive = false },
            new Vendor { Id = 1, Name = "Acme" },
            new Product { Id = 1, Name = "Sledge hammer", Slug = "sledge", CategoryId = 3, VendorId = 1 },
            new Product { Id = 2, Name = "Claw hammer", Slug = "claw", CategoryId = 3, VendorId = 9, ImageUrl = "c.jpg" },
            new Product { Id = 3, Name = "Rotary hammer", CategoryId = 4 },
            new ProductImage { ProductId = 1, Url = "s.jpg", IsPrimary = true },
            new ProductImage { ProductId = 2, Url = "back.jpg" });
        db.SaveChanges();
        return services.GetRequiredService<IMediator>();
    }

    [Fact]
    public async Task Categories_are_active_top_level_first_or_children_of_a_parent()
    {
        var mediator = Host();
        // Expects Tools (no DisplayOrder) before Books (DisplayOrder 2), then the child categories
        // by name, with Archive omitted; given a parent id, only that parent's children are
        // returned.
        Assert.Equal(["Tools", "Books", "Drills", "Hammers"], (await mediator.Send(new GetCategoriesQuery())).Select(c => c.Name));
        Assert.Equal(["Drills", "Hammers"], (await mediator.Send(new GetCategoriesQuery(1))).Select(c => c.Name));
    }

    [Fact]
    public async Task Product_by_slug_has_names_and_primary_image_or_is_null()
    {
        var mediator = Host();
        // The padded slug still matches, while whitespace alone or an unknown slug yields null.
        var sledge = await mediator.Send(new GetProductBySlugQuery(" sledge "));
        var claw = await mediator.Send(new GetProductBySlugQuery("claw"));
        Assert.Equal(("Hammers", "Acme", "s.jpg"), (sledge!.CategoryName, sledge.VendorName, sledge.ImageUrl));
        // Claw has no primary image, so it keeps its own ImageUrl, and vendor 9 matches no row,
        // which gives a null name.
        Assert.Equal(("c.jpg", null), (claw!.ImageUrl, claw.VendorName));
        Assert.Null(await mediator.Send(new GetProductBySlugQuery(" ")));
        Assert.Null(await mediator.Send(new GetProductBySlugQuery("saw")));
    }

    [Fact]
    public async Task Products_are_filtered_and_paged_by_name()
    {
        var mediator = Host();
        Assert.Equal(["Claw hammer", "Sledge hammer"], (await mediator.Send(new GetProductsQuery(3))).Select(p => p.Name));
        Assert.Equal(["Claw hammer", "Rotary hammer", "Sledge hammer"], (await mediator.Send(new GetProductsQuery(Search: " hammer "))).Select(p => p.Name));
        // Category 3 sorted by name is Claw, then Sledge, so page 2 of size 1 is Sledge, whose
        // image comes from its primary ProductImage.
        Assert.Equal("s.jpg", Assert.Single(await mediator.Send(new GetProductsQuery(3, Page: 2, PageSize: 1))).ImageUrl);
    }
}
