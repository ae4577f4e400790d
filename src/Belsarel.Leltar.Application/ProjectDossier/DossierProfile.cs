/*
 * Records for a project dossier: maintainer, key dates, reminder days, separately reviewed area
 * codes and open questions, plus phases with optional date windows and checklist items with
 * status, responsibility, attachment and completion time.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierProfile(
    string MaintainerName,
    DateOnly? InstructionDate,
    DateOnly? ReferenceDate,
    DateOnly? SubmissionDeadline,
    int ReminderDays,
    string[] SeparateReviewAreaCodes,
    string[] OpenQuestions);

public sealed record DossierPhase(
    Guid Id,
    string Name,
    DateOnly? StartsOn,
    DateOnly? EndsOn,
    DateOnly? EvaluationDueOn,
    DateOnly? SubmissionDueOn);

public sealed record DossierChecklistItem(
    Guid Id,
    string Title,
    bool Required,
    DossierItemStatus Status,
    string? Note,
    string Responsible,
    Guid? AttachmentId,
    DateOnly? DueOn,
    DateTimeOffset? CompletedAt);
