/*
 * Checks an Excel import profile first on its own and then against a snapshot of the actual
 * worksheet, collecting graded issues into one result instead of stopping at the first problem.
 * ValidateAsync runs the profile-only checks and, if any of them is an Error, returns an empty
 * result without touching the workbook. Otherwise it has the injected reader produce a snapshot
 * and hands it, together with the profile issues, to ValidateSnapshot. That method compares
 * headers, builds one preview per mapping, applies the row-level rules and derives the two result
 * flags from the severities gathered in a single shared issue list.
 */
using System.Globalization;
using Belsarel.Leltar.Domain.ImportProfiles;

namespace Belsarel.Leltar.Application.ImportProfiles;

public sealed class ImportProfileService
{
    /// <summary>
    /// Second parsing culture: decimals and dates are tried with the invariant culture first and
    /// with this one only if that fails.
    /// </summary>
    private static readonly CultureInfo HungarianCulture = CultureInfo.GetCultureInfo("hu-HU");
    /// <summary>
    /// Used only by ValidateAsync; ValidateSnapshot works on a snapshot the caller already has.
    /// </summary>
    private readonly IWorkbookImportReader _workbookReader;

    public ImportProfileService(IWorkbookImportReader workbookReader)
    {
        _workbookReader = workbookReader;
    }

    /// <summary>
    /// Only Error severity stops the workbook from being read. Decision issues such as an inactive
    /// profile still let the sheet be checked, so the caller sees its real state.
    /// </summary>
    public async Task<ImportProfileValidationResult> ValidateAsync(ImportProfile profile, string workbookPath, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentException.ThrowIfNullOrWhiteSpace(workbookPath);
        var profileIssues = ValidateProfile(profile);
        if (profileIssues.Any(issue => issue.Severity == ImportProfileIssueSeverity.Error))
        {
            return EmptyResult(profile, workbookPath, profileIssues);
        }

        // The profile issues are passed on so ValidateSnapshot reuses them instead of validating
        // the profile a second time.
        var snapshot = await _workbookReader.ReadAsync(workbookPath, profile, cancellationToken);
        return ValidateSnapshot(profile, snapshot, profileIssues);
    }

