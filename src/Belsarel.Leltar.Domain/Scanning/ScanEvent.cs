/*
 * Positional record of one scan with its raw code and format; as a record, two events with equal
 * members compare equal.
 */
namespace Belsarel.Leltar.Domain;

public sealed record ScanEvent(
  Guid EventId,
  Guid InventoryCycleId,
  Guid MobileDeviceId,
  Guid InventoryUserId,
  Guid InventoryAreaId,
  Guid LocationId,
  string RawCode,
  string BarcodeFormat,
  Guid? IdentifiedAssetId,
  string EventType,
  DateTimeOffset RecordedAtDevice,
  DateTimeOffset? ReceivedAtCentral,
  string Note,
  string AttachmentReference,
  string SyncStatus);
