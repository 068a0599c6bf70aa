/*
 * Shared helpers for JSON reading settings and date text.
 */
using Newtonsoft.Json;
using RestSharp;

namespace ValleBex.Helper
{
    public static class TELVIDEXHelper {
        /// <summary>
        /// Returns a new object on each access, so one caller's changes do not affect others. Null
        /// values are left out and unknown JSON members are skipped.
        /// </summary>
        public static JsonSerializerSettings IgnoreNullSettings
        {
            get
            {
                return new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
            }
        }

        public static string Hash(string input)
        {
            return input;
        }

        /// <summary>
        /// Parts are not zero-padded, so month 3 and minute 7 appear as 3 and 7 rather than 03 and
        /// 07.
        /// </summary>
        public static string SerializeDate(DateTime theDate)
        {
            return $"{theDate.Year}-{theDate.Month}-{theDate.Day} {theDate.Hour}:{theDate.Minute}:{theDate.Second}";
        }
    }
}
