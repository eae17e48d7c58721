using MediatR;
using ObsaDex.Application.Contracts.Catalog;
using ObsaDex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace ObsaDex.Module.Catalog.Products;

/// <summary>
/// Identical arguments make equal queries; defaults ask for page 1 of 24.
/// </summary>
public record GetProductsQuery(int? CategoryId = null, string? Search = null, int Page = 1, int PageSize = 24)
    : IRequest<IReadOnlyList<ProductListDto>>;
