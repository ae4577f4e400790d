/*
 * Enums for the counting workflow: a location's progress in a cycle, discrepancy kinds,
 * observation kinds, central scan outcomes and mobile claim state.
 */
namespace Belsarel.Leltar.Domain.Workflow;

public enum CycleLocationStatus { NotStarted, InProgress, Closed }

public enum WorkflowDiscrepancyType { LocationMismatch, MissingAtLocation, UnknownIdentifier, AmbiguousIdentifier, QuantityMismatch, MobileResolutionMismatch }

public enum ObservationType { Scan, QuantityCount, ManualResult, Audit }

public enum CentralScanResolution { Matched, Unknown, Ambiguous }

public enum MobileClaimStatus { None, Claimed }