    /// <summary>
    /// Every check runs and adds its own issue, so one call reports all problems at once. The only
    /// exception is a missing mapping list, because the later checks iterate it.
    /// </summary>
    public IReadOnlyList<ImportProfileIssue> ValidateProfile(ImportProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        var issues = new List<ImportProfileIssue>();
        if (string.IsNullOrWhiteSpace(profile.ProfileId)) issues.Add(Error("PROFILE_ID_REQUIRED", "A profilazonosító kötelező."));
        if (profile.Version < 1) issues.Add(Error("PROFILE_VERSION_INVALID", "A profilverziónak pozitív egésznek kell lennie."));
        if (string.IsNullOrWhiteSpace(profile.DisplayName)) issues.Add(Error("PROFILE_NAME_REQUIRED", "A profil megjelenítési neve kötelező."));
        if (string.IsNullOrWhiteSpace(profile.MaintainerScope)) issues.Add(Error("MAINTAINER_SCOPE_REQUIRED", "A fenntartói hatókör kötelező."));
        if (string.IsNullOrWhiteSpace(profile.WorksheetName)) issues.Add(Error("WORKSHEET_REQUIRED", "A munkalap neve kötelező."));
        if (profile.HeaderRowNumber < 1) issues.Add(Error("HEADER_ROW_INVALID", "A fejlécsor sorszámának legalább 1-nek kell lennie."));
        if (profile.ExpectedColumnCount < 1) issues.Add(Error("EXPECTED_COLUMN_COUNT_INVALID", "Az elvárt oszlopszámnak pozitívnak kell lennie."));
        // Early return: with no mappings, the caller gets only the field checks above plus this
        // error.
        if (profile.Mappings is null || profile.Mappings.Count == 0)
        {
            issues.Add(Error("MAPPINGS_REQUIRED", "Legalább egy oszlopleképezés kötelező."));
            return issues;
        }
        if (profile.RowDetectionColumns.Count == 0) issues.Add(Error("ROW_DETECTION_COLUMNS_REQUIRED", "Legalább egy tételsor-felismerő oszlop kötelező."));
        else ValidateColumnList(profile, profile.RowDetectionColumns, "ROW_DETECTION", issues);
        if (profile.BusinessKeyColumns.Count == 0) issues.Add(Error("BUSINESS_KEY_REQUIRED", "Legalább egy üzleti kulcsoszlop kötelező."));
        else ValidateColumnList(profile, profile.BusinessKeyColumns, "BUSINESS_KEY", issues);
        // Codes are compared case-insensitively and blank codes are left to the loop below. "A"
        // and "a" together yield one DUPLICATE_VALIDATION_RULE, however many groups collide.
        if (profile.ValidationRules.Where(rule => !string.IsNullOrWhiteSpace(rule.Code)).GroupBy(rule => rule.Code, StringComparer.OrdinalIgnoreCase).Any(group => group.Count() > 1))
            issues.Add(Error("DUPLICATE_VALIDATION_RULE", "A validációs szabályok kódjai nem egyediek."));
        foreach (var rule in profile.ValidationRules)
        {
            if (string.IsNullOrWhiteSpace(rule.Code)) issues.Add(Error("VALIDATION_RULE_CODE_REQUIRED", "A validációs szabály kódja kötelező."));
            if (rule.TargetFields.Count == 0) issues.Add(Error("VALIDATION_RULE_TARGET_REQUIRED", $"A(z) '{rule.Code}' szabályhoz legalább egy célmező szükséges."));
        }
        foreach (var mapping in profile.Mappings)
        {
            if (string.IsNullOrWhiteSpace(mapping.TargetField)) issues.Add(Error("TARGET_FIELD_REQUIRED", "A célmező neve kötelező."));
            if (!IsColumnReference(mapping.ColumnReference)) issues.Add(Error("COLUMN_REFERENCE_INVALID", $"Érvénytelen Excel-oszlophivatkozás: '{mapping.ColumnReference}'.", mapping.TargetField, mapping.ColumnReference));
            if (string.IsNullOrWhiteSpace(mapping.ExpectedHeader)) issues.Add(Error("EXPECTED_HEADER_REQUIRED", "Az elvárt fejléc kötelező.", mapping.TargetField, mapping.ColumnReference));
            // A mapping awaiting a decision is not an Error: the sheet is still read, but
            // automatic import is ruled out later.
            if (mapping.DecisionStatus == MappingDecisionStatus.RequiresDecision) issues.Add(Decision("MAPPING_REQUIRES_DECISION", mapping.DecisionNote ?? "A leképezés kézi döntést igényel.", mapping.TargetField, mapping.ColumnReference));
        }
        // One issue per repeated target field name, compared case-insensitively, so "Name" and
        // "name" count as the same field.
        foreach (var duplicate in profile.Mappings.Where(mapping => !string.IsNullOrWhiteSpace(mapping.TargetField)).GroupBy(mapping => mapping.TargetField, StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1))
            issues.Add(Error("DUPLICATE_TARGET_FIELD", $"A célmező többször szerepel: '{duplicate.Key}'.", duplicate.Key));
        // Only well-formed references are grouped; malformed ones were already reported above.
        foreach (var duplicate in profile.Mappings.Where(mapping => IsColumnReference(mapping.ColumnReference)).GroupBy(mapping => mapping.ColumnReference, StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1))
            issues.Add(Error("DUPLICATE_SOURCE_COLUMN", $"A forrásoszlop többször szerepel: '{duplicate.Key}'.", columnReference: duplicate.Key));
        // A null list is an error, but an empty list passes.
        if (profile.Decisions is null)
        {
            issues.Add(Error("PROFILE_DECISIONS_REQUIRED", "A profilszintű döntések listája kötelező."));
        }
        else
        {
            foreach (var decision in profile.Decisions)
            {
                if (string.IsNullOrWhiteSpace(decision.Code)) issues.Add(Error("PROFILE_DECISION_CODE_REQUIRED", "A profilszintű döntés kódja kötelező."));
                if (string.IsNullOrWhiteSpace(decision.Note)) issues.Add(Error("PROFILE_DECISION_NOTE_REQUIRED", "A profilszintű döntés indoklása kötelező.", decision.Code));
                if (decision.Status == MappingDecisionStatus.RequiresDecision) issues.Add(Decision("PROFILE_DECISION_REQUIRES_DECISION", decision.Note, decision.Code));
            }
            foreach (var duplicate in profile.Decisions.Where(decision => !string.IsNullOrWhiteSpace(decision.Code)).GroupBy(decision => decision.Code, StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1))
                issues.Add(Error("DUPLICATE_PROFILE_DECISION", $"A profilszintű döntés többször szerepel: '{duplicate.Key}'.", duplicate.Key));
        }
        // These two are Decision issues, not Errors, so ValidateAsync still reads the workbook for
        // such a profile.
        if (profile.Status != ImportProfileStatus.Active) issues.Add(Decision("PROFILE_NOT_ACTIVE", "A profil még nincs aktív állapotban."));
        if (!profile.ImportEnabled) issues.Add(Decision("PROFILE_IMPORT_DISABLED", "A profil importálása nincs engedélyezve."));
        return issues;
    }

