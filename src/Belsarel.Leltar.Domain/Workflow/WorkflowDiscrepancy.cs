/*
 * Immutable record of one discrepancy from an evaluation run, tied to a cycle and location, with
 * optional asset and observation links.
 */
namespace Belsarel.Leltar.Domain.Workflow;

public sealed record WorkflowDiscrepancy(
    Guid Id,
    Guid EvaluationRunId,
    Guid CycleId,
    Guid LocationId,
    WorkflowDiscrepancyType Type,
    Guid? AssetId,
    Guid? ObservationId,
    string StableKey,
    string? DetailsJson,
    DateTimeOffset CreatedAt);
