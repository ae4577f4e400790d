/*
 * One immutable record ties an evaluation of a location in a cycle to its triggering event, with
 * input and result strings and per-category counts.
 */
namespace Belsarel.Leltar.Domain.Workflow;

public sealed record WorkflowEvaluationRun(
    Guid Id,
    Guid CycleId,
    Guid LocationId,
    Guid TriggerEventId,
    DateTimeOffset CreatedAt,
    string InputSha256,
    string ResultSha256,
    int ExpectedAssetCount,
    int FoundExpectedCount,
    int FoundDifferentCount,
    int MissingCount,
    int UnknownCount,
    int AmbiguousCount,
    int QuantityMismatchCount);