    /// <summary>
    /// A caller-supplied initialIssues list is copied by ToList before new issues are added, so the
    /// caller's collection is left as it was. Without one, the profile is validated here.
    /// </summary>
    public ImportProfileValidationResult ValidateSnapshot(ImportProfile profile, WorkbookSheetSnapshot snapshot, IReadOnlyCollection<ImportProfileIssue>? initialIssues = null)
    {
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(snapshot);
        var issues = initialIssues?.ToList() ?? ValidateProfile(profile).ToList();
        if (!snapshot.SourceUnchanged) issues.Add(Error("SOURCE_CHANGED_DURING_READ", "A forrás XLSX megváltozott a beolvasás közben."));
        // Ordinal comparison, so a sheet name that differs only in letter case is a mismatch.
        if (!string.Equals(profile.WorksheetName, snapshot.WorksheetName, StringComparison.Ordinal))
            issues.Add(Error("WORKSHEET_MISMATCH", $"A tényleges munkalap ('{snapshot.WorksheetName}') nem egyezik a profil elvárásával ('{profile.WorksheetName}')."));
        if (profile.HeaderRowNumber != snapshot.HeaderRowNumber) issues.Add(Error("HEADER_ROW_MISMATCH", "A tényleges fejlécsor nem egyezik a profil elvárásával."));
        if (profile.ExpectedColumnCount != snapshot.NonEmptyHeaderCount) issues.Add(Error("HEADER_COLUMN_COUNT_MISMATCH", $"A nem üres fejlécek száma {snapshot.NonEmptyHeaderCount}, a profil szerint {profile.ExpectedColumnCount} szükséges."));
        if (snapshot.MappedRangeMergeCount > 0) issues.Add(Error("MERGED_CELLS_IN_MAPPED_RANGE", "A leképezett adattartomány összevont cellát tartalmaz."));

        foreach (var mapping in profile.Mappings)
        {
            // Header text is compared after trimming but with case kept, so "Név " matches "Név"
            // and "név" does not.
            if (!snapshot.Headers.TryGetValue(mapping.ColumnReference, out var actual)) issues.Add(Error("MAPPED_HEADER_MISSING", $"A(z) {mapping.ColumnReference} oszlop fejléce hiányzik.", mapping.TargetField, mapping.ColumnReference));
            else if (!string.Equals(mapping.ExpectedHeader.Trim(), actual.Trim(), StringComparison.Ordinal)) issues.Add(Error("HEADER_TEXT_MISMATCH", $"A(z) {mapping.ColumnReference} fejléc eltér. Elvárt: '{mapping.ExpectedHeader}', tényleges: '{actual}'.", mapping.TargetField, mapping.ColumnReference));
        }

        // BuildPreview adds issues as a side effect. ToList runs it now, so those issues are in
        // the list before the flags below are computed.
        var columnPreviews = profile.Mappings.Select(mapping => BuildPreview(mapping, snapshot.Rows, issues)).ToList();
        // Runs only for an enabled rule whose code matches exactly, case included.
        if (profile.ValidationRules.Any(rule => rule.Code == "SINGLE_SOURCE_COMPANY" && rule.Enabled))
        {
            var company = profile.Mappings.FirstOrDefault(mapping => mapping.TargetField == "SourceCompanyRaw");
            // Without a SourceCompanyRaw mapping every value is null, so the rule fails whenever
            // there is a row. With zero rows, Distinct gives 0, not 1, so it fails as well. Values
            // "Alfa" and "Alfa " trim to one value and pass; "Alfa" and "Beta" fail.
            var values = snapshot.Rows.Select(row => company is null ? null : row.Values.GetValueOrDefault(company.ColumnReference)?.Trim()).ToArray();
            if (values.Any(string.IsNullOrWhiteSpace) || values.Distinct(StringComparer.Ordinal).Count() != 1)
                issues.Add(Error("SINGLE_SOURCE_COMPANY", "Az IDEA munkafüzetben pontosan egy, minden tételnél kitöltött vállalatérték szükséges. Több vállalat sorai nem vonhatók össze egy projektbe.", "SourceCompanyRaw", company?.ColumnReference));
        }

        AddBusinessKeyIssues(profile, snapshot.Rows, issues);
        // Formula cells are summed over all rows, and a single one blocks the import with an
        // Error.
        var formulaCells = snapshot.Rows.Sum(row => row.FormulaCellCount);
        if (formulaCells > 0) issues.Add(Error("FORMULA_CELL_FOUND", $"A leképezett adattartomány {formulaCells} képletcellát tartalmaz; automatikus import nem engedélyezett."));

        // Info, Warning and Decision issues still leave the structure valid; only Error or
        // Blocking issues do not.
        var isStructurallyValid = issues.All(issue => issue.Severity is not (ImportProfileIssueSeverity.Error or ImportProfileIssueSeverity.Blocking));
        // Status and ImportEnabled are checked again here, so they hold even when the caller's
        // initialIssues lack the matching Decision entries.
        var canImportAutomatically = isStructurallyValid && profile.Status == ImportProfileStatus.Active && profile.ImportEnabled && issues.All(issue => issue.Severity != ImportProfileIssueSeverity.Decision);
        return new ImportProfileValidationResult(
            profile.ProfileId,
            profile.Version,
            profile.Status,
            snapshot.SourceFileName,
            snapshot.Sha256Before,
            snapshot.Sha256After,
            snapshot.SourceUnchanged,
            snapshot.WorksheetName,
            snapshot.HeaderRowNumber,
            snapshot.Rows.Count,
            isStructurallyValid,
            canImportAutomatically,
            issues,
            columnPreviews);
    }

