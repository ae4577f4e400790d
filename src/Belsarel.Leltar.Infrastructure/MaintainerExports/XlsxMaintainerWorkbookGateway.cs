/*
 * Edits maintainer workbooks at the XML level. InspectSourceAsync checks the profile's worksheet
 * and headers and collects each data row's business keys, note and quantity. ExportAsync writes
 * saved notes and quantities into a copy of the source package via SetCell, then runs
 * ValidateAsync, which compares source and target entry by entry and cell by cell, counts
 * unexpected differences and computes file and content hashes.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Belsarel.Leltar.Application.MaintainerExports;
using Belsarel.Leltar.Domain.MaintainerExports;
using Belsarel.Leltar.Infrastructure.Xlsx;

namespace Belsarel.Leltar.Infrastructure.MaintainerExports;

public sealed class XlsxMaintainerWorkbookGateway : IMaintainerWorkbookGateway
{
    public async Task<WorkbookSourceInspection> InspectSourceAsync(string sourcePath, MaintainerExportProfile profile, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var bytes = await File.ReadAllBytesAsync(sourcePath, cancellationToken);
        var sheet = XlsxPackage.Read(bytes).Sheet(profile.WorksheetName);
        var findings = new List<MaintainerExportFinding>();
        var rows = new Dictionary<int, WorkbookSourceRow>();
        // A missing worksheet becomes a finding instead of an exception, so the result still
        // carries the file hash with zero rows.
        if (sheet is null)
            findings.Add(new("SOURCE_WORKSHEET_MISSING", $"A(z) '{profile.WorksheetName}' munkalap hiányzik a munkafüzetből."));
        else
        {
            var sheetRows = sheet.ReadRows();
            var header = sheetRows.GetValueOrDefault(profile.HeaderRowNumber) ?? [];
            // Each configured header plus the note header is compared after trimming,
            // case-sensitively; a difference becomes a finding but does not stop row collection.
            foreach (var (column, expected) in profile.Headers.Append(new(profile.NoteColumn, profile.ExpectedNoteHeader)))
                if (!string.Equals(Text(header, column).Trim(), expected.Trim(), StringComparison.Ordinal))
                    findings.Add(new("SOURCE_HEADER_MISMATCH", $"A(z) {column} oszlop fejléce eltér. Elvárt: '{expected}', tényleges: '{Text(header, column)}'.", profile.HeaderRowNumber));
            var keys = profile.SourceBusinessKeyColumns;
            // Assumes at least one business key column: the first is always read, the second only
            // when configured; formula flags tell whether the note or quantity cell holds a
            // formula.
            foreach (var (number, cells) in XlsxSheet.DataRows(sheetRows, profile.HeaderRowNumber, profile.RowDetectionColumns))
                rows[number] = new WorkbookSourceRow(number, Text(cells, keys[0]), keys.Count > 1 ? Text(cells, keys[1]) : string.Empty,
                    Text(cells, profile.NoteColumn), cells.GetValueOrDefault(profile.NoteColumn)?.Formula is not null)
                {
                    OriginalQuantity = Text(cells, profile.QuantityColumn),
                    QuantityHasFormula = cells.GetValueOrDefault(profile.QuantityColumn)?.Formula is not null
                };
        }
        // Counts rows with a non-empty original note; the timestamp is the file's last write time
        // in UTC.
        return new(Convert.ToHexString(SHA256.HashData(bytes)), new DateTimeOffset(File.GetLastWriteTimeUtc(sourcePath)), rows.Count,
            rows.Values.Count(row => !string.IsNullOrEmpty(row.OriginalNote)), rows, findings, watch.Elapsed);
    }

    public async Task<WorkbookExportValidation> ExportAsync(string sourcePath, string targetPath, MaintainerExportProfile profile, IReadOnlyList<WorkbookNoteWrite> writes, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var package = XlsxPackage.Read(await File.ReadAllBytesAsync(sourcePath, cancellationToken));
        var sheet = package.Sheet(profile.WorksheetName) ?? throw new InvalidDataException("SOURCE_WORKSHEET_MISSING");
        var rows = sheet.ReadRows();
        foreach (var write in writes)
        {
            // Each written row must exist and have at least one cell, since the row element is
            // reached through its first cell's parent.
            var row = rows[write.SourceRowNumber].Values.First().Element.Parent!;
            // Notes go in as inline strings and quantities as raw numeric values; a write may set
            // either, both or neither.
            if (write.WriteNote) SetCell(row, profile.NoteColumn + write.SourceRowNumber, write.FinalNote, null);
            if (write.Quantity is not null) SetCell(row, profile.QuantityColumn + write.SourceRowNumber, null, write.Quantity);
        }
        var sheetBytes = new MemoryStream();
        using (var writer = XmlWriter.Create(sheetBytes, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            sheet.Document.Save(writer);
        // CreateNew fails instead of overwriting an existing target; every entry is copied byte
        // for byte except the edited worksheet.
        await using (var target = new FileStream(targetPath, FileMode.CreateNew))
        using (var archive = new ZipArchive(target, ZipArchiveMode.Create))
            foreach (var (name, content) in package.Entries)
            {
                await using var stream = archive.CreateEntry(name).Open();
                await stream.WriteAsync(name == sheet.EntryName ? sheetBytes.ToArray() : content, cancellationToken);
            }
        var exportDuration = watch.Elapsed;
        // ValidateAsync reports zero export duration, so the time measured up to here replaces it.
        return await ValidateAsync(sourcePath, targetPath, profile, writes, cancellationToken) with { ExportDuration = exportDuration };
    }

    public async Task<WorkbookExportValidation> ValidateAsync(string sourcePath, string targetPath, MaintainerExportProfile profile, IReadOnlyList<WorkbookNoteWrite> writes, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var targetBytes = await File.ReadAllBytesAsync(targetPath, cancellationToken);
        var source = XlsxPackage.Read(await File.ReadAllBytesAsync(sourcePath, cancellationToken));
        var target = XlsxPackage.Read(targetBytes);
        var sourceSheet = source.Sheet(profile.WorksheetName) ?? throw new InvalidDataException("SOURCE_WORKSHEET_MISSING");
        var targetSheet = target.Sheet(profile.WorksheetName);
        // Lists entries added, removed or with differing bytes, leaving out the worksheet when
        // both packages use the same entry name, since its cells are checked separately.
        var changedEntries = source.Entries.Keys.Union(target.Entries.Keys)
            .Where(name => name != sourceSheet.EntryName || targetSheet?.EntryName != name)
            .Where(name => !(source.Entries.TryGetValue(name, out var before) && target.Entries.TryGetValue(name, out var after) && before.AsSpan().SequenceEqual(after)))
            .ToList();
        var sourceRows = sourceSheet.ReadRows();
        var targetRows = targetSheet?.ReadRows() ?? [];
        // Changed entries plus rows present on one side only, e.g. one changed entry and one
        // dropped row give 2.
        var structure = changedEntries.Count + sourceRows.Keys.Union(targetRows.Keys).Count(row => !sourceRows.ContainsKey(row) || !targetRows.ContainsKey(row));
        var expected = new Dictionary<(string Column, int Row), string>();
        foreach (var write in writes)
        {
            if (write.WriteNote) expected[(profile.NoteColumn, write.SourceRowNumber)] = write.FinalNote;
            if (write.Quantity is not null) expected[(profile.QuantityColumn, write.SourceRowNumber)] = write.Quantity;
        }
        // For rows on both sides, counts cells outside the expected writes whose text, formula or
        // style differ, a missing cell counting as empty with no formula or style; e.g. B7 going
        // from '3' to '4' without a write counts 1.
        var readOnly = sourceRows.Keys.Intersect(targetRows.Keys).Sum(row => sourceRows[row].Keys.Union(targetRows[row].Keys).Count(column =>
        {
            var (before, after) = (sourceRows[row].GetValueOrDefault(column), targetRows[row].GetValueOrDefault(column));
            return !expected.ContainsKey((column, row)) && (before?.Text ?? "", before?.Formula, before?.Style) != (after?.Text ?? "", after?.Formula, after?.Style);
        }));
        // Counts expected cells that are missing, hold other text, carry a formula or lost the
        // source cell's style.
        var written = expected.Count(write =>
        {
            var after = targetRows.GetValueOrDefault(write.Key.Row)?.GetValueOrDefault(write.Key.Column);
            return after is null || after.Text != write.Value || after.Formula is not null
                || after.Style != sourceRows.GetValueOrDefault(write.Key.Row)?.GetValueOrDefault(write.Key.Column)?.Style;
        });
        var findings = new List<MaintainerExportFinding>();
        if (structure > 0) findings.Add(new("PACKAGE_STRUCTURE_CHANGED", $"A kimeneti munkafüzet szerkezete {structure} helyen eltér a forrástól."));
        if (readOnly > 0) findings.Add(new("READONLY_CELL_CHANGED", $"{readOnly} csak olvasható cella módosult a kimeneti munkafüzetben."));
        if (written > 0) findings.Add(new("TARGET_CELL_MISMATCH", $"{written} írt cella nem a mentett értéket tartalmazza."));
        // Each target cell becomes reference, text and formula separated by U+001F, one per line,
        // columns in index order within a row, so the content hash depends only on those parts.
        var canonical = new StringBuilder();
        foreach (var (row, cells) in targetRows)
            foreach (var cell in cells.Values.OrderBy(cell => XlsxPackage.ColumnIndex(cell.Column)))
                canonical.Append(cell.Column).Append(row).Append('\u001F').Append(cell.Text).Append('\u001F').Append(cell.Formula).Append('\n');
        return new(findings.Count == 0, Convert.ToHexString(SHA256.HashData(targetBytes)), Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonical.ToString()))),
            readOnly, written, structure, changedEntries, findings, TimeSpan.Zero, watch.Elapsed);
    }

    private static string Text(Dictionary<string, XlsxCell> cells, string column) => cells.GetValueOrDefault(column)?.Text ?? string.Empty;

    private static void SetCell(XElement row, string reference, string? text, string? number)
    {
        var column = XlsxPackage.ColumnOf(reference);
        var cell = row.Elements(XlsxSheet.Main + "c").FirstOrDefault(cell => (string?)cell.Attribute("r") == reference);
        if (cell is null)
        {
            cell = new XElement(XlsxSheet.Main + "c", new XAttribute("r", reference));
            // A new cell goes before the first cell with a higher column index, keeping column
            // order; e.g. F12 in a row holding A12, C12 and H12 lands before H12, or at the end
            // when none is higher.
            var next = row.Elements(XlsxSheet.Main + "c").FirstOrDefault(other =>
                XlsxPackage.ColumnIndex(XlsxPackage.ColumnOf((string?)other.Attribute("r") ?? "")) > XlsxPackage.ColumnIndex(column));
            if (next is null) row.Add(cell);
            else next.AddBeforeSelf(cell);
            // Drops the row's optional spans hint, which may no longer cover the added cell.
            row.Attribute("spans")?.Remove();
        }
        // Clears any old value, formula or inline text but keeps the style attribute; t becomes
        // inlineStr for text and is removed for numbers.
        cell.Elements().Remove();
        cell.SetAttributeValue("t", text is null ? null : "inlineStr");
        // xml:space=preserve keeps leading and trailing spaces of the note text.
        cell.Add(text is null
            ? new XElement(XlsxSheet.Main + "v", number)
            : new XElement(XlsxSheet.Main + "is", new XElement(XlsxSheet.Main + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text)));
    }
}
