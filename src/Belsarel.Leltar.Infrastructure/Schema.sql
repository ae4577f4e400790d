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
    device_id TEXT NOT NULL,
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

CREATE TABLE IF NOT EXISTS import_source_files (
    id TEXT PRIMARY KEY,
    file_name TEXT NOT NULL,
    sha256 TEXT NOT NULL,
    size_bytes INTEGER NOT NULL,
    observed_at TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS import_batches (
    id TEXT PRIMARY KEY,
    institution_id TEXT NOT NULL,
    import_profile_id TEXT,
    import_source_file_id TEXT NOT NULL REFERENCES import_source_files (id),
    status TEXT NOT NULL,
    source_row_count INTEGER NOT NULL,
    staged_row_count INTEGER NOT NULL DEFAULT 0,
    committed_row_count INTEGER NOT NULL DEFAULT 0,
    created_at TEXT NOT NULL,
    analyzed_at TEXT,
    committed_at TEXT,
    rejected_at TEXT,
    rejection_reason TEXT,
    profile_id TEXT NOT NULL,
    profile_version INTEGER NOT NULL,
    profile_definition_json TEXT
);

CREATE TABLE IF NOT EXISTS cycles (
    id TEXT PRIMARY KEY,
    institution_id TEXT NOT NULL,
    import_batch_id TEXT NOT NULL REFERENCES import_batches (id),
    code TEXT NOT NULL,
    display_name TEXT NOT NULL,
    status TEXT NOT NULL,
    snapshot_asset_count INTEGER NOT NULL DEFAULT 0,
    location_count INTEGER NOT NULL DEFAULT 0,
    created_at TEXT NOT NULL,
    activated_at TEXT,
    snapshot_sha256 TEXT
);

CREATE TABLE IF NOT EXISTS locations (
    id TEXT PRIMARY KEY,
    institution_id TEXT NOT NULL,
    source_area_code TEXT NOT NULL,
    display_name TEXT NOT NULL,
    display_name_raw TEXT NOT NULL,
    created_at TEXT NOT NULL,
    archived_at TEXT,
    UNIQUE (institution_id, source_area_code)
);

CREATE TABLE IF NOT EXISTS cycle_locations (
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    location_id TEXT NOT NULL REFERENCES locations (id),
    status TEXT NOT NULL,
    expected_asset_count INTEGER NOT NULL DEFAULT 0,
    observed_unique_asset_count INTEGER NOT NULL DEFAULT 0,
    reopen_count INTEGER NOT NULL DEFAULT 0,
    latest_evaluation_run_id TEXT,
    PRIMARY KEY (cycle_id, location_id)
);

CREATE TABLE IF NOT EXISTS assets (
    id TEXT PRIMARY KEY,
    institution_id TEXT NOT NULL,
    current_location_id TEXT REFERENCES locations (id),
    source_asset_number TEXT NOT NULL,
    source_sub_number TEXT NOT NULL,
    inventory_number TEXT,
    display_name TEXT NOT NULL,
    display_name_raw TEXT NOT NULL,
    secondary_description_raw TEXT,
    serial_number TEXT,
    activation_date TEXT,
    activation_date_raw TEXT,
    expected_quantity TEXT,
    inventory_quantity TEXT,
    unit_of_measure TEXT,
    assigned_person_name_raw TEXT,
    source_note_raw TEXT,
    source_row_number INTEGER NOT NULL,
    import_batch_id TEXT NOT NULL REFERENCES import_batches (id),
    created_at TEXT NOT NULL,
    updated_at TEXT NOT NULL,
    archived_at TEXT
);

CREATE TABLE IF NOT EXISTS evaluation_runs (
    id TEXT PRIMARY KEY,
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    location_id TEXT NOT NULL REFERENCES locations (id),
    trigger_event_id TEXT NOT NULL,
    created_at TEXT NOT NULL,
    input_sha256 TEXT NOT NULL,
    result_sha256 TEXT NOT NULL,
    expected_asset_count INTEGER NOT NULL DEFAULT 0,
    found_expected_count INTEGER NOT NULL DEFAULT 0,
    found_different_count INTEGER NOT NULL DEFAULT 0,
    missing_count INTEGER NOT NULL DEFAULT 0,
    unknown_count INTEGER NOT NULL DEFAULT 0,
    ambiguous_count INTEGER NOT NULL DEFAULT 0,
    quantity_mismatch_count INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS observations (
    id TEXT PRIMARY KEY,
    event_id TEXT NOT NULL,
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    location_id TEXT,
    type TEXT NOT NULL,
    asset_id TEXT,
    resolution TEXT,
    mobile_claim_status TEXT NOT NULL,
    raw_value TEXT,
    barcode_format TEXT,
    counted_quantity TEXT,
    unit_of_measure TEXT,
    manual_result TEXT,
    audit_event_type TEXT,
    occurred_at_device TEXT NOT NULL,
    received_at TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS discrepancies (
    id TEXT PRIMARY KEY,
    evaluation_run_id TEXT NOT NULL REFERENCES evaluation_runs (id),
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    location_id TEXT NOT NULL REFERENCES locations (id),
    type TEXT NOT NULL,
    asset_id TEXT,
    observation_id TEXT REFERENCES observations (id),
    stable_key TEXT NOT NULL,
    details_json TEXT,
    created_at TEXT NOT NULL
);

CREATE VIEW IF NOT EXISTS current_discrepancies AS
SELECT d.* FROM discrepancies d
WHERE d.evaluation_run_id = (
    SELECT r.id FROM evaluation_runs r
    WHERE r.cycle_id = d.cycle_id AND r.location_id = d.location_id
    ORDER BY r.created_at DESC LIMIT 1);

CREATE TABLE IF NOT EXISTS maintainer_return_note_revisions (
    id TEXT PRIMARY KEY,
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    asset_id TEXT NOT NULL REFERENCES assets (id),
    source_row_number INTEGER NOT NULL,
    version INTEGER NOT NULL,
    text TEXT NOT NULL,
    is_removed INTEGER NOT NULL,
    text_hash_sha256 TEXT NOT NULL,
    created_at TEXT NOT NULL,
    actor TEXT NOT NULL,
    UNIQUE (cycle_id, asset_id, version)
);

CREATE TABLE IF NOT EXISTS maintainer_return_quantities (
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    asset_id TEXT NOT NULL REFERENCES assets (id),
    source_row_number INTEGER NOT NULL,
    quantity TEXT NOT NULL,
    created_at TEXT NOT NULL,
    PRIMARY KEY (cycle_id, asset_id)
);

CREATE TABLE IF NOT EXISTS maintainer_export_batches (
    id TEXT PRIMARY KEY,
    cycle_id TEXT NOT NULL REFERENCES cycles (id),
    import_source_file_id TEXT NOT NULL REFERENCES import_source_files (id),
    export_profile_id TEXT NOT NULL,
    export_profile_version INTEGER NOT NULL,
    export_profile_sha256 TEXT NOT NULL,
    source_sha256 TEXT NOT NULL,
    output_sha256 TEXT,
    canonical_content_sha256 TEXT,
    output_file_name TEXT NOT NULL,
    created_at TEXT NOT NULL,
    completed_at TEXT,
    modified_row_count INTEGER NOT NULL,
    status TEXT NOT NULL,
    failure_code TEXT
);

CREATE TABLE IF NOT EXISTS maintainer_export_writes (
    export_batch_id TEXT NOT NULL REFERENCES maintainer_export_batches (id),
    asset_id TEXT NOT NULL,
    source_row_number INTEGER NOT NULL,
    original_note TEXT,
    new_note TEXT NOT NULL,
    final_note TEXT NOT NULL,
    write_note INTEGER NOT NULL,
    quantity TEXT,
    PRIMARY KEY (export_batch_id, asset_id)
);

CREATE TABLE IF NOT EXISTS asset_identifiers (
    id TEXT PRIMARY KEY,
    asset_id TEXT NOT NULL REFERENCES assets (id),
    type TEXT NOT NULL,
    value TEXT NOT NULL,
    normalized_value TEXT NOT NULL,
    source TEXT NOT NULL,
    import_batch_id TEXT,
    created_at TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS audit_entries (
    id TEXT PRIMARY KEY,
    occurred_at TEXT NOT NULL,
    event_type TEXT NOT NULL,
    entity_type TEXT NOT NULL,
    entity_id TEXT NOT NULL,
    import_batch_id TEXT,
    actor TEXT NOT NULL,
    payload_json TEXT
);

CREATE TABLE IF NOT EXISTS sync_changes (
    sequence INTEGER PRIMARY KEY AUTOINCREMENT,
    cycle_id TEXT NOT NULL,
    entity_type TEXT NOT NULL,
    entity_id TEXT NOT NULL,
    change_type TEXT NOT NULL,
    occurred_at TEXT NOT NULL,
    payload_version INTEGER NOT NULL,
    payload_bytes BLOB NOT NULL,
    payload_hash_sha256 TEXT NOT NULL
);