    /// <summary>
    /// Builds the counts for one mapped column and adds its conversion and duplicate issues to the
    /// shared list.
    /// </summary>
    private static ImportColumnPreview BuildPreview(ImportColumnMapping mapping, IReadOnlyList<WorkbookRowSnapshot> rows, ICollection<ImportProfileIssue> issues)
    {
        // A missing cell yields null, so rawValues always has one entry per row.
        var rawValues = rows.Select(row => row.Values.GetValueOrDefault(mapping.ColumnReference)?.Trim()).ToList();
        // Values are trimmed before the marker check, which is ordinal. Example: five rows holding
        // "1", "", "-", "2", "2" with "-" as a marker give three values and two empty ones.
        var values = rawValues.Where(value => !string.IsNullOrWhiteSpace(value) && !mapping.EmptyValueMarkers.Contains(value!, StringComparer.Ordinal)).Cast<string>().ToList();
        var invalid = values.Count(value => !IsValidValue(value, mapping.ValueKind));
        // Counts groups, not extra rows, case-insensitively: "ab", "AB", "x", "x" give 2.
        var duplicateGroups = values.GroupBy(value => value, StringComparer.OrdinalIgnoreCase).Count(group => group.Count() > 1);
        if (invalid > 0) issues.Add(Error("VALUE_CONVERSION_FAILED", $"A(z) {mapping.ColumnReference} oszlopban {invalid} érték nem felel meg a(z) {mapping.ValueKind} típusnak.", mapping.TargetField, mapping.ColumnReference));
        if (duplicateGroups > 0)
        {
            // There is no default branch, so a policy not listed here adds no issue.
            switch (mapping.DuplicatePolicy)
            {
                case DuplicatePolicy.Allow:
                    issues.Add(Warning("DUPLICATE_VALUES_WARNING", $"A(z) {mapping.ColumnReference} oszlopban {duplicateGroups} duplikált értékcsoport található; a sorok külön maradnak.", mapping.TargetField, mapping.ColumnReference));
                    break;
                case DuplicatePolicy.Error:
                    issues.Add(Error("DUPLICATE_VALUES_ERROR", $"A(z) {mapping.ColumnReference} oszlopban {duplicateGroups} duplikált értékcsoport található.", mapping.TargetField, mapping.ColumnReference));
                    break;
                case DuplicatePolicy.Blocking:
                    issues.Add(Blocking("DUPLICATE_VALUES_BLOCKING", $"A(z) {mapping.ColumnReference} oszlopban {duplicateGroups} blokkoló duplikált értékcsoport található.", mapping.TargetField, mapping.ColumnReference));
                    break;
                case DuplicatePolicy.RequiresReview:
                    issues.Add(Decision("DUPLICATE_VALUES_REQUIRE_REVIEW", $"A(z) {mapping.ColumnReference} oszlopban {duplicateGroups} duplikált értékcsoport kézi döntést igényel.", mapping.TargetField, mapping.ColumnReference));
                    break;
            }
        }
        // The distinct count uses the same case-insensitive comparer as the duplicate groups.
        return new ImportColumnPreview(mapping.TargetField, mapping.ColumnReference, values.Count, rawValues.Count - values.Count, invalid, values.Distinct(StringComparer.OrdinalIgnoreCase).Count(), duplicateGroups, mapping.DecisionStatus, mapping.DuplicatePolicy, mapping.ContainsPersonalData);
    }

