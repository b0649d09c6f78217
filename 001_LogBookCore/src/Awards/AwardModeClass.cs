/*
 * Plain enum of the award mode classes Mixed, Phone, Cw and Digital.
 */
using LogBook.Core.Domain;

namespace LogBook.Core.Awards;

public enum AwardModeClass { Mixed, Phone, Cw, Digital }
