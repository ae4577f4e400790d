/*
 * Carries one event's protocol and schema versions, IDs, device timestamp and an untyped JSON
 * payload.
 */
using System.Text.Json;

namespace Belsarel.Leltar.SyncHost.Contracts.V1;

using System;

/// <summary>
/// Positional record, so each parameter becomes an init-only property.
/// </summary>
public sealed record EventEnvelopeRequest(
	int ProtocolVersion,
	int EventSchemaVersion,
	Guid EventId,
	string EventType,
	Guid CycleId,
	Guid DeviceId,
	Guid OperatorId,
	DateTimeOffset OccurredAtDevice,
	JsonElement Payload
);
