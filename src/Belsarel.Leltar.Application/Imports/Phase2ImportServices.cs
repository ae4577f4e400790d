using Belsarel.Leltar.Domain.ImportProfiles;

namespace Belsarel.Leltar.Application.Imports;
