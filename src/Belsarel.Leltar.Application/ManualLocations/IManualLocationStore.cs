/*
 * Declares a store that adds a manual location with a caller-supplied creation time, and the three
 * outcomes that adding can report.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.Leltar.Application.ManualLocations;

public enum ManualLocationAddStatus
{
    Created,
    AlreadyInCycle,
    ExistingNameMismatch
}

public interface IManualLocationStore
{
    Task<ManualLocationAddResult> AddAsync(
        AddManualLocationCommand command, DateTimeOffset createdAt, CancellationToken cancellationToken = default);
}
