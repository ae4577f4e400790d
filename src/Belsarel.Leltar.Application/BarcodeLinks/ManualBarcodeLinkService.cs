/*
 * Validates manual barcode-link requests before handing them to a store: an asset search, and a
 * link from an unknown discrepancy to a chosen asset. Both service methods reject null commands
 * and empty GUIDs, trim text, and enforce length and paging limits. They then pass a copy with the
 * normalized text to IManualBarcodeLinkStore, which produces the actual results. The store is
 * injected once through the constructor and shared by both calls, and the service keeps no other
 * state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.Leltar.Application.BarcodeLinks;

/// <summary>
/// The outcome reported by the store; the service itself never sets or inspects it.
/// </summary>
public enum ManualBarcodeLinkStatus
{
    Created,
    AlreadyLinkedToSelectedAsset,
    ConflictWithDifferentAsset,
    NotEligible
}

public sealed record ManualBarcodeAssetSearchItem(
    Guid AssetId,
    string SourceAssetNumber,
    string SourceSubNumber,
    string InventoryNumber,
    string DisplayName,
    string SerialNumber,
    string LocationCode,
    string LocationName);

public sealed record ManualBarcodeAssetSearchResult(
    IReadOnlyList<ManualBarcodeAssetSearchItem> Items,
    int TotalCount,
    int Offset,
    int Take);

public sealed record ManualBarcodeLinkCommand(
    Guid CycleId,
    Guid UnknownDiscrepancyId,
    Guid AssetId,
    string Actor);

public sealed record ManualBarcodeLinkResult(
    ManualBarcodeLinkStatus Status,
    Guid? AssetIdentifierId,
    int SyncChangeCount,
    string ResultCode);

public interface IManualBarcodeLinkStore
{
    Task<ManualBarcodeAssetSearchResult> SearchAssetsAsync(
        ManualBarcodeAssetSearchQuery query,
        CancellationToken cancellationToken = default);

    Task<ManualBarcodeLinkResult> LinkAsync(
        ManualBarcodeLinkCommand command,
        CancellationToken cancellationToken = default);
}

public sealed class ManualBarcodeLinkService
{
    private IManualBarcodeLinkStore _store;

    public ManualBarcodeLinkService(IManualBarcodeLinkStore store)
    {
        _store = store;
    }

    public Task<ManualBarcodeAssetSearchResult> SearchAssetsAsync(
        ManualBarcodeAssetSearchQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        Required(query.CycleId, nameof(query.CycleId));
        // A null SearchText becomes empty, and trimming happens before the length check, so a
        // 205-character input with six surrounding spaces passes as 199 characters.
        var searchText = (query.SearchText ?? string.Empty).Trim();

        if (searchText.Length > 200)
        {
            throw new ArgumentException(
                "A keresőkifejezés legfeljebb 200 karakter lehet.",
                nameof(query));
        }

        // Offset has no upper bound here; only the page size is capped.
        if (query.Offset < 0) throw new ArgumentOutOfRangeException(nameof(query), "Az eltolás nem lehet negatív.");

        // Take is a page size from 1 to 200 inclusive; for example, Take = 0 or Take = 201 throws
        // ArgumentOutOfRangeException.
        if (query.Take < 1 || query.Take > 200)
        {
            throw new ArgumentOutOfRangeException(
                nameof(query),
                "A lapméret 1 és 200 közé essen.");
        }

        // The store receives a copy of the query whose SearchText is the trimmed value, and the
        // caller's record is left unchanged.
        return _store.SearchAssetsAsync(
            query with { SearchText = searchText },
            cancellationToken);
    }

    public Task<ManualBarcodeLinkResult> LinkAsync(
        ManualBarcodeLinkCommand command,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(command);
        Required(command.CycleId, nameof(command.CycleId));
        Required(command.UnknownDiscrepancyId, nameof(command.UnknownDiscrepancyId));
        Required(command.AssetId, nameof(command.AssetId));
        // Actor is trimmed and capped at 100 characters, and null, empty or whitespace-only input
        // throws.
        var actor = RequiredText(command.Actor, nameof(command.Actor), 100);

        return _store.LinkAsync(
            command with { Actor = actor },
            cancellationToken);
    }

    /// <summary>
    /// Rejects Guid.Empty with an ArgumentException naming the member, and accepts any other GUID
    /// as it is.
    /// </summary>
    private static Guid Required(Guid value, string parameterName)
    {
        if (value == Guid.Empty)
            throw new ArgumentException("Az azonosító nem lehet üres GUID.", parameterName);

        return value;
    }

    /// <summary>
    /// Length is measured after trimming, so surrounding whitespace never counts toward
    /// maximumLength.
    /// </summary>
    private static string RequiredText(string value, string parameterName, int maximumLength)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("Az érték megadása kötelező.", parameterName);

        var normalized = value.Trim();

        if (normalized.Length > maximumLength)
            throw new ArgumentException($"Az érték legfeljebb {maximumLength} karakter lehet.", parameterName);

        return normalized;
    }
}
