/*
 * Record tying a pairing to one cycle, one operator and a list of location ids.
 */
namespace Belsarel.Leltar.Application.Sync;

public sealed record PairingConfiguration(Guid CycleId, Guid OperatorId, IReadOnlyList<Guid> LocationIds);
