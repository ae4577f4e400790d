/*
 * Record returning a receipt together with a flag telling whether it was added.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public sealed record ReceiptAddResult(bool Added, MobileEventReceipt Receipt);
