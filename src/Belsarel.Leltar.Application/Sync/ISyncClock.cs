/*
 * Abstracts the clock: sync code reads the current time through UtcNow.
 */
namespace Belsarel.Leltar.Application.Sync;

public interface ISyncClock
{
    DateTimeOffset UtcNow { get; }
}
