using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DalmeLio.Core.Base
{
    public static class Utils
    {
        /// <summary>
        /// To support a request to clone an entity so it can be modified in its own context.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static T JsonClone<T>(this T entity) where T : class
        {
            // A deep copy by serialize and parse; only members that Json.NET serializes survive.
            return Utils.ParseJsonObject<T>(Utils.ToJsonString(entity));
        }

        /// <summary>
        /// Converts an object to a JSON string.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJsonString(object obj)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                TypeNameHandling = TypeNameHandling.All
            };

            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// Parses a JSON object from its serialized (string) form.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T ParseJsonObject<T>(string json) where T : class
        {
            // Null or empty input returns null rather than throwing.
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }

            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All
            };

            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>
        /// Provides a wait mechanism that only depend on token.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task WaitForCancellationAsync(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled)
            {
                // An uncancellable token can never fire, so the returned task never completes.
                return Task.Delay(-1); // Infinite.
            }

            var tcs = new TaskCompletionSource<object>();
            cancellationToken.Register(() =>
            {
                // TrySet guards against a second completion; the registration is never disposed
                // and lives as long as the token.
                tcs.TrySetResult(true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Replaces three last chars with "..." if folder name is longer than max.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="maxName"></param>
        /// <returns></returns>
        public static string EnsureTrailingDots(string folderName, int maxName)
        {
            // maxName must be at least 3; e.g. "Documents" with maxName 6 gives "Doc...".
            return folderName.Length <= maxName ? folderName : (folderName.Substring(0, maxName - 3) + "...");

        }

        /// <summary>
        /// Provides best user-displayable error message from error exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string GetErrorMessage(Exception exception)
        {
            string msg;

            if (exception is AggregateException agg)
            {
                // Aggregate errors list each inner message on its own line.
                msg = string.Join("\r\n", agg.InnerExceptions.Select(ex => ex.Message));
            }
            else
            {
                msg = exception.Message?.Trim();
            }

            // An optional "UserMessage" entry in Data is appended after the main message.
            if (exception.Data?.Contains("UserMessage") ?? false)
            {
                msg += "\r\r" + exception.Data["UserMessage"]?.ToString();
            }

            return msg;
        }

        /// <summary>
        /// Converts file paths to a list of FileEntryBase instances, using client manager.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <returns></returns>
        public static List<FileEntryBase> ConvertItemsFromFilePaths(IEnumerable<string> filePaths)
        {
            // Paths are resolved against the local account's connection manager.
            var fsm = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
            var result = new List<FileEntryBase>();

            foreach (var filePath in filePaths)
            {
                string relativePath = Misc.CommonHelper.ConvertWindowsPathToUnixPath(filePath);
                // The directory flag comes from the local disk, so a path that does not exist is
                // treated as a file.
                var item = fsm.GetItemByPath(relativePath, Directory.Exists(filePath));
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Formats a DateTime? as relative text using current culture for time and date.
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string FormatDate(DateTime? d)
        {
            if (!d.HasValue)
            {
                return string.Empty;
            }

            var dt = d.Value;
            CultureInfo ci = CultureInfo.CurrentCulture;

            // Compares calendar days only; e.g. 23:59 yesterday and 00:01 today differ by -1.
            int dayDiff = (int)(dt.Date - DateTime.Today).TotalDays;

            // The 12 or 24 hour choice follows the OS culture, while names of days and months
            // follow the UI language.
            bool is24Hr = ci.DateTimeFormat.ShortTimePattern.Contains("H");
            string timeFormat = is24Hr ? "H:mm" : "h:mm tt";
            string timeText = dt.ToString(timeFormat, ci);
            string weekday = dt.ToString("dddd", Loc.Culture);

            if (dayDiff == 0)
            {
                return Loc.Get("FmtTodayAt", timeText);
            }
            else if (dayDiff == 1)
            {
                return Loc.Get("FmtTomorrowAt", timeText);
            }
            else if (dayDiff == -1)
            {
                return Loc.Get("FmtYesterdayAt", timeText);
            }
            else if (dayDiff > 0 && dayDiff <= 6)
            {
                // days after tomorrow; use the localized current week day and time to be recognizable by the user.

                return Loc.Get("FmtNextWeekDayAt", weekday, timeText);
            }
            else if (dayDiff < 0 && dayDiff >= -13)
            {
                // past 2 weeks; use week day with the time.

                return Loc.Get("FmtLastWeekDayAt", weekday, timeText);
            }
            else if (dayDiff > 6 && dayDiff <= 13)
            {
                // days past next week; use week day with the time.

                return Loc.Get("FmtFollowingWeekDayAt", weekday, timeText);
            }
            else
            {
                // use month date with the time.

                string dateText = dt.ToString("MMMM d", Loc.Culture);

                // Beyond these windows the year is omitted, so dates in other years show only
                // month and day.
                return Loc.Get("FmtTimeOnDate", dateText, timeText);
            }
        }

        /// <summary>
        /// Formats a DateTime as a long readable date without the week day, using current culture.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string FormatLongDate(DateTime date)
        {
            var ci = Loc.Culture;
            string format = ci.DateTimeFormat.LongDatePattern;
            // Strips the weekday, and Spanish-style "de", with nearby separators; e.g. "dddd, MMMM
            // d, yyyy" becomes "MMMM d, yyyy".
            string adaptedFormat = Regex.Replace(format, @"\s*[^dMy]*?dddd(\s+de)?\s*[^dMy]*?", string.Empty)
                                        .Trim().Trim(',').Trim();

            // Some cultures do not have a long date pattern without week day.

            return date.ToString(adaptedFormat.Length > 0 ? adaptedFormat : format, ci);
       }

        /// <summary>
        /// Formats a TimeSpan as hours, minutes and seconds.
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static string FormatDuration(TimeSpan duration)
        {
            var parts = new List<string>();

            // Hours are total hours, so 26 hours show as "26h" rather than rolling into days.
            int hours = (int)duration.TotalHours;
            int minutes = duration.Minutes;
            int seconds = duration.Seconds;

            if (hours > 0)
            {
                parts.Add(string.Format("{0}h", hours));
            }

            if (minutes > 0)
            {
                parts.Add(string.Format("{0}m", minutes));
            }

            // A zero span shows "0s"; fractions of a second are dropped.
            if (seconds > 0 || parts.Count == 0)
            {
                parts.Add(string.Format("{0}s", seconds));
            }

            return string.Join(" ", parts);
        }
    }
}
