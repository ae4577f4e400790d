/*
 * Immutable record for one issue: code, severity and message, with target field and column
 * reference null unless given.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Belsarel.Leltar.Application.ImportProfiles;

public sealed record ImportProfileIssue(
    string Code, ImportProfileIssueSeverity Severity, string Message,
    string TargetField = null, string ColumnReference = null);
