/*
 * Validates and trims a manual-location command, then hands the normalized copy to the store with
 * the current UTC time. The store's result is returned unchanged.
 */
using System.Xml;

namespace Belsarel.Leltar.Application.ManualLocations;

public sealed record AddManualLocationCommand(Guid CycleId, string Code, string DisplayName, string Actor);
public sealed record ManualLocationAddResult(ManualLocationAddStatus Status, Guid LocationId, string Code, string DisplayName, int AssignedDeviceCount);

public sealed class ManualLocationService(IManualLocationStore store)
{
	/// <summary>
	/// Not marked async, so validation failures are thrown straight from this call rather than
	/// carried in the returned Task.
	/// </summary>
	public Task<ManualLocationAddResult> AddAsync(AddManualLocationCommand command, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(command);
		if (command.CycleId == Guid.Empty) throw new ArgumentException("Az aktív leltározás azonosítója kötelező.", nameof(command));
		var code = Required(command.Code, 100, "A leltárkörzet kódja");
		var name = Required(command.DisplayName, 200, "A leltárkörzet neve");
		var actor = Required(command.Actor, 200, "A művelet végrehajtója");
		// The with-copy swaps in the trimmed strings, so the store never sees surrounding
		// whitespace; the timestamp is taken here, not by the store.
		return store.AddAsync(command with { Code = code, DisplayName = name, Actor = actor }, DateTimeOffset.UtcNow, cancellationToken);
	}

	/// <summary>
	/// Null or whitespace-only input is rejected first. The length limit applies after trimming: "
	/// AB  " counts as 2.
	/// </summary>
	private static string Required(string value, int maximumLength, string label)
	{
		if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException(label + " kötelező.");
		var normalized = value.Trim();
		if (normalized.Length > maximumLength) throw new ArgumentException($"{label} legfeljebb {maximumLength} karakter lehet.");
		if (normalized.Any(char.IsControl)) throw new ArgumentException(label + " nem tartalmazhat vezérlőkaraktert.");
		// Catches characters that are not control characters but are still invalid in XML, such as
		// a lone surrogate; the XmlException is wrapped so callers only handle ArgumentException.
		try { XmlConvert.VerifyXmlChars(normalized); }
		catch (XmlException exception) { throw new ArgumentException(label + " nem tartalmazhat érvénytelen szövegkaraktert.", exception); }
		return normalized;
	}
}
