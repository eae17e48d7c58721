/*
 * Looks up a single product by slug through MediatR and projects it, inside the database query,
 * into a list DTO that carries its category and vendor names. The handler trims the slug and
 * returns null for blank input or no match. Otherwise it asks ProductImageUrlResolver for a
 * primary image URL.
 */
using System.Linq.Expressions;
using MediatR;
using Microsoft.EntityFrameworkCore;
using ObsaDex.Application.Contracts.Catalog;
using ObsaDex.Domain;
using ObsaDex.Infrastructure.Persistence;
using ObsaDex.Infrastructure.Services;

namespace ObsaDex.Module.Catalog.Products;

public record GetProductBySlugQuery(string Slug) : IRequest<ProductListDto?>;

public class GetProductBySlugQueryHandler : IRequestHandler<GetProductBySlugQuery, ProductListDto?>
{
    private readonly AppReadDbContext _context;

    public GetProductBySlugQueryHandler(AppReadDbContext context)
    {
        _context = context;
    }

    public async Task<ProductListDto?> Handle(GetProductBySlugQuery request, CancellationToken cancellationToken)
    {
        var slug = (request.Slug ?? "").Trim();
        // Null becomes empty before trimming, so null, "" and "   " all return null without
        // querying.
        if (string.IsNullOrEmpty(slug)) return null;

        var query = _context.Products
            .AsNoTracking()
            .Where(p => p.Slug != null && p.Slug == slug)
            .Select(ToListDto(_context));

        // Only the first match is taken, so duplicate slugs yield whichever row the database
        // returns first.
        var dto = await query.FirstOrDefaultAsync(cancellationToken);
        if (dto == null) return null;

        var urls = await ProductImageUrlResolver.GetPrimaryImageUrlsAsync(_context, new[] { dto.Id }, cancellationToken);
        // A missing or whitespace URL keeps the ImageUrl projected from the product row.
        if (urls.TryGetValue(dto.Id, out var url) && !string.IsNullOrWhiteSpace(url)) dto.ImageUrl = url;

        return dto;
    }

    /// <summary>
    /// The context is captured in the expression so EF Core can translate the category and vendor
    /// lookups within the same query; a missing row gives a null name.
    /// </summary>
    internal static Expression<Func<Product, ProductListDto>> ToListDto(AppReadDbContext context) =>
        p => new ProductListDto
        {
            Id = p.Id,
            Code = p.Code,
            Name = p.Name,
            Slug = p.Slug,
            CategoryId = p.CategoryId,
            CategoryName = context.Categories.Where(c => c.Id == p.CategoryId).Select(c => c.Name).FirstOrDefault(),
            VendorId = p.VendorId,
            VendorName = context.Vendors.Where(v => v.Id == p.VendorId).Select(v => v.Name).FirstOrDefault(),
            Price = p.Price,
            OldPrice = p.OldPrice,
            ImageUrl = p.ImageUrl,
            ImageHoverUrl = p.ImageHoverUrl,
            Badge = p.Badge,
            Rating = p.Rating,
            RatingPercent = p.RatingPercent
        };
}
