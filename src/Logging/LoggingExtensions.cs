/*
 * Prefixes each log message with the product name and a three-part version string, then forwards
 * it to the matching ILogger error, warning or information call. The version is fetched once, when
 * the class is first used, and every call reuses it.
 */
using Microsoft.Extensions.Logging;
using CalleZo.Helpers;
using System;

namespace CalleZo.Logging
{
    public static class LoggingExtensions
    {
        private static readonly string _version;


        /// <summary>
        /// Runs once before the first use of any member, so the version is looked up only a single
        /// time.
        /// </summary>
        static LoggingExtensions()
        {
            _version = VersionHelper.GetThreePartVersionString();
        }


        /// <summary>
        /// The exception is passed on unchanged; only the message text gets the prefix.
        /// </summary>
        public static void LogErrorWithVersion(this ILogger logger, Exception exception, string message) => logger.LogError(exception, AddVersion(message));

        public static void LogWarningWithVersion(this ILogger logger, Exception exception, string message) => logger.LogWarning(exception, AddVersion(message));

        public static void LogInformationWithVersion(this ILogger logger, Exception exception, string message) => logger.LogInformation(exception, AddVersion(message));

        public static void LogErrorWithVersion(this ILogger logger, string message) => logger.LogError(AddVersion(message));

        public static void LogWarningWithVersion(this ILogger logger, string message) => logger.LogWarning(AddVersion(message));

        public static void LogInformationWithVersion(this ILogger logger, string message) => logger.LogInformation(AddVersion(message));


        /// <summary>
        /// The result is passed as the message template, so braces in the message are read as
        /// placeholders. For example, "Connected" becomes "CalleZo v1.2.3 - Connected".
        /// </summary>
        private static string AddVersion(this string message) => $"{"CalleZo"} v{_version} - {message}";
    }
}
