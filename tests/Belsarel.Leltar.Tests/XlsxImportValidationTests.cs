/*
 * Checks that workbook validation accepts a well-formed sheet and reports each structural fault by
 * its issue code. Each case builds rows in memory, writes them to a real workbook with
 * TestWorkbook.Write, and validates that file against the TestProfiles import profile using one
 * shared service.
 */
using Belsarel.Leltar.Application.ImportProfiles;
using Belsarel.Leltar.Infrastructure.ImportProfiles;

namespace Belsarel.Leltar.Tests;

public sealed class XlsxImportValidationTests
{
    private static readonly ImportProfileService Service = new(new XlsxWorkbookImportReader());

    /// <summary>
    /// The rows are a header, two data rows and a closing total row. Passing assetNumber "100" with
    /// sub-number "0" repeats the first data row's key.
    /// </summary>
    private static object?[][] Rows(string assetNumber = "101", string subNumber = "0", object? quantity = null, string[]? header = null) =>
    [
        header ?? TestProfiles.HeaderRow,
        ["K1", "100", "0", "Szék", 2, null, "régi"],
        ["K1", assetNumber, subNumber, "Asztal", quantity ?? 1.5, null, null],
        ["Összesen", null, null, null, null, null, null]
    ];

    private static Task<ImportProfileValidationResult> ValidateAsync(object?[][] rows, string sheet = "Leltár", string? merged = null) =>
        Service.ValidateAsync(TestProfiles.Import(), TestWorkbook.Write(sheet, rows, merged));

    [Fact]
    public async Task A_matching_workbook_is_valid_and_counts_its_data_rows()
    {
        var result = await ValidateAsync(Rows());

        Assert.True(result.IsStructurallyValid, string.Join("; ", result.Issues.Select(issue => issue.Code)));
        Assert.True(result.SourceUnchanged);
        // The count is 2, so the closing total row is not counted as data.
        Assert.Equal(2, result.DataRowCount);
        // Only the first data row has a note ("régi"), so that column counts one non-empty cell.
        Assert.Equal(1, result.Columns.Single(column => column.TargetField == "SourceNoteRaw").NonEmptyCount);
    }

    [Fact]
    public async Task Workbook_faults_are_reported()
    {
        var header = TestProfiles.HeaderRow.ToArray();
        header[1] = "Leltári szám";
        Assert.Contains((await ValidateAsync(Rows(header: header))).Issues, issue => issue.Code == "HEADER_TEXT_MISMATCH" && issue.ColumnReference == "B");
        Assert.Contains((await ValidateAsync(Rows(quantity: "=E2*2"))).Issues, issue => issue.Code == "FORMULA_CELL_FOUND");
        // Row 3 is the second data row, so C3:D3 merges its sub-number and name cells.
        Assert.Contains((await ValidateAsync(Rows(), merged: "C3:D3")).Issues, issue => issue.Code == "MERGED_CELLS_IN_MAPPED_RANGE");
        Assert.Contains((await ValidateAsync(Rows("100"))).Issues, issue => issue.Code == "DUPLICATE_BUSINESS_KEY");
        var wrongSheet = await ValidateAsync(Rows(), sheet: "Munka1");
        Assert.Contains(wrongSheet.Issues, issue => issue.Code == "WORKSHEET_MISMATCH" && issue.Message.Contains("Munka1"));

        // A semicolon text file is not a workbook package, so validation throws instead of
        // returning issues.
        var notWorkbook = Path.GetTempFileName();
        File.WriteAllText(notWorkbook, "Eszközszám;Alszám");
        await Assert.ThrowsAsync<InvalidDataException>(() => Service.ValidateAsync(TestProfiles.Import(), notWorkbook));
    }
}
