/*
 * Reads an .xlsx workbook from memory without a spreadsheet library. The package is unzipped into
 * a map from entry name to bytes, the workbook part and its relationships give each sheet's name
 * and part path, and shared strings are decoded once. Sheet then parses one worksheet on demand
 * into an XlsxSheet. XlsxSheet turns that worksheet's rows into cells keyed by row number and
 * column letters, resolving shared and inline strings to plain text. Column letters and numbers
 * convert through the static helpers on XlsxPackage.
 */
using System.IO.Compression;
using System.Xml.Linq;
using Belsarel.Leltar.Application.MaintainerExports;

namespace Belsarel.Leltar.Infrastructure.Xlsx;

/// <summary>
/// Text is already resolved from shared or inline strings; Formula and Style are null when the cell
/// has no formula element or style attribute.
/// </summary>
internal sealed record XlsxCell(XElement Element, string Column, int Row, string Text, string? Formula, uint? Style);

internal sealed class XlsxSheet(string name, string entryName, XDocument document, IReadOnlyList<string> sharedStrings)
{
    public static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    public string Name { get; } = name;

    public string EntryName { get; } = entryName;

    public XDocument Document { get; } = document;

    public IEnumerable<XElement> RowElements => Document.Root!.Element(Main + "sheetData")?.Elements(Main + "row") ?? [];

    public SortedDictionary<int, Dictionary<string, XlsxCell>> ReadRows()
    {
        var rows = new SortedDictionary<int, Dictionary<string, XlsxCell>>();
        var rowNumber = 0;
        foreach (var row in RowElements)
        {
            // A row without a numeric r attribute takes the number after the previous row, so rows
            // stay in sequence when references are left out. A repeated row number replaces the
            // earlier row's cells.
            rowNumber = int.TryParse((string?)row.Attribute("r"), out var number) ? number : rowNumber + 1;
            var cells = rows[rowNumber] = new Dictionary<string, XlsxCell>(StringComparer.Ordinal);
            var columnIndex = 0;
            foreach (var cell in row.Elements(Main + "c"))
            {
                var reference = (string?)cell.Attribute("r");
                // A cell without a reference gets the column name for the index after the previous
                // cell. For example, after a cell at C, columnIndex is 3, so column 4 is asked
                // for.
                var column = reference is null ? ReturnProfileFactory.ColumnName(columnIndex + 1) : XlsxPackage.ColumnOf(reference);
                columnIndex = XlsxPackage.ColumnIndex(column);
                cells[column] = new XlsxCell(cell, column, rowNumber, CellText(cell), (string?)cell.Element(Main + "f"), (uint?)cell.Attribute("s"));
            }
        }
        return rows;
    }

    /// <summary>
    /// Keeps rows below the header that have non-blank text in at least one detection column, which
    /// drops blank or formatting-only rows. Rows come out in ascending row number because the input
    /// is sorted.
    /// </summary>
    public static IEnumerable<KeyValuePair<int, Dictionary<string, XlsxCell>>> DataRows(
        SortedDictionary<int, Dictionary<string, XlsxCell>> rows, int headerRowNumber, IEnumerable<string> detectionColumns) =>
        rows.Where(row => row.Key > headerRowNumber && detectionColumns.Any(column => !string.IsNullOrWhiteSpace(row.Value.GetValueOrDefault(column)?.Text)));

    public IEnumerable<(string FirstColumn, string LastColumn, int FirstRow, int LastRow)> MergedRanges() =>
        (Document.Root!.Element(Main + "mergeCells")?.Elements(Main + "mergeCell") ?? []).Select(merge =>
        {
            // A ref such as B2:D5 splits into its two corner references; a single-cell ref such as
            // A1 has one part, which serves as both corners.
            var parts = ((string)merge.Attribute("ref")!).Split(':');
            var (first, last) = (XlsxPackage.ColumnOf(parts[0]), XlsxPackage.ColumnOf(parts[^1]));
            // Row numbers are the digits after the column letters, so B2:D5 yields (B, D, 2, 5).
            return (first, last, int.Parse(parts[0][first.Length..]), int.Parse(parts[^1][last.Length..]));
        });

    private string CellText(XElement cell)
    {
        var value = (string?)cell.Element(Main + "v");
        // Type s looks the value up in the shared strings and falls back to the raw value when the
        // index is not a number or is out of range. inlineStr reads the rich text. Any other type
        // returns the stored value text, or an empty string when there is none.
        return (string?)cell.Attribute("t") switch
        {
            "s" when int.TryParse(value, out var index) && index < sharedStrings.Count => sharedStrings[index],
            "inlineStr" => XlsxPackage.RichText(cell.Element(Main + "is")),
            _ => value ?? string.Empty
        };
    }
}

internal sealed class XlsxPackage
{
    private static readonly XNamespace Relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace PackageRelationships = "http://schemas.openxmlformats.org/package/2006/relationships";
    /// <summary>
    /// Ceiling on the summed uncompressed lengths of all entries, checked before any entry is read.
    /// </summary>
    private const long MaxUncompressedBytes = 256L * 1024 * 1024;

