/*
 * Immutable page of items carrying total count, offset and take.
 */
namespace Belsarel.Leltar.Application.WorkflowReview;

public sealed record PagedResult<T>(
    IReadOnlyList<T> Items,
    int TotalCount,
    int Offset,
    int Take);
