/*
 * Enums for mobile sync: assignment and device state, pairing session state, event kinds, how a
 * sent event was acknowledged and processed, and change kinds.
 */
namespace Belsarel.Leltar.Domain.Sync;

public enum DeviceAssignmentStatus { Active }

public enum EventAcknowledgementStatus { Accepted, Duplicate, Rejected, Conflict }

public enum MobileEventType { LocationStarted, AssetScanned, QuantityCounted, ManualResultRecorded, LocationClosed, LocationReopened }

public enum MobileEventProcessingStatus { Accepted, PermanentlyRejected, Quarantined }

public enum SyncChangeType { Upsert, Delete }

public enum MobileDeviceStatus { Active, Revoked }

public enum PairingSessionStatus { Pending, Consumed, Expired }
