/*
 * Validation outcome pairing a success flag with a result code.
 */
namespace Belsarel.Leltar.Application.Sync;

public sealed record EventValidationResult(bool IsValid, string ResultCode)
{
    /// <summary>
    /// One shared instance stands for success and carries the code ACCEPTED, while PermanentFailure
    /// builds a new invalid result with the caller's code.
    /// </summary>
    public static EventValidationResult Valid { get; } = new(true, "ACCEPTED");

    public static EventValidationResult PermanentFailure(string resultCode) => new(false, resultCode);
}
