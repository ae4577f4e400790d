/*
 * Searches the assets of a cycle's import batch and attaches the raw barcode of an
 * unknown-identifier discrepancy to a chosen asset as a new identifier. SearchAssetsAsync filters
 * and pages in memory. LinkAsync checks the discrepancy and asset, refuses a value already held by
 * any asset in the cycle's institution, then inserts the identifier and an audit record before
 * committing.
 */
using Belsarel.Leltar.Application.BarcodeLinks;
using Belsarel.Leltar.Domain.Sync;
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Infrastructure.BarcodeLinks;

public sealed class SqliteManualBarcodeLinkStore(SqliteDatabase database) : IManualBarcodeLinkStore
{
    public async Task<ManualBarcodeAssetSearchResult> SearchAssetsAsync(ManualBarcodeAssetSearchQuery query, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Loads every asset of the cycle's import batch in source row order; the text filter is
        // applied afterwards in memory.
        var assets = await connection.ListAsync(
            "SELECT a.id, a.source_asset_number, a.source_sub_number, a.inventory_number, a.display_name, a.serial_number, l.source_area_code, l.display_name " +
            "FROM cycles c JOIN assets a ON a.import_batch_id = c.import_batch_id LEFT JOIN locations l ON l.id = a.current_location_id " +
            "WHERE c.id = $0 ORDER BY a.source_row_number",
            reader => new ManualBarcodeAssetSearchItem(reader.GetGuid(0), reader.GetString(1), reader.GetString(2), reader.TextOrNull(3)!, reader.GetString(4),
                reader.TextOrNull(5)!, reader.TextOrNull(6)!, reader.TextOrNull(7)!), cancellationToken, query.CycleId);
        // An asset matches when any of its five text fields contains the search text, ignoring
        // case; null search text becomes empty, which matches every asset with a non-null field.
        var matches = assets.Where(asset => new[] { asset.SourceAssetNumber, asset.SourceSubNumber, asset.InventoryNumber, asset.DisplayName, asset.SerialNumber }
            .Any(text => text?.Contains(query.SearchText ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true)).ToList();
        // Total is counted before paging, e.g. 25 matches with offset 20 and take 10 return 5
        // items and total 25.
        return new(matches.Skip(query.Offset).Take(query.Take).ToList(), matches.Count, query.Offset, query.Take);
    }

    public async Task<ManualBarcodeLinkResult> LinkAsync(ManualBarcodeLinkCommand command, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        await using var transaction = connection.BeginTransaction();
        // Yields a row only when the discrepancy belongs to the cycle, has type UnknownIdentifier
        // and the asset is in the cycle's import batch; otherwise FirstOrDefault gives a default
        // tuple whose null Raw ends in NotEligible.
        var observation = (await connection.ListAsync(
            "SELECT o.raw_value, o.barcode_format FROM discrepancies d JOIN observations o ON o.id = d.observation_id " +
            "WHERE d.id = $0 AND d.cycle_id = $1 AND d.type = $2 AND EXISTS (SELECT 1 FROM cycles c JOIN assets a ON a.import_batch_id = c.import_batch_id WHERE c.id = $1 AND a.id = $3)",
            reader => (Raw: reader.TextOrNull(0), Format: reader.TextOrNull(1)), cancellationToken,
            command.UnknownDiscrepancyId, command.CycleId, WorkflowDiscrepancyType.UnknownIdentifier, command.AssetId)).FirstOrDefault();
        if (string.IsNullOrWhiteSpace(observation.Raw))
            return new(ManualBarcodeLinkStatus.NotEligible, null, 0, "NOT_ELIGIBLE");

        // Trimmed and upper-cased invariantly, e.g. ' ab12 ' becomes 'AB12'; the holder lookup
        // spans the whole institution, not only this cycle.
        var normalized = observation.Raw.Trim().ToUpperInvariant();
        var holder = (await connection.ListAsync(
            "SELECT i.id, i.asset_id FROM asset_identifiers i JOIN assets a ON a.id = i.asset_id " +
            "WHERE i.normalized_value = $0 AND a.institution_id = (SELECT institution_id FROM cycles WHERE id = $1)",
            reader => (Id: reader.GetGuid(0), AssetId: reader.GetGuid(1)), cancellationToken, normalized, command.CycleId)).FirstOrDefault();
        // Any existing holder stops the link: the same asset reports already linked with that
        // identifier's id, another asset reports a conflict, and nothing is written either way.
        if (holder.Id != Guid.Empty)
            return holder.AssetId == command.AssetId
                ? new(ManualBarcodeLinkStatus.AlreadyLinkedToSelectedAsset, holder.Id, 0, "ALREADY_LINKED_TO_SELECTED_ASSET")
                : new(ManualBarcodeLinkStatus.ConflictWithDifferentAsset, null, 0, "CONFLICT_WITH_DIFFERENT_ASSET");

        // Type falls back to 'Barcode' without a format; the value keeps the untrimmed raw text
        // while the normalized column gets the cleaned form.
        var identifier = new BootstrapAssetIdentifier(Guid.NewGuid(), command.AssetId, observation.Format ?? "Barcode", observation.Raw, normalized);
        var now = DateTimeOffset.UtcNow;
        await connection.ExecuteAsync(
            "INSERT INTO asset_identifiers (id, asset_id, type, value, normalized_value, source, created_at) VALUES ($0, $1, $2, $3, $4, 'ManualLink', $5)",
            cancellationToken, identifier.Id, identifier.AssetId, identifier.Type, identifier.Value, identifier.NormalizedValue, now);
        await connection.RecordAsync(command.CycleId, "AssetIdentifier", identifier.Id, identifier, "ManualBarcodeLinked", command.Actor, now, cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        return new(ManualBarcodeLinkStatus.Created, identifier.Id, 1, "CREATED");
    }
}
