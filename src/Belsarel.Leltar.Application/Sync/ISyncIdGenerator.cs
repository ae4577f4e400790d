/*
 * Abstracts creation of new Guid identifiers, one per NewId call.
 */
namespace Belsarel.Leltar.Application.Sync;

public interface ISyncIdGenerator
{
    Guid NewId();
}
