/*
 * Maps product ids to their primary image URL in one database query.
 */
using Microsoft.EntityFrameworkCore;
using ObsaDex.Infrastructure.Persistence;

namespace ObsaDex.Infrastructure.Services;

public static class ProductImageUrlResolver
{
    public static async Task<Dictionary<int, string?>> GetPrimaryImageUrlsAsync(
        AppReadDbContext context, IEnumerable<int> productIds, CancellationToken cancellationToken)
    {
        // DistinctBy keeps one row per product, so ToDictionary cannot throw on duplicate primary
        // images; a product with no primary image gets no key at all.
        return (await context.ProductImages.AsNoTracking()
            .Where(i => i.IsPrimary && productIds.Contains(i.ProductId))
            .ToListAsync(cancellationToken))
            .DistinctBy(i => i.ProductId).ToDictionary(i => i.ProductId, i => i.Url);
    }
}
