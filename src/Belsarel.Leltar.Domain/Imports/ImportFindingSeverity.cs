/*
 * Grades import findings, using the same names and numbers as ImportValidationSeverity.
 */
namespace Belsarel.Leltar.Domain.Imports;

public enum ImportFindingSeverity
{
    Info = 0,
    Warning = 1,
    Error = 2,
    Blocking = 3
}