    /// <summary>
    /// An unlisted kind returns false, so every non-empty value in such a column counts as invalid.
    /// </summary>
    private static bool IsValidValue(string value, ImportValueKind valueKind) => valueKind switch
    {
        ImportValueKind.Text => true,
        ImportValueKind.Decimal => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _) || decimal.TryParse(value, NumberStyles.Number, HungarianCulture, out _),
        ImportValueKind.Date => IsValidDate(value),
        _ => false
    };

    /// <summary>
    /// Anything that parses as a number is judged only as an Excel serial in the fixed range and
    /// never falls through to text parsing, so "0" is invalid. Text dates are tried with the
    /// Hungarian culture first, then the invariant one.
    /// </summary>
    private static bool IsValidDate(string value)
    {
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial)) return serial >= 1 && serial <= 2958465;
        return DateTime.TryParse(value, HungarianCulture, DateTimeStyles.AllowWhiteSpaces, out _) || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out _);
    }

    /// <summary>
    /// Accepts one to three uppercase ASCII letters only, so "a", "A1" and "ABCD" are rejected
    /// while "ZZZ" passes.
    /// </summary>
    private static bool IsColumnReference(string value) => !string.IsNullOrWhiteSpace(value) && value.Length <= 3 && value.All(character => character is >= 'A' and <= 'Z');

    /// <summary>
    /// Checks a profile column list: each entry must be a well-formed reference and be mapped,
    /// matched case-insensitively. Codes come from the prefix, for example
    /// BUSINESS_KEY_COLUMN_NOT_MAPPED or DUPLICATE_ROW_DETECTION_COLUMN.
    /// </summary>
    private static void ValidateColumnList(ImportProfile profile, IReadOnlyList<string> columns, string codePrefix, ICollection<ImportProfileIssue> issues)
    {
        foreach (var column in columns)
        {
            if (!IsColumnReference(column)) issues.Add(Error(codePrefix + "_COLUMN_INVALID", $"Érvénytelen oszlophivatkozás: '{column}'.", columnReference: column));
            else if (!profile.Mappings.Any(mapping => string.Equals(mapping.ColumnReference, column, StringComparison.OrdinalIgnoreCase))) issues.Add(Error(codePrefix + "_COLUMN_NOT_MAPPED", $"Az oszlop nincs leképezve: '{column}'.", columnReference: column));
        }
        // Counts every entry, malformed ones included, and reports repetition once for the whole
        // list.
        if (columns.Distinct(StringComparer.OrdinalIgnoreCase).Count() != columns.Count) issues.Add(Error("DUPLICATE_" + codePrefix + "_COLUMN", "Az oszloplistában ismétlődés van."));
    }

    private static void AddBusinessKeyIssues(ImportProfile profile, IReadOnlyList<WorkbookRowSnapshot> rows, ICollection<ImportProfileIssue> issues)
    {
        // ValidateSnapshot can run without the profile checks, so the empty key list is guarded
        // here as well.
        if (profile.BusinessKeyColumns.Count == 0) return;
        // Rows with any blank key part are skipped. Parts are joined with a control character so
        // ("A","BC") and ("AB","C") stay distinct, and grouping ignores case. Rows ("X","1"),
        // ("x","1") and ("Y","") give 1 group.
        var duplicateGroups = rows.Select(row => profile.BusinessKeyColumns.Select(column => row.Values.GetValueOrDefault(column)?.Trim() ?? string.Empty).ToArray())
            .Where(parts => parts.All(part => part.Length > 0))
            .GroupBy(parts => string.Join('\u001F', parts), StringComparer.OrdinalIgnoreCase)
            .Count(group => group.Count() > 1);
        if (duplicateGroups == 0) return;
        var message = $"Az összetett forráskulcs {duplicateGroups} duplikált csoportot tartalmaz.";
        // The profile sets the severity, and an unrecognised value is treated as Blocking.
        issues.Add(profile.BusinessKeyDuplicateSeverity switch
        {
            ImportValidationSeverity.Info => Info("DUPLICATE_BUSINESS_KEY", message),
            ImportValidationSeverity.Warning => Warning("DUPLICATE_BUSINESS_KEY", message),
            ImportValidationSeverity.Error => Error("DUPLICATE_BUSINESS_KEY", message),
            ImportValidationSeverity.Blocking => Blocking("DUPLICATE_BUSINESS_KEY", message),
            _ => Blocking("DUPLICATE_BUSINESS_KEY", message)
        });
    }

    /// <summary>
    /// No workbook was read, so the hashes are empty, SourceUnchanged is true and the sheet details
    /// come from the profile. The row count is zero, both flags are false and there are no
    /// previews.
    /// </summary>
    private static ImportProfileValidationResult EmptyResult(ImportProfile profile, string workbookPath, IReadOnlyList<ImportProfileIssue> issues)
        => new(profile.ProfileId, profile.Version, profile.Status, Path.GetFileName(workbookPath), string.Empty, string.Empty, true, profile.WorksheetName, profile.HeaderRowNumber, 0, false, false, issues, []);

    /// <summary>
    /// These factories differ only in the severity they set; the optional field and column let
    /// issues be tied to a mapping.
    /// </summary>
    private static ImportProfileIssue Error(string code, string message, string? targetField = null, string? columnReference = null) => new(code, ImportProfileIssueSeverity.Error, message, targetField, columnReference);
    private static ImportProfileIssue Info(string code, string message, string? targetField = null, string? columnReference = null) => new(code, ImportProfileIssueSeverity.Info, message, targetField, columnReference);
    private static ImportProfileIssue Warning(string code, string message, string? targetField = null, string? columnReference = null) => new(code, ImportProfileIssueSeverity.Warning, message, targetField, columnReference);
    private static ImportProfileIssue Blocking(string code, string message, string? targetField = null, string? columnReference = null) => new(code, ImportProfileIssueSeverity.Blocking, message, targetField, columnReference);
    private static ImportProfileIssue Decision(string code, string message, string? targetField = null, string? columnReference = null) => new(code, ImportProfileIssueSeverity.Decision, message, targetField, columnReference);
}
