/*
 * Checks ImportProfileService's profile and snapshot validation against in-memory worksheet
 * snapshots, so no file is read. Each test starts from the TestProfiles profile and may change one
 * mapping or rule with a record `with` expression. It then asserts on issue codes and severities
 * and on the two flags IsStructurallyValid and IsApprovedForImport. All tests share one service
 * instance, created with a null constructor argument.
 */
using Belsarel.Leltar.Application.ImportProfiles;
using Belsarel.Leltar.Domain.ImportProfiles;

namespace Belsarel.Leltar.Tests;

public sealed class ImportProfileRulesTests
{
    private static readonly ImportProfileService Service = new(null!);

    /// <summary>
    /// Builds a snapshot whose header row maps column letters A, B, C… to the given header texts in
    /// order. It adds one data row per asset number, starting at worksheet row 2, so "100" and
    /// "101" become rows 2 and 3. Every row holds area K1, the asset number in B and its zero-based
    /// index in C. The same formulaCells value is given to every row.
    /// </summary>
    private static WorkbookSheetSnapshot Snapshot(string[] headers, int formulaCells, params string[] assetNumbers) => new(
        "leltar.xlsx", "AA", "AA", true, "Leltár", 1,
        headers.Select((text, index) => (Column: ((char)('A' + index)).ToString(), text)).ToDictionary(x => x.Column, x => x.text),
        assetNumbers.Select((number, index) => new WorkbookRowSnapshot((uint)index + 2,
            new Dictionary<string, string> { ["A"] = "K1", ["B"] = number, ["C"] = index.ToString(), ["D"] = "Szék", ["E"] = "1" }, formulaCells)).ToArray(),
        headers.Length, 0);

    [Fact]
    public void A_matching_snapshot_is_approved_for_import()
    {
        // The headers match the profile exactly and both asset numbers differ, so nothing stops
        // approval. DataRowCount counts only the two data rows, not the header.
        var result = Service.ValidateSnapshot(TestProfiles.Import(), Snapshot(TestProfiles.HeaderRow, 0, "100", "101"));

        Assert.True(result.IsStructurallyValid);
        Assert.True(result.IsApprovedForImport);
        Assert.Equal(2, result.DataRowCount);
    }

    [Fact]
    public void Rules_report_decisions_duplicates_headers_and_formulas()
    {
        var profile = TestProfiles.Import();
        // Only the first mapping is marked RequiresDecision and the rest are kept, so any decision
        // issue comes from that one mapping.
        var undecided = profile with { Mappings = [profile.Mappings[0] with { DecisionStatus = MappingDecisionStatus.RequiresDecision }, .. profile.Mappings.Skip(1)] };
        Assert.Contains(Service.ValidateProfile(undecided), issue => issue.Code == "MAPPING_REQUIRES_DECISION" && issue.Severity == ImportProfileIssueSeverity.Decision);
        var pending = Service.ValidateSnapshot(undecided, Snapshot(TestProfiles.HeaderRow, 0, "100"));
        // An undecided mapping is a Decision-severity issue. The snapshot stays structurally valid
        // but is not approved for import.
        Assert.True(pending.IsStructurallyValid);
        Assert.False(pending.IsApprovedForImport);

        // With duplicatePolicy "error" on the asset-number mapping (column B), two rows that both
        // hold "100" raise an Error-severity duplicate issue.
        var error = Service.ValidateSnapshot(TestProfiles.Import("error"), Snapshot(TestProfiles.HeaderRow, 0, "100", "100"));
        Assert.Contains(error.Issues, issue => issue.Code == "DUPLICATE_VALUES_ERROR" && issue.Severity == ImportProfileIssueSeverity.Error);
        var errorProfile = TestProfiles.Import("error");
        // Adds "-" as an empty-value marker on the second mapping (column B). Rows holding the
        // marker are then not treated as duplicates, even though both hold "-".
        var marked = errorProfile with { Mappings = [errorProfile.Mappings[0], errorProfile.Mappings[1] with { EmptyValueMarkers = ["-"] }, .. errorProfile.Mappings.Skip(2)] };
        Assert.DoesNotContain(Service.ValidateSnapshot(marked, Snapshot(TestProfiles.HeaderRow, 0, "-", "-")).Issues, issue => issue.Code == "DUPLICATE_VALUES_ERROR");
        // Policy "blocking" reports the same duplicate at Blocking severity, which, unlike Error,
        // makes the snapshot structurally invalid.
        var blocking = Service.ValidateSnapshot(TestProfiles.Import("blocking"), Snapshot(TestProfiles.HeaderRow, 0, "100", "100"));
        Assert.Contains(blocking.Issues, issue => issue.Code == "DUPLICATE_VALUES_BLOCKING" && issue.Severity == ImportProfileIssueSeverity.Blocking);
        Assert.False(blocking.IsStructurallyValid);

        // The shared header array is copied before the fourth header is changed, so HeaderRow
        // stays intact for other tests. The mismatch is reported against column D.
        var headers = TestProfiles.HeaderRow.ToArray();
        headers[3] = "Név";
        Assert.Contains(Service.ValidateSnapshot(TestProfiles.Import(), Snapshot(headers, 0, "100")).Issues, issue => issue.Code == "HEADER_TEXT_MISMATCH" && issue.ColumnReference == "D");
        // Replaces all validation rules with a single SINGLE_SOURCE_COMPANY rule on
        // SourceCompanyRaw, a field the profile has no mapping for. The rule's code is still
        // expected among the issues.
        var companyRule = TestProfiles.Import() with { ValidationRules = [new() { Code = "SINGLE_SOURCE_COMPANY", Severity = ImportValidationSeverity.Error, TargetFields = ["SourceCompanyRaw"] }] };
        Assert.Contains(Service.ValidateSnapshot(companyRule, Snapshot(TestProfiles.HeaderRow, 0, "100")).Issues, issue => issue.Code == "SINGLE_SOURCE_COMPANY");
        // A formula count of 1 on the row yields FORMULA_CELL_FOUND and makes the snapshot
        // structurally invalid.
        var formula = Service.ValidateSnapshot(TestProfiles.Import(), Snapshot(TestProfiles.HeaderRow, 1, "100"));
        Assert.Contains(formula.Issues, issue => issue.Code == "FORMULA_CELL_FOUND");
        Assert.False(formula.IsStructurallyValid);
    }
}
