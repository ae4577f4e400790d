/*
 * A versioned note revision for one asset row, keeping the text, a SHA-256 text hash, a removal
 * flag and the actor.
 */
namespace Belsarel.Leltar.Domain.MaintainerExports;

public sealed record MaintainerReturnNoteRevision(
    Guid Id,
    Guid CycleId,
    Guid AssetId,
    int SourceRowNumber,
    int Version,
    string Text,
    bool IsRemoved,
    string TextHashSha256,
    DateTimeOffset CreatedAt,
    string Actor);
