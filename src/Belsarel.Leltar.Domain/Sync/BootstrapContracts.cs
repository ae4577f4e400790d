/*
 * Immutable records describe cycles, institutions, operators and locations for sync bootstrap. As
 * records, they compare by value, not by reference.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record BootstrapCycle(
    Guid Id,
    string DisplayName,
    DateTimeOffset StartsAt,
    DateTimeOffset? EndsAt);

public sealed record BootstrapInstitution(
    Guid Id,
    string DisplayName);

public sealed record BootstrapOperator(
    Guid Id,
    string DisplayName);

public sealed record BootstrapLocation(
    Guid Id,
    string Code,
    string DisplayName,
    bool IsAssigned);
