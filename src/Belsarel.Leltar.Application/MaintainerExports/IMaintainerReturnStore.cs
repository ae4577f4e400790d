using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

/// <summary>
/// A karbantartó-visszaküldés perzisztenciaabsztrakciója.
///
/// A megjegyzések mentése mellett a kiviteli batch „létrehozás → "ready" / failed"
/// tranzakcióit adja, hogy a mentett megjegyzés DB-ben maradjon, ha az
/// .xlsx-íródás utána elbukik.
/// </summary>
public interface IMaintainerReturnStore
{
    /// <summary>
    /// MaintainerExportService calls this before every profile resolution and every analysis, so it
    /// runs many times in one session.
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>A kör kontextusa vagy <c>null</c>.</summary>
    Task<MaintainerExportCycleContext?> GetCycleContextAsync(Guid cycleId, CancellationToken cancellationToken = default);

    /// <summary>A kör eszköz-/megjelenési sorai, a kimeneti sorrendben.</summary>
    Task<IReadOnlyList<MaintainerExportSourceRow>> ListSourceRowsAsync(Guid cycleId, CancellationToken cancellationToken = default);

    /// <summary>Az aktív megjegyzések a körhöz.</summary>
    Task<IReadOnlyDictionary<Guid, MaintainerReturnNoteRevision>> ListActiveNotesAsync(Guid cycleId, CancellationToken cancellationToken = default);

    /// <summary>A kör eltérései, amelyek nem rendelhetők forrássorhoz.</summary>
    Task<int> CountUnmappableDiscrepanciesAsync(Guid cycleId, CancellationToken cancellationToken = default);

    /// <summary>
    /// MaintainerExportService only calls this after ValidateNoteText has passed. That keeps the
    /// text within the Excel cell length limit and free of characters invalid in XML. The time
    /// comes from the service clock and the actor is the fixed LocalDesktop value.
    /// </summary>
    Task<MaintainerReturnNoteRevision> SaveNoteAsync(
        Guid cycleId,
        Guid assetId,
        int sourceRowNumber,
        string text,
        DateTimeOffset createdAt,
        string actor,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removal returns a revision just as saving does, and it receives the same clock time and
    /// actor.
    /// </summary>
    Task<MaintainerReturnNoteRevision> RemoveNoteAsync(
        Guid cycleId,
        Guid assetId,
        int sourceRowNumber,
        DateTimeOffset createdAt,
        string actor,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A kiviteli batch-et létrehozza, és visszaadja az azonosítóját.
    /// </summary>
    Task<Guid> CreateExportBatchAsync(
        MaintainerExportCycleContext context,
        MaintainerExportProfile profile,
        string profileSha256,
        string outputFileName,
        DateTimeOffset createdAt,
        CancellationToken cancellationToken = default);

    /// <summary>Egy tranzakcióban: 'ready', ellenőrzőösszegek, a mentett megjegyzések írásai.</summary>
    Task CompleteExportBatchAsync(
        Guid batchId,
        string outputSha256,
        string canonicalContentSha256,
        IReadOnlyList<WorkbookNoteWrite> writes,
        DateTimeOffset completedAt,
        CancellationToken cancellationToken = default);

    /// <summary>'failed' kimenetelű lezárás; a mentett megjegyzés-állapot érintetlen marad.</summary>
    Task FailExportBatchAsync(
        Guid batchId,
        string failureCode,
        DateTimeOffset failedAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A kör valós mennyiségei. Alapból üres szótárat ad vissza.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, string>> ListQuantitiesAsync(
        Guid cycleId,
        CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyDictionary<Guid, string>>(new Dictionary<Guid, string>());

    /// <summary>
    /// A valós mennyiség mentése. Alapból nem támogatott.
    /// </summary>
    Task SaveQuantityAsync(
        Guid cycleId,
        Guid assetId,
        int sourceRowNumber,
        string quantity,
        DateTimeOffset createdAt,
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("A valós mennyiség mentése ezen az adatforráson nem érhető el.");

    /// <summary>
    /// A lezárási digest rögzítése a kiviteli batch-hez. Alapból nincs művelet.
    /// </summary>
    Task RecordFinalizationDigestAsync(
        Guid batchId,
        string digest,
        CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
}
