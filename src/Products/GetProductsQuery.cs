/*
 * Returns one page of product list entries, filtered by an optional category and a trimmed name
 * search and ordered by name then id. Each entry's image URL is then replaced with a primary image
 * URL fetched in one second lookup keyed by the page's product ids.
 */
using MediatR;
using ObsaDex.Application.Contracts.Catalog;
using Microsoft.EntityFrameworkCore;
using ObsaDex.Infrastructure.Persistence;
using ObsaDex.Infrastructure.Services;

namespace ObsaDex.Module.Catalog.Products;

public record GetProductsQuery(int? CategoryId = null, string? Search = null, int Page = 1, int PageSize = 24)
    : IRequest<IReadOnlyList<ProductListDto>>;

public class GetProductsQueryHandler(AppReadDbContext context)
    : IRequestHandler<GetProductsQuery, IReadOnlyList<ProductListDto>>
{
    private readonly AppReadDbContext _context = context;

    public async Task<IReadOnlyList<ProductListDto>> Handle(GetProductsQuery request, CancellationToken cancellationToken)
    {
        var query = _context.Products.AsNoTracking();
        if (request.CategoryId != null) query = query.Where(p => p.CategoryId == request.CategoryId);
        var search = request.Search?.Trim();
        // A search of only whitespace trims to empty and applies no name filter.
        if (!string.IsNullOrEmpty(search)) query = query.Where(p => p.Name!.Contains(search));

        // Page is 1-based: page 3 with size 24 skips 48 rows. Ordering by Id after Name keeps
        // pages stable when names repeat.
        var items = await query
            .OrderBy(p => p.Name).ThenBy(p => p.Id)
            .Skip((request.Page - 1) * request.PageSize)
            .Take(request.PageSize)
            .Select(GetProductBySlugQueryHandler.ToListDto(_context))
            .ToListAsync(cancellationToken);

        var urls = await ProductImageUrlResolver.GetPrimaryImageUrlsAsync(_context, items.Select(p => p.Id), cancellationToken);
        // An item keeps its projected ImageUrl when no non-blank URL comes back for its id.
        foreach (var item in items)
            if (urls.TryGetValue(item.Id, out var url) && !string.IsNullOrWhiteSpace(url)) item.ImageUrl = url;

        return items;
    }
}
