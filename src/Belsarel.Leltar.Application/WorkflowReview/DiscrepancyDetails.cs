/*
 * Immutable records carry one discrepancy's review data: its list entry, the expected and actual
 * location, quantity and unit as text, raw JSON details, the evaluation run, and a timeline of
 * observations.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.WorkflowReview;

/// <summary>
/// Each observation keeps the device time and the receipt time as separate values, and its asset
/// and resolution may be null.
/// </summary>
public sealed record ObservationTimelineItem(
    Guid Id,
    Guid EventId,
    ObservationType Type,
    Guid? AssetId,
    CentralScanResolution? Resolution,
    MobileClaimStatus MobileClaimStatus,
    string RawValue,
    string BarcodeFormat,
    string CountedQuantity,
    string UnitOfMeasure,
    string ManualResult,
    string ManualReason,
    string Note,
    string AuditEventType,
    string OperatorName,
    string DeviceName,
    DateTimeOffset OccurredAtDevice,
    DateTimeOffset ReceivedAt);

public sealed record DiscrepancyDetails(
    DiscrepancyListItem Discrepancy,
    string ExpectedLocationCode,
    string ExpectedLocationName,
    string ActualLocationCode,
    string ActualLocationName,
    string ExpectedQuantity,
    string ActualQuantity,
    string ExpectedUnitOfMeasure,
    string ActualUnitOfMeasure,
    string DetailsJson,
    EvaluationRunSummary Evaluation,
    IReadOnlyList<ObservationTimelineItem> Timeline);
