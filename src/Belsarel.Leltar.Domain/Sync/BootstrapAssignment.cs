/*
 * Immutable record binding a device, cycle and operator to a status and list of location IDs.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record BootstrapAssignment(
    Guid Id,
    Guid DeviceId,
    Guid CycleId,
    Guid OperatorId,
    DateTimeOffset AssignedAt,
    DeviceAssignmentStatus Status,
    IReadOnlyList<Guid> LocationIds);
