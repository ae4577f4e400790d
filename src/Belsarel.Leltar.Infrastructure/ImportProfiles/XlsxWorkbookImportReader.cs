/*
 * Reads a workbook from disk into a snapshot for an import profile: the profile's worksheet or
 * else the first sheet, non-blank header texts, each data row's mapped values with raw cell
 * details, a count of merged ranges touching mapped columns, and SHA-256 hashes taken before and
 * after parsing.
 */
using System.Security.Cryptography;
using Belsarel.Leltar.Application.ImportProfiles;
using Belsarel.Leltar.Domain.ImportProfiles;
using Belsarel.Leltar.Infrastructure.Xlsx;

namespace Belsarel.Leltar.Infrastructure.ImportProfiles;

public sealed class XlsxWorkbookImportReader : IWorkbookImportReader
{
    public async Task<WorkbookSheetSnapshot> ReadAsync(string workbookPath, ImportProfile profile, CancellationToken cancellationToken = default)
    {
        var bytes = await File.ReadAllBytesAsync(workbookPath, cancellationToken);
        var package = XlsxPackage.Read(bytes);
        // Falls back to the first sheet when the profile's worksheet name is not found, and throws
        // only when neither lookup yields a sheet.
        var sheet = package.Sheet(profile.WorksheetName) ?? package.Sheet(package.Sheets.FirstOrDefault().Name)
            ?? throw new InvalidDataException("A munkafüzet nem tartalmaz munkalapot.");
        var rows = sheet.ReadRows();
        var headers = (rows.GetValueOrDefault(profile.HeaderRowNumber) ?? [])
            .Where(cell => !string.IsNullOrWhiteSpace(cell.Value.Text))
            .ToDictionary(cell => cell.Key, cell => cell.Value.Text, StringComparer.Ordinal);
        var mapped = profile.Mappings.Select(mapping => mapping.ColumnReference).ToHashSet(StringComparer.Ordinal);
        var dataRows = XlsxSheet.DataRows(rows, profile.HeaderRowNumber, profile.RowDetectionColumns).Select(row =>
            {
                var cells = row.Value.Values.Where(cell => mapped.Contains(cell.Column)).ToList();
                // Values hold every mapped column, with empty text for a missing cell, while the
                // formula count and raw snapshots cover only cells present; the raw type defaults
                // to 'n', SpreadsheetML's implicit numeric type, and the cached value is kept only
                // for formula cells.
                return new WorkbookRowSnapshot((uint)row.Key,
                    mapped.ToDictionary(column => column, column => row.Value.GetValueOrDefault(column)?.Text ?? string.Empty, StringComparer.Ordinal),
                    cells.Count(cell => cell.Formula is not null),
                    cells.ToDictionary(cell => cell.Column, cell => new WorkbookRawCellSnapshot(
                        (string?)cell.Element.Attribute("r") ?? cell.Column + cell.Row, (string?)cell.Element.Element(XlsxSheet.Main + "v") ?? cell.Text, cell.Text,
                        (string?)cell.Element.Attribute("t") ?? "n", cell.Style, cell.Formula ?? string.Empty,
                        cell.Formula is null ? string.Empty : (string?)cell.Element.Element(XlsxSheet.Main + "v") ?? string.Empty), StringComparer.Ordinal));
            }).ToList();
        var mappedIndexes = mapped.Select(XlsxPackage.ColumnIndex).ToList();
        // A merge counts when it ends at or below the header row and its column span covers a
        // mapped column, e.g. B1:D3 with header row 2 and mapped column C counts.
        var merges = sheet.MergedRanges().Count(range => range.LastRow >= profile.HeaderRowNumber
            && mappedIndexes.Any(index => index >= XlsxPackage.ColumnIndex(range.FirstColumn) && index <= XlsxPackage.ColumnIndex(range.LastColumn)));
        var before = Convert.ToHexString(SHA256.HashData(bytes));
        // Reads the file a second time so the snapshot can report whether the bytes on disk still
        // equal those that were parsed.
        var after = Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(workbookPath, cancellationToken)));
        return new WorkbookSheetSnapshot(Path.GetFileName(workbookPath), before, after, before == after, sheet.Name, profile.HeaderRowNumber,
            headers, dataRows, headers.Count, merges, package.Uses1904DateSystem, bytes.LongLength);
    }
}