    private XlsxPackage(Dictionary<string, byte[]> entries, List<(string Name, string EntryName)> sheets, bool uses1904DateSystem, List<string> sharedStrings)
    {
        Entries = entries;
        Sheets = sheets;
        Uses1904DateSystem = uses1904DateSystem;
        SharedStrings = sharedStrings;
    }

    public Dictionary<string, byte[]> Entries { get; }

    public List<(string Name, string EntryName)> Sheets { get; }

    public bool Uses1904DateSystem { get; }

    public List<string> SharedStrings { get; }

    public static XlsxPackage Read(byte[] bytes)
    {
        try
        {
            using var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
            if (archive.Entries.Sum(entry => entry.Length) > MaxUncompressedBytes)
                throw new InvalidDataException("A munkafüzet kibontott mérete meghaladja a 256 MiB-ot.");
            // Directory entries, whose names end in a slash, are skipped. Every other entry is
            // read fully into memory and keyed by its exact, case-sensitive path.
            var entries = archive.Entries.Where(entry => !entry.FullName.EndsWith('/')).ToDictionary(entry => entry.FullName, entry =>
            {
                using var stream = entry.Open();
                var content = new MemoryStream();
                stream.CopyTo(content);
                return content.ToArray();
            }, StringComparer.Ordinal);
            // The workbook part and its relationships part are required; a missing one raises
            // KeyNotFoundException, which the catch below turns into the readable-format error.
            var workbook = Xml(entries["xl/workbook.xml"]).Root!;
            var targets = Xml(entries["xl/_rels/workbook.xml.rels"]).Root!.Elements(PackageRelationships + "Relationship")
                .ToDictionary(relation => (string)relation.Attribute("Id")!, relation => (string)relation.Attribute("Target")!);
            // Each sheet's relationship id is resolved through the workbook relationships to a
            // part path, keeping the workbook's sheet order.
            var sheets = workbook.Element(XlsxSheet.Main + "sheets")!.Elements(XlsxSheet.Main + "sheet")
                .Select(sheet => ((string)sheet.Attribute("name")!, EntryName(targets[(string)sheet.Attribute(Relationships + "id")!]))).ToList();
            // The date1904 flag accepts the spellings 1 and true; if the attribute is absent, the
            // flag is false.
            var date1904 = (string?)workbook.Element(XlsxSheet.Main + "workbookPr")?.Attribute("date1904") is "1" or "true";
            var sharedStrings = entries.TryGetValue("xl/sharedStrings.xml", out var shared)
                ? Xml(shared).Root!.Elements(XlsxSheet.Main + "si").Select(RichText).ToList()
                : [];
            return new XlsxPackage(entries, sheets, date1904, sharedStrings);
        }
        catch (Exception exception) when (exception is InvalidDataException or KeyNotFoundException or NullReferenceException or System.Xml.XmlException)
        {
            // Only format-related exceptions are wrapped, and the original is kept as the inner
            // exception; any other failure propagates unchanged.
            throw new InvalidDataException("A fájl nem olvasható Excel-munkafüzetként (.xlsx). Mentse el újra Excel-munkafüzet formátumban.", exception);
        }
    }

    public XlsxSheet? Sheet(string? name)
    {
        var match = Sheets.FirstOrDefault(sheet => sheet.Name == name);
        // A default tuple has a null EntryName, which signals that no sheet has that name. The
        // sheet XML is parsed again on each call.
        return match.EntryName is null ? null : new XlsxSheet(match.Name, match.EntryName, Xml(Entries[match.EntryName]), SharedStrings);
    }

    public static XDocument Xml(byte[] bytes) => XDocument.Load(new MemoryStream(bytes), LoadOptions.PreserveWhitespace);

    /// <summary>
    /// Joins every text run except those under rPh elements, so runs Ab and c give Abc.
    /// </summary>
    public static string RichText(XElement? element) =>
        string.Concat(element?.Descendants(XlsxSheet.Main + "t").Where(text => text.Parent?.Name != XlsxSheet.Main + "rPh").Select(text => text.Value) ?? []);

    /// <summary>
    /// Takes the leading letters of a reference, so C12 gives C.
    /// </summary>
    public static string ColumnOf(string reference) => new(reference.TakeWhile(char.IsLetter).ToArray());

    /// <summary>
    /// Counts in base 26 with no zero digit, so AB gives 1 × 26 + 2 = 28; the letters must be upper
    /// case.
    /// </summary>
    public static int ColumnIndex(string column) => column.Aggregate(0, (index, letter) => index * 26 + letter - 'A' + 1);

    /// <summary>
    /// An absolute target drops its leading slash, and a relative one resolves under xl, so
    /// worksheets/sheet1.xml becomes xl/worksheets/sheet1.xml.
    /// </summary>
    private static string EntryName(string target) => target.StartsWith('/') ? target[1..] : "xl/" + target;
}
