using Belsarel.Leltar.Infrastructure.Sync;
using Belsarel.Leltar.SyncHost.Contracts;

namespace Belsarel.Leltar.SyncHost.Contracts.V1;

/// <summary>
/// Szinkronizációs segédlet: a kiadott leltáríveket adja vissza, hogy a mobil az offline
/// munkaviteléhez lokálisan hozhasson létre snapshot-okat.
/// </summary>
public sealed record AssignmentSummary(
    Guid AssignmentId,
    Guid CycleId,
    Guid OperatorId,
    string Status,
    int LocationCount,
    DateTimeOffset AssignedAt);
