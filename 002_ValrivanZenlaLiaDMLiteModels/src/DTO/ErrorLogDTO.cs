/*
 * Error report record with id, product, time, user, platform, exception details, description and
 * recent logs as text; without JSON attributes, properties serialize under their own names.
 */
using System;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class ErrorLogDTO
    {
        public Guid Id { get; set; }

        public string ProductName { get; set; }

        public System.DateTime LogTime { get; set; }

        public string UserID { get; set; }

        public string Platform { get; set; }

        public string ExceptionType { get; set; }

        public string ExceptionMsg { get; set; }

        public string ExceptionSource { get; set; }

        public string Description { get; set; }

        public string RecentLogsBase64 { get; set; }
    }
}
