/*
 * Request for a paged text search within one cycle; by default it asks for the first 50 items.
 */
namespace Belsarel.Leltar.Application.BarcodeLinks;

public sealed record ManualBarcodeAssetSearchQuery(
    Guid CycleId,
    string SearchText,
    int Offset = 0,
    int Take = 50);
