/*
 * Answers a MediatR query for active categories as read-only DTOs, optionally limited to one
 * parent's direct children. The handler builds an untracked EF Core query, adds the parent filter
 * and an ordering, then projects each row to CategoryDto within the database query.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using ObsaDex.Infrastructure.Persistence;
using ObsaDex.Application.Contracts.Catalog;
using ObsaDex.Domain;

namespace ObsaDex.Module.Catalog.Categories;

public record GetCategoriesQuery(int? ParentId = null) : IRequest<IReadOnlyList<CategoryDto>>;

public class GetCategoriesQueryHandler(AppReadDbContext context)
    : IRequestHandler<GetCategoriesQuery, IReadOnlyList<CategoryDto>>
{
    private readonly AppReadDbContext _context = context;

    public async Task<IReadOnlyList<CategoryDto>> Handle(
        GetCategoriesQuery request, CancellationToken cancellationToken)
    {
        // Rows whose IsActive is null count as active, so only explicitly false rows are excluded.
        var query = _context.Categories
            .AsNoTracking()
            .Where(c => c.IsActive == null || c.IsActive == true);

        // Missing DisplayOrder sorts as 0, ahead of any positive order.
        if (request.ParentId != null)
            query = query.Where(c => c.ParentId == request.ParentId.Value)
                         .OrderBy(c => c.DisplayOrder ?? 0)
                         .ThenBy(c => c.Name);
        else
            query = query.OrderBy(c => c.ParentId == null ? 0 : 1)
                         .ThenBy(c => c.DisplayOrder ?? 0)
                         .ThenBy(c => c.Name);

        return await query.Select(c => new CategoryDto
        {
            Id = c.Id,
            Name = c.Name!,
            Url = c.Url,
            ParentId = c.ParentId,
            Icon = c.Icon,
            Image = c.Image,
            DisplayOrder = c.DisplayOrder
        }).ToListAsync(cancellationToken);
    }
}
