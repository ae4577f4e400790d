/*
 * Immutable positional record of one observation; its nullable fields hold location, asset and
 * scan details that may be absent.
 */
namespace Belsarel.Leltar.Domain.Workflow;

/// <summary>
/// Record equality compares all sixteen components by value, including both timestamps.
/// </summary>
public sealed record WorkflowObservation(
    Guid Id,
    Guid EventId,
    Guid CycleId,
    Guid? LocationId,
    ObservationType Type,
    Guid? AssetId,
    CentralScanResolution? Resolution,
    MobileClaimStatus MobileClaimStatus,
    string? RawValue,
    string? BarcodeFormat,
    string? CountedQuantity,
    string? UnitOfMeasure,
    string? ManualResult,
    string? AuditEventType,
    DateTimeOffset OccurredAtDevice,
    DateTimeOffset ReceivedAt);
