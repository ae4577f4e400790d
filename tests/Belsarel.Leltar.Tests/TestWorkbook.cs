/*
 * Writes a minimal .xlsx package to a new temp file and returns its path, so tests can read and
 * export real workbooks. The rows become one worksheet. Null cells are left out and strings
 * starting with "=" become formula cells. Other strings go to the shared string table, and any
 * other value is written as an invariant-culture number. The other parts are fixed XML for content
 * types, relationships, the workbook and shared strings, with an optional single merged range.
 */
using System.Globalization;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace Belsarel.Leltar.Tests;

public static class TestWorkbook
{
    public static string Write(string sheetName, object?[][] rows, string? mergedRange = null)
    {
        var path = Path.Combine(Path.GetTempPath(), $"leltar-test-{Guid.NewGuid():N}.xlsx");
        var shared = new List<string>();
        var sheetData = new StringBuilder();
        for (var row = 0; row < rows.Length; row++)
        {
            sheetData.Append($"<row r=\"{row + 1}\">");
            for (var column = 0; column < rows[row].Length; column++)
            {
                // Column letters come from 'A' + index, so the first cell of the second row is A2.
                var reference = $"{(char)('A' + column)}{row + 1}";
                sheetData.Append(rows[row][column] switch
                {
                    null => "",
                    string text when text.StartsWith('=') => $"<c r=\"{reference}\"><f>{SecurityElement.Escape(text[1..])}</f><v>0</v></c>",
                    string text => $"<c r=\"{reference}\" t=\"s\"><v>{shared.Count}</v></c>",
                    var number => $"<c r=\"{reference}\"><v>{Convert.ToString(number, CultureInfo.InvariantCulture)}</v></c>"
                });
                // This condition matches the plain-string case of the switch, which keeps each
                // written index aligned with its entry.
                if (rows[row][column] is string value && !value.StartsWith('=')) shared.Add(value);
            }
            sheetData.Append("</row>");
        }
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        // mergedRange is placed as given into a single mergeCell element.
        var merge = mergedRange is null ? "" : $"<mergeCells count=\"1\"><mergeCell ref=\"{mergedRange}\"/></mergeCells>";
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        // Each part is written as UTF-8 without a byte order mark, after the XML declaration.
        // Disposing the writer closes the entry.
        void Entry(string name, string xml)
        {
            using var writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false));
            writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }
        Entry("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/><Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\"/></Types>");
        Entry("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        // The sheet name is XML-escaped, and rId1 links it to sheet1.xml through the workbook
        // relationships.
        Entry("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"{SecurityElement.Escape(sheetName)}\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
        Entry("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings\" Target=\"sharedStrings.xml\"/></Relationships>");
        Entry("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData>{sheetData}</sheetData>{merge}</worksheet>");
        // count and uniqueCount both equal the number of strings written, because no strings are
        // merged.
        Entry("xl/sharedStrings.xml", $"<sst xmlns=\"{main}\" count=\"{shared.Count}\" uniqueCount=\"{shared.Count}\">{string.Concat(shared.Select(text => $"<si><t xml:space=\"preserve\">{SecurityElement.Escape(text)}</t></si>"))}</sst>");
        return path;
    }
}
