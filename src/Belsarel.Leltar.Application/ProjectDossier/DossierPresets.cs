
/*
 * Holds a dossier snapshot record and builds preset dossier drafts. The generic preset has no
 * dates, a zero value, empty collections, one main phase and two checklist items. The
 * year-specific preset adds deadlines, a code list, five notes, a second phase and ten items. Both
 * presets reuse the same main-phase Guid, so that phase keeps one identity whichever preset is
 * chosen. Checklist item ids come from Item, so a given item number yields the same Guid in every
 * preset.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierSnapshot(
	Guid CycleId, long Revision, DossierDraft Draft, DossierAttachment[] Attachments,
	bool IsClosed, string ContentDigest, DossierRevision[] History)
{
	public string? CycleEvidenceFingerprint { get; init; }
	public bool IsOutdated { get; init; }
	/// <summary>
	/// Defaults to an empty dictionary, so the property is non-null unless an initializer sets it
	/// to null.
	/// </summary>
	public IReadOnlyDictionary<Guid, string?> RelatedCycleEvidenceFingerprints { get; init; } = new Dictionary<Guid, string?>();
}

public static class DossierPresets
{
	public static DossierDraft Generic() => new(
		new DossierProfile("Saját fenntartói előírások", null, null, null, 0, [], []),
		[new DossierPhase(Guid.Parse("10000000-0000-0000-0000-000000000001"), "Főleltár", null, null, null, null)],
		[Item(1, "Fenntartói eredmény Excel"), Item(2, "Leltározás záró dokumentumai")]);

	public static DossierDraft Szombathely2026() => new(
		new DossierProfile("Szombathelyi Tankerületi Központ – 2026",
			new DateOnly(2026, 9, 25), new DateOnly(2026, 12, 31), new DateOnly(2026, 12, 30), 10, ["VA00SZER"],
			["A pótleltár külön leadási határidejét a fenntartóval tisztázni kell.", "A 8. melléklet 2023.12.31. dátuma tisztázandó; az eredeti sablont ne írja át automatikusan.", "Az intézmény nevét viselő és a szervezetre kiadott körzet tételeit külön vizsgálja felül.", "A papírleadáshoz két eredeti, kézzel kitöltött, aláírt, dátumozott és pecsételt példány szükséges.", "A megtalálás nem helyettesíti a hivatalos áthelyezési vagy selejtezési bizonylatot."]),
		[new DossierPhase(Guid.Parse("10000000-0000-0000-0000-000000000001"), "Főleltár", new(2026, 10, 1), new(2026, 10, 16), new(2026, 10, 22), new(2026, 11, 13)),
		 new DossierPhase(Guid.Parse("10000000-0000-0000-0000-000000000002"), "Pótleltár", new(2026, 12, 7), new(2026, 12, 11), null, null)],
		[Item(1, "Fenntartói eredmény Excel"), Item(2, "Eredeti leltárív – két aláírt papírpéldány"), Item(3, "Megbízólevelek"),
		 Item(4, "Nyitó jegyzőkönyv"), Item(5, "Záró jegyzőkönyv"), Item(6, "Nyilatkozatok"), Item(7, "Eltéréskimutatások"),
		 Item(8, "Kiértékelés"), Item(9, "Áthelyezések, külső helyen lévő és idegen eszközök igazolásai"), Item(10, "Pótleltár dokumentumai")]);

	/// <summary>
	/// The number fills the last Guid group padded to twelve digits, e.g. Item(10) gives an id
	/// ending 000000000010. A negative number adds a minus sign, making the group too long, so
	/// Guid.Parse throws. Every item starts Pending with the same responsible label.
	/// </summary>
	private static DossierChecklistItem Item(int number, string title) =>
		new(Guid.Parse($"20000000-0000-0000-0000-{number:000000000000}"), title, true, DossierItemStatus.Pending, null, "Leltározásért felelős", null, null, null);
}
