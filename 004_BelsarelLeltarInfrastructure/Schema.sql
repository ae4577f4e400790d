CREATE TABLE IF NOT EXISTS mobile_devices (
    id TEXT PRIMARY KEY,
    device_installation_id TEXT NOT NULL UNIQUE,
    display_name TEXT NOT NULL,
    platform TEXT NOT NULL,
    manufacturer TEXT NOT NULL,
    model TEXT NOT NULL,
    os_version TEXT NOT NULL,
    app_version TEXT NOT NULL,
    protocol_version INTEGER NOT NULL,
    status TEXT NOT NULL,
    paired_at TEXT NOT NULL,
    last_seen_at TEXT,
    revoked_at TEXT,
    credential_hash BLOB NOT NULL,
    created_at TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS pairing_sessions (
    id TEXT PRIMARY KEY,
    server_id TEXT NOT NULL,
    token_hash BLOB NOT NULL,
    created_at TEXT NOT NULL,
    expires_at TEXT NOT NULL,
    consumed_at TEXT,
    status TEXT NOT NULL,
    cycle_id TEXT,
    operator_id TEXT,
    location_ids_json TEXT
);

CREATE TABLE IF NOT EXISTS bootstrap_assignments (
    id TEXT PRIMARY KEY,
    device_id TEXT NOT NULL REFERENCES mobile_devices (id),
    cycle_id TEXT NOT NULL,
    operator_id TEXT NOT NULL,
    assigned_at TEXT NOT NULL,
    status TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS bootstrap_assignment_locations (
    assignment_id TEXT NOT NULL REFERENCES bootstrap_assignments (id),
    location_id TEXT NOT NULL,
    PRIMARY KEY (assignment_id, location_id)
);

CREATE TABLE IF NOT EXISTS mobile_event_receipts (
    event_id TEXT PRIMARY KEY,
    device_id TEXT NOT NULL,
    cycle_id TEXT NOT NULL,
    event_type TEXT NOT NULL,
    envelope_hash BLOB NOT NULL,
    received_at TEXT NOT NULL,
    processing_status TEXT NOT NULL,
    result_code TEXT,
    first_request_id TEXT,
    protocol_version INTEGER NOT NULL,
    event_schema_version INTEGER NOT NULL,
    operator_id TEXT NOT NULL,
    occurred_at_device TEXT NOT NULL,
    payload_bytes BLOB NOT NULL
);
