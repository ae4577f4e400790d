/*
 * Prepares a maintainer return workbook for an inventory cycle: it checks the return profile,
 * compares the chosen Excel file with the cycle's stored import provenance, builds a per-row
 * preview of note appends and quantity changes, and copies the workbook with only those cells
 * written. Preview and export share AnalyzeCoreAsync. Export also opens a batch in the store,
 * calls the workbook gateway, re-checks finalization after writing, and then completes or fails
 * the batch. When the optional finalization store is present, "current" mode snapshots review
 * evidence and compares it later, while the other mode requires an approval hash that must stay
 * unchanged.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml;
using Belsarel.Leltar.Application.Imports;
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

public sealed class MaintainerExportService
{
    /// <summary>
    /// Actor name recorded with every note save and removal made through this service.
    /// </summary>
    public const string LocalDesktopActor = "LocalDesktop";
    private readonly IMaintainerReturnStore _store;
    private readonly IMaintainerWorkbookGateway _workbook;
    private readonly IClock _clock;
    /// <summary>
    /// Optional; when null, every finalization step (evidence reads, access checks, approval
    /// checks) is skipped.
    /// </summary>
    private readonly IFinalizationStore? _finalization;

    public MaintainerExportService(IMaintainerReturnStore store, IMaintainerWorkbookGateway workbook, IClock clock, IFinalizationStore? finalization = null)
    { _store = store; _workbook = workbook; _clock = clock; _finalization = finalization; }

    /// <summary>
    /// The import profile JSON stored with the cycle takes precedence; the caller's fallback is
    /// used only when the cycle has none.
    /// </summary>
    public async Task<MaintainerExportProfile> ResolveProfileAsync(Guid cycleId, MaintainerExportProfile fallback, CancellationToken cancellationToken = default)
    {
        await _store.InitializeAsync(cancellationToken);
        var context = await _store.GetCycleContextAsync(cycleId, cancellationToken);
        return context.ImportProfileDefinitionJson is null ? fallback : ReturnProfileFactory.FromImport(context.ImportProfileDefinitionJson, fallback);
    }

    /// <summary>
    /// Blank input stores null and clears the quantity. A comma is read as the decimal point, so
    /// "2,5" becomes 2.5. AllowDecimalPoint alone rejects signs, thousands separators and
    /// exponents.
    /// </summary>
    public Task SaveQuantityAsync(Guid cycleId, Guid assetId, int sourceRowNumber, string? quantity, CancellationToken cancellationToken = default)
    {
        string? normalized = null;
        if (!string.IsNullOrWhiteSpace(quantity))
        {
            if (!decimal.TryParse(quantity.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var parsed)
                || parsed < 0 || parsed > 999999999999m)
            {
                throw new InvalidDataException("A valós mennyiség nemnegatív szám legyen, például 0, 1 vagy 2,5. Ezres elválasztót ne használjon.");
            }

            // Trailing zeros are dropped and the invariant dot is kept, e.g. "2,50" is stored as
            // "2.5" and "3.0" as "3".
            normalized = parsed.ToString("0.############################", CultureInfo.InvariantCulture);
        }
        return _store.SaveQuantityAsync(cycleId, assetId, sourceRowNumber, normalized, _clock.UtcNow, cancellationToken);
    }
    public Task<MaintainerExportPreview> AnalyzeAsync(Guid cycleId, string sourcePath, MaintainerExportProfile profile, CancellationToken cancellationToken = default)
        => AnalyzeCoreAsync(cycleId, sourcePath, profile, null, cancellationToken);

    /// <summary>
    /// Evidence is read before the analysis and compared again afterwards, so a preview built from
    /// evidence that changed in between throws instead of returning.
    /// </summary>
    public async Task<MaintainerExportPreview> AnalyzeCurrentAsync(Guid cycleId, string sourcePath, MaintainerExportProfile profile, CancellationToken cancellationToken = default)
    {
        var evidence = _finalization is null ? null : await _finalization.ReadAsync(cycleId, cancellationToken);
        var preview = await AnalyzeCoreAsync(cycleId, sourcePath, profile, evidence, cancellationToken);
        await VerifyCurrentAsync(cycleId, evidence, cancellationToken);
        return preview;
    }

    public Task<MaintainerReturnNoteRevision> SaveNoteAsync(Guid cycleId, Guid assetId, int sourceRowNumber, string text, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        // Applies the same length and XML-character rules that later guard the written cell; a
        // failure surfaces as "CODE: message".
        var finding = ValidateNoteText(text, sourceRowNumber);
        if (finding is not null) throw new InvalidDataException($"{finding.Code}: {finding.Message}");
        return _store.SaveNoteAsync(cycleId, assetId, sourceRowNumber, text, _clock.UtcNow, LocalDesktopActor, cancellationToken);
    }

    public Task<MaintainerReturnNoteRevision> RemoveNoteAsync(Guid cycleId, Guid assetId, int sourceRowNumber, CancellationToken cancellationToken = default)
        => _store.RemoveNoteAsync(cycleId, assetId, sourceRowNumber, _clock.UtcNow, LocalDesktopActor, cancellationToken);

    /// <summary>
    /// Builds the preview in three stages: cycle-level provenance checks, one preview row per
    /// stored source row, then count and unmapped-discrepancy checks. Blocking findings at any
    /// level prevent export.
    /// </summary>
    private async Task<MaintainerExportPreview> AnalyzeCoreAsync(Guid cycleId, string sourcePath, MaintainerExportProfile profile, FinalizationReview? evidence, CancellationToken cancellationToken = default)
    {
        if (cycleId == Guid.Empty) throw new ArgumentException("A ciklusazonosító kötelező.", nameof(cycleId));
        ArgumentException.ThrowIfNullOrWhiteSpace(sourcePath);
        ValidateProfile(profile);

        await _store.InitializeAsync(cancellationToken);
        var context = await _store.GetCycleContextAsync(cycleId, cancellationToken);
        var inspection = await _workbook.InspectSourceAsync(sourcePath, profile, cancellationToken);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Copied so cycle-level findings can be added without touching the inspection's own list.
        var findings = new List<MaintainerExportFinding>(inspection.Findings);

        // The profile must point to the same import profile id and version that the cycle was
        // imported with.
        if (!string.Equals(context.ImportProfileId, profile.SourceImportProfileId, StringComparison.Ordinal)
            || context.ImportProfileVersion != profile.SourceImportProfileVersion)
            findings.Add(new("SOURCE_PROVENANCE_MISMATCH", "Az exportprofil nem a ciklus importprofiljához tartozik.", null, true));
        // Hex hashes are compared case-insensitively, so only a different file content counts as a
        // mismatch.
        if (!string.Equals(context.ImportSourceSha256, inspection.SourceSha256, StringComparison.OrdinalIgnoreCase))
            findings.Add(new("SOURCE_FILE_HASH_MISMATCH", "A kiválasztott Excel-fájl nem egyezik a leltározási ciklus eredeti forrásfájljával. Az export biztonsági okból nem készíthető el.", null, true));

        var sourceRows = await _store.ListSourceRowsAsync(cycleId, cancellationToken);
        var notes = await _store.ListActiveNotesAsync(cycleId, cancellationToken);
        var quantities = await _store.ListQuantitiesAsync(cycleId, cancellationToken);
        // Keyed by asset; ToDictionary throws if the evidence lists an asset twice.
        var finalizationByAsset = evidence?.Rows.ToDictionary(row => row.AssetId);
        var previewRows = new List<MaintainerExportPreviewRow>(sourceRows.Count);
        foreach (var row in sourceRows)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var rowFindings = new List<MaintainerExportFinding>();
            // A stored row absent from the workbook gets a blocking finding and an empty preview,
            // and the rest of the checks are skipped.
            if (!inspection.Rows.TryGetValue(row.SourceRowNumber, out var source))
            {
                rowFindings.Add(new("SOURCE_ROW_MISSING", "A bizonyított forrássor hiányzik a munkafüzetből.", row.SourceRowNumber, true));
                previewRows.Add(ToPreview(row, null, null, null, false, rowFindings)); continue;
            }
            if (!string.Equals(row.SourceAssetNumber, source.SourceAssetNumber, StringComparison.Ordinal)
                || !string.Equals(row.SourceSubNumber, source.SourceSubNumber, StringComparison.Ordinal))
                rowFindings.Add(new("SOURCE_PROVENANCE_MISMATCH", "A forrássor C+D kulcsa eltér az importált provenance értékétől.", row.SourceRowNumber, true));
            // manualNote keeps the user's own note before corrective and location segments are
            // merged into appendedNote.
            var appendedNote = notes.TryGetValue(row.AssetId, out var revision) ? revision.Text : null;
            var manualNote = appendedNote;
            var finalization = finalizationByAsset?.GetValueOrDefault(row.AssetId);
            // Only non-conflicting suggestions are used, and one fixed suggested text is excluded.
            // Each separator-delimited segment is added unless it is already in the appended text
            // or the original note. Example: original "A - B" with suggestion "B - C" appends only
            // "C".
            if (finalization is { HasConflict: false, SuggestedNote: var correctiveNote }
                && !string.IsNullOrEmpty(correctiveNote) && correctiveNote != "Másik leltárkörzetben megtalálva; az új helyet ellenőriztem.")
                foreach (var segment in correctiveNote.Split(profile.AppendSeparator, StringSplitOptions.None))
                    if (!ContainsNoteSegment(appendedNote ?? "", segment, profile.AppendSeparator) && !ContainsNoteSegment(source.OriginalNote ?? "", segment, profile.AppendSeparator))
                        appendedNote = ComposeNote(appendedNote, segment, profile.AppendSeparator);
            var original = source.OriginalNote;
            var locationNote = row.AutomaticLocationNote;
            // The automatic location note is added once, and only when neither the original nor
            // the appended text already has it as a whole segment.
            if (!string.IsNullOrEmpty(locationNote) && !ContainsNoteSegment(original ?? "", locationNote, profile.AppendSeparator)
                && !ContainsNoteSegment(appendedNote ?? "", locationNote, profile.AppendSeparator))
                appendedNote = ComposeNote(appendedNote, locationNote, profile.AppendSeparator);
            // If the whole appended text already is a segment of the original, nothing is written
            // and the row is flagged as a duplicate. Example: original "X - Y" with appended "Y".
            var idempotent = !string.IsNullOrEmpty(appendedNote) && !string.IsNullOrEmpty(original) && ContainsNoteSegment(original, appendedNote, profile.AppendSeparator);
            if (idempotent) appendedNote = null;
            // A formula in the note cell blocks the row only when something would actually be
            // appended.
            if (!string.IsNullOrEmpty(appendedNote) && source.NoteHasFormula)
                rowFindings.Add(new("TARGET_CELL_FORMULA_NOT_ALLOWED", "A cél Megjegyzés cella képletet tartalmaz; automatikus felülírása tiltott.", row.SourceRowNumber, true));
            // The full cell value is validated because the original text plus the separator and
            // appended text can go over the Excel limit even when each part fits.
            var final = ComposeNote(original, appendedNote, profile.AppendSeparator);
            if (final is not null)
            {
                var writeFinding = ValidateNoteText(final, row.SourceRowNumber);
                if (writeFinding is not null) rowFindings.Add(writeFinding);
            }
            // Null and empty count as equal here, so a blank cell matches a blank recorded value.
            if (!string.Equals(row.SourceNoteRaw ?? string.Empty, original ?? string.Empty, StringComparison.Ordinal))
                rowFindings.Add(new("SOURCE_PROVENANCE_MISMATCH", "A forrás Megjegyzés cella eltér az importkor rögzített diagnosztikai értéktől.", row.SourceRowNumber, true));
            // A stored manual quantity wins; otherwise the suggested quantity of a checked,
            // non-conflicting finalization row is used.
            var finalQuantity = quantities.GetValueOrDefault(row.AssetId);
            if (finalQuantity is null && finalization is { IsChecked: true, HasConflict: false })
                finalQuantity = finalization.SuggestedQuantity;
            // Ordinal text comparison, so "2.5" against a source value of "2,5" counts as a
            // change.
            var quantityWillChange = finalQuantity is not null && !string.Equals(finalQuantity, source.OriginalQuantity, StringComparison.Ordinal);
            if (quantityWillChange && (profile.QuantityColumn is null || source.QuantityHasFormula))
                rowFindings.Add(new("TARGET_CELL_FORMULA_NOT_ALLOWED", "A Valós mennyiség nem írható: nincs kijelölt oszlopa, vagy a cella képletet tartalmaz.", row.SourceRowNumber, true));
            var preview = ToPreview(row, original, appendedNote, final, idempotent, rowFindings);
            // NoteWillChange keeps the note-only decision from ToPreview. WillChange also includes
            // a quantity change, but only when the row has no blocking finding.
            previewRows.Add(preview with { ManualNote = manualNote, OriginalQuantity = source.OriginalQuantity, FinalQuantity = finalQuantity, QuantityWillChange = quantityWillChange, NoteWillChange = preview.WillChange, WillChange = preview.WillChange || (quantityWillChange && rowFindings.All(f => !f.Blocking)) });
        }
        // The stored row list, the workbook inspection and the cycle record must all report the
        // same row count.
        if (sourceRows.Count != context.SourceRowCount || inspection.SourceRowCount != context.SourceRowCount)
            findings.Add(new("SOURCE_PROVENANCE_MISMATCH", "A forrás-, import- és ciklussorszámok nem egyeznek.", null, true));
        var unmapped = await _store.CountUnmappableDiscrepanciesAsync(cycleId, cancellationToken);
        // Non-blocking: the preview can still be exported, but the count is reported for manual
        // follow-up.
        if (unmapped > 0) findings.Add(new("UNMAPPABLE_DISCREPANCY", $"{unmapped} eltérés nem rendelhető biztonságosan forrássorhoz; kézi feloldás szükséges.", null, false));
        watch.Stop();
        // Rows that will not change are counted as the inspected row count minus the rows that
        // will change.
        var willChange = previewRows.Count(row => row.WillChange);
        return new(context, Path.GetFullPath(sourcePath), inspection.SourceSha256, inspection.SourceRowCount, willChange,
            inspection.SourceRowCount - willChange, inspection.ExistingNoteCount, unmapped, previewRows, findings, inspection.Duration, watch.Elapsed);
    }

    public Task<MaintainerExportResult> ExportAsync(Guid cycleId, string sourcePath, string targetPath, MaintainerExportProfile profile, string profileDefinitionJson, CancellationToken cancellationToken = default)
        => ExportCoreAsync(cycleId, sourcePath, targetPath, profile, profileDefinitionJson, false, cancellationToken);

    public Task<MaintainerExportResult> ExportCurrentAsync(Guid cycleId, string sourcePath, string targetPath, MaintainerExportProfile profile, string profileDefinitionJson, CancellationToken cancellationToken = default)
        => ExportCoreAsync(cycleId, sourcePath, targetPath, profile, profileDefinitionJson, true, cancellationToken);

    /// <summary>
    /// Steps in order: path guards, mode checks, analysis, re-verification, batch creation,
    /// workbook write, verification after writing, then batch completion. Any failure after the
    /// batch is created deletes the produced file and marks the batch failed.
    /// </summary>
    private async Task<MaintainerExportResult> ExportCoreAsync(Guid cycleId, string sourcePath, string targetPath, MaintainerExportProfile profile, string profileDefinitionJson, bool currentProgress, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(targetPath);
        var sourceFullPath = Path.GetFullPath(sourcePath);
        var targetFullPath = Path.GetFullPath(targetPath);
        // Compared case-insensitively, so a target that differs from the source only in letter
        // case is still refused.
        if (string.Equals(sourceFullPath, targetFullPath, StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("TARGET_EQUALS_SOURCE");
        if (File.Exists(targetFullPath)) throw new InvalidOperationException("TARGET_ALREADY_EXISTS");
        if (currentProgress && _finalization is not null) await _finalization.RequireExportAccessAsync(cancellationToken);
        // Only one of evidence or approvalHash is ever set, depending on the mode.
        var evidence = currentProgress && _finalization is not null ? await _finalization.ReadAsync(cycleId, cancellationToken) : null;
        var approvalHash = !currentProgress && _finalization is not null ? await _finalization.RequireApprovedAsync(cycleId, cancellationToken) : null;
        var preview = await AnalyzeCoreAsync(cycleId, sourceFullPath, profile, evidence, cancellationToken);
        if (!preview.CanExport) throw new InvalidOperationException("EXPORT_VALIDATION_FAILED");
        if (currentProgress) await VerifyCurrentAsync(cycleId, evidence, cancellationToken);
        else await VerifyApprovalAsync(cycleId, approvalHash, cancellationToken);
        // Null note parts become empty strings for the gateway. Quantity is passed only when it
        // changes, so a note-only row leaves the quantity cell alone.
        var writes = preview.Rows.Where(row => row.WillChange)
            .Select(row => new WorkbookNoteWrite(row.AssetId, row.SourceRowNumber, row.ExistingNote ?? string.Empty, row.NewNote ?? string.Empty, row.FinalNote ?? string.Empty) { WriteNote = row.NoteWillChange, Quantity = row.QuantityWillChange ? row.FinalQuantity : null })
            .ToArray();
        // The hash is taken over the exact UTF-8 text, so any whitespace or key-order difference
        // in the JSON gives a different hash.
        var profileHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(profileDefinitionJson)));
        // The batch is created before writing so that a failure in any later step can be recorded
        // against it.
        var batchId = await _store.CreateExportBatchAsync(preview.Context, profile, profileHash, Path.GetFileName(targetFullPath), _clock.UtcNow, cancellationToken);
        var outputProduced = false;
        try
        {
            var validation = await _workbook.ExportAsync(sourceFullPath, targetFullPath, profile, writes, cancellationToken);
            // Set only after the gateway returns. If the gateway itself throws, this handler does
            // not delete the target.
            outputProduced = true;
            if (!validation.IsValid) throw new InvalidDataException("EXPORT_VALIDATION_FAILED");
            if (currentProgress)
            {
                if (_finalization is not null) await _finalization.RequireExportAccessAsync(cancellationToken);
                await VerifyCurrentAsync(cycleId, evidence, cancellationToken);
                // The source is inspected again so that a file changed while the export ran is
                // detected after writing.
                var freshSource = await _workbook.InspectSourceAsync(sourceFullPath, profile, cancellationToken);
                if (!string.Equals(freshSource.SourceSha256, preview.SourceSha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("SOURCE_FILE_HASH_MISMATCH");
            }
            else await VerifyApprovalAsync(cycleId, approvalHash, cancellationToken);
            // Set only in approval mode; current-progress exports record no finalization digest.
            if (approvalHash is not null) await _store.RecordFinalizationDigestAsync(batchId, approvalHash, cancellationToken);
            await _store.CompleteExportBatchAsync(batchId, validation.OutputSha256, validation.CanonicalContentSha256, writes, _clock.UtcNow, cancellationToken);
            return new(batchId, targetFullPath, validation.OutputSha256, validation.CanonicalContentSha256, writes.Length, validation);
        }
        catch (Exception exception)
        {
            // Messages that already carry a known code prefix are kept as the failure code;
            // anything else is recorded as EXPORT_VALIDATION_FAILED.
            var code = exception.Message.StartsWith("SOURCE_", StringComparison.Ordinal) || exception.Message.StartsWith("TARGET_", StringComparison.Ordinal)
                || exception.Message.StartsWith("PACKAGE_", StringComparison.Ordinal) || exception.Message.StartsWith("READONLY_", StringComparison.Ordinal)
                || exception.Message.StartsWith("EXPORT_", StringComparison.Ordinal) ? exception.Message : "EXPORT_VALIDATION_FAILED";
            // CancellationToken.None makes sure the failure is still recorded when the operation
            // was cancelled. The finally block runs even if deleting the file throws.
            try { if (outputProduced && File.Exists(targetFullPath)) File.Delete(targetFullPath); }
            finally { await _store.FailExportBatchAsync(batchId, code, _clock.UtcNow, CancellationToken.None); }
            // The original exception is rethrown, not the failure code.
            throw;
        }
    }

    /// <summary>
    /// Skipped when there is no store or no snapshot. Otherwise the unassigned-evidence hash and
    /// every (asset, evidence hash) pair, sorted by asset, must match the current state exactly.
    /// </summary>
    private async Task VerifyCurrentAsync(Guid cycleId, FinalizationReview? expected, CancellationToken cancellationToken)
    {
        if (_finalization is null || expected is null) return;
        var current = await _finalization.ReadAsync(cycleId, cancellationToken);
        if (expected.UnassignedEvidenceHash != current.UnassignedEvidenceHash
            || !expected.Rows.OrderBy(x => x.AssetId).Select(x => (x.AssetId, x.EvidenceHash)).SequenceEqual(current.Rows.OrderBy(x => x.AssetId).Select(x => (x.AssetId, x.EvidenceHash))))
            throw new InvalidDataException("A leltár adatai exportálás közben megváltoztak. Frissítse a listát, majd indítsa újra az exportot.");
    }
    /// <summary>
    /// Calls RequireApprovedAsync again and requires the same hash text as at the start, so any
    /// re-approval or change in between aborts.
    /// </summary>
    private async Task VerifyApprovalAsync(Guid cycleId, string? expected, CancellationToken cancellationToken)
    {
        if (_finalization is null) return;
        var actual = await _finalization.RequireApprovedAsync(cycleId, cancellationToken);
        if (!string.Equals(expected, actual, StringComparison.Ordinal)) throw new InvalidDataException("A leltár adatai közben megváltoztak. Frissítse az áttekintőt és hagyja jóvá az érintett tételeket; a végleges fájl nem készült el.");
    }

    /// <summary>
    /// Examples: original null or whitespace gives the appended text; an original made only of
    /// dots, ellipses or whitespace such as "..." is replaced; "Old" with "New" gives "Old - New".
    /// An empty appended text leaves the original as it is.
    /// </summary>
    public static string? ComposeNote(string? original, string? appended, string separator)
    {
        if (string.IsNullOrEmpty(appended)) return original;
        if (string.IsNullOrWhiteSpace(original))
            return appended;

        return original.All(static character => character is '.' or '…' || char.IsWhiteSpace(character))
            ? appended
            : original + separator + appended;
    }

    /// <summary>
    /// Matches whole segments only: "AB - C" contains "C" but not "A". A multi-segment candidate
    /// such as "B - C" never matches, because each split segment lacks the separator.
    /// </summary>
    public static bool ContainsNoteSegment(string original, string candidate, string separator)
        => original.Split(separator, StringSplitOptions.None).Any(segment => string.Equals(segment, candidate, StringComparison.Ordinal));

    public static void ValidateProfile(MaintainerExportProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        // The clamp keeps the range valid before the count itself is checked below; columns are
        // named from 1 up to the count.
        var allColumns = Enumerable.Range(1, Math.Clamp(profile.ExpectedBusinessColumnCount, 0, 16384)).Select(ReturnProfileFactory.ColumnName).ToArray();
        // Writable columns are ordered quantity first, then note, and the profile's
        // WritableColumns must use exactly this order.
        var allowedWritableColumns = profile.QuantityColumn is null ? new[] { profile.NoteColumn } : new[] { profile.QuantityColumn, profile.NoteColumn };
        // Every other business column must be listed as read-only, in column order.
        var expectedReadOnly = allColumns.Except(allowedWritableColumns, StringComparer.Ordinal).ToArray();
        // Any deviation from an active, export-enabled, copy-and-append profile with the " - "
        // separator and no structural changes is rejected.
        if (string.Equals(profile.Status, "active", StringComparison.OrdinalIgnoreCase) is not true
            || profile.ExportEnabled is not true
            || profile.Version <= 0 || profile.HeaderRowNumber < 1
            || profile.ExpectedBusinessColumnCount is < 2 or > 16384
            || string.IsNullOrWhiteSpace(profile.WorksheetName)
            || profile.SourceBusinessKeyColumns.Count is < 1 or > 2
            || profile.SourceBusinessKeyColumns.Any(c => !allColumns.Contains(c))
            || allowedWritableColumns.Distinct(StringComparer.Ordinal).Count() != allowedWritableColumns.Length
            || allowedWritableColumns.Any(c => !allColumns.Contains(c))
            || string.IsNullOrWhiteSpace(profile.ExpectedNoteHeader)
            || !profile.WritableColumns.SequenceEqual(allowedWritableColumns, StringComparer.Ordinal)
            || !profile.ReadOnlyColumns.SequenceEqual(expectedReadOnly, StringComparer.Ordinal)
            || profile.SourceHashMustMatchImport is not true
            || !string.Equals(profile.OutputMode, "copyOriginalWorkbook", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(profile.ExistingNotePolicy, "preserveAndAppend", StringComparison.OrdinalIgnoreCase)
            || profile.AppendSeparator != " - " || profile.AllowNewWorksheet || profile.AllowColumnInsertion
            || profile.AllowRowInsertion || profile.AllowRowDeletion || profile.AllowFormulaChange || profile.AllowSourceOverwrite)
            throw new InvalidDataException("A visszaadási beállítások csak a Valós mennyiség és a Megjegyzés módosítását engedhetik.");
    }

    /// <summary>
    /// WillChange here concerns the note only: true when there is text to append and no finding on
    /// the row is blocking.
    /// </summary>
    private static MaintainerExportPreviewRow ToPreview(MaintainerExportSourceRow row, string? original, string? appended, string? final, bool duplicate, IReadOnlyList<MaintainerExportFinding> findings)
        => new(row.AssetId, row.SourceRowNumber, row.SourceAssetNumber, row.SourceSubNumber,
            row.InventoryNumber, row.DisplayName, row.DiscrepancyTypes, original, appended, final,
            row.ExpectedQuantity, row.ObservedQuantity, row.UnitOfMeasure, row.LocationSuggestion,
            !string.IsNullOrEmpty(appended) && findings.All(f => !f.Blocking), duplicate, findings);

    public static MaintainerExportFinding? ValidateNoteText(string text, int sourceRowNumber)
    {
        // The limit counts UTF-16 code units, so characters outside the BMP count as two.
        if (text.Length > 32_767) return new("TARGET_NOTE_TOO_LONG", "A Megjegyzés értéke meghaladja az Excel 32 767 karakteres korlátját.", sourceRowNumber, true);
        // Valid surrogate pairs are accepted by checking each half against its neighbour; lone
        // surrogates and other characters not allowed in XML are rejected.
        if (text.Where((character, index) => !XmlConvert.IsXmlChar(character) && !char.IsSurrogatePair(text, index) && !(index > 0 && char.IsSurrogatePair(text, index - 1))).Any()) return new("TARGET_NOTE_CONTAINS_INVALID_XML", "A Megjegyzés érvénytelen XML-karaktert tartalmaz.", sourceRowNumber, true);
        return null;
    }
}
