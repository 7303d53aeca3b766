/*
 * Describes one log record: id, discriminator, source, time with offset, level and message text.
 */
using static Melrinix.GLog.Utilities.Enums;
using System;

namespace Melrinix.GLog.Models
{
    public interface IGLog
    {
        long Id { get; set; }
        string Descriminator { get; set; }
        string Source { get; set; }
        DateTimeOffset HappenedAt { get; set; }
        LogLevel Level { get; set; }
        string Message { get; set; }
    }
}
