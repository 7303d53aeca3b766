/*
 * Represents one log entry stored by the repositories: the constructor fills source, time and
 * level, and wraps the message text with caller and machine details into JSON that goes into
 * Message.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using static Melrinix.GLog.Utilities.Enums;

namespace Melrinix.GLog.Models
{
    public class GLog : IGLog
    {
        public long Id { get; set; }
        [Required, MinLength(1)]
        public string Descriminator { get; set; } = string.Empty;

        [Required]
        public DateTimeOffset HappenedAt { get; set; }
        [Required, MinLength(1)]
        public string Source { get; set; } = string.Empty;
        [Required]
        public LogLevel Level { get; set; }
        [Required, MinLength(8)]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Parameterless constructor lets EF Core and Json.NET create instances when reading rows
        /// or file entries.
        /// </summary>
        public GLog()
        {

        }
        public GLog(LogLevel level, string message, IMessageDetails messageDetails)
        {
            Descriminator = messageDetails.GetDescriminator();
            // Source joins the reported source and version with a pipe, for example source "App"
            // and version "2.1" give "App|2.1".
            Source = $"{messageDetails.GetSource()}|{messageDetails.GetVersion()}";
            // Time is taken in UTC when the entry is built, not when it is saved.
            HappenedAt = DateTimeOffset.UtcNow;
            Level = level;
            var messageToLog = new MessageDto
            {
                CompanyName = messageDetails.GetCompanyName(),
                IsMain = messageDetails.GetIsMain(),
                LoggedUser = messageDetails.GetLoggedUser(),
                MachineName = Environment.MachineName,
                Version = messageDetails.GetVersion(),
                BusinessId = messageDetails.GetBusinessId(),
                Message = message
            };

            // Message holds the serialized MessageDto rather than the raw text, so readers must
            // parse it to get the original message back.
            Message = JsonConvert.SerializeObject(messageToLog);
        }
        public class MessageDto
        {
            public string Version { get; set; }
            public string CompanyName { get; set; }
            public string MachineName { get; set; }
            public bool IsMain { get; set; }
            public string LoggedUser { get; set; }
            public string Message { get; set; }
            public string BusinessId { get; set; }
        }
    }
}
