/*
 * Extension helpers shared by the forms and the HTTP code, each a thin wrapper over the framework
 * or Newtonsoft.Json; none keeps state between calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Pridabex.Util
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Whitespace counts as a value, so callers trim first when blanks must be refused.
        /// </summary>
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T FromJson<T>(this string json)
        {
            // Invalid JSON throws, and the text "null" gives default(T).
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string GetMessage(this Exception exception)
        {
            // GetBaseException walks InnerException down to the innermost exception, so wrapped
            // failures show their root cause.
            return exception.GetBaseException().Message;
        }

        public static T GetValue<T>(this JObject jObject, string name)
        {
            return jObject.GetValue<T>(name, default(T));
        }

        public static T GetValue<T>(this JObject jObject, string name, T defaultValue)
        {
            // A missing key and an explicit JSON null both give the default. Other tokens go
            // through ToObject, which throws when they do not fit T.
            JToken token = jObject[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return defaultValue;
            }

            return token.ToObject<T>();
        }

        public static string Join<T>(this IEnumerable items, Func<T, string> selector, string separator)
        {
            // Items are cast to T one at a time, so an element of another type throws
            // InvalidCastException during the join.
            return string.Join(separator, items.Cast<T>().Select(selector));
        }

        // The stored form of a password: the MD5 digest of its UTF-8 bytes in hex.
        public static string Encode(this string value, bool upperCase)
        {
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter gives pairs joined by dashes, like "0A-1B-..."; removing the dashes
                // leaves 32 hex digits.
                string hex = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", "");
                return upperCase ? hex : hex.ToLowerInvariant();
            }
        }

        public static string ToBase64(this byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static string ToDateStr(this DateTime date, string format)
        {
            return date.ToString(format);
        }

        // The time between now and the given end, to the second, as "HH : mm : ss"; remain tells
        // whether the end is still ahead.
        public static string ToFromNow(this DateTime end, out bool remain, out TimeSpan ts)
        {
            TimeSpan span = end - DateTime.Now;
            // remain is still true when the end is exactly now.
            remain = span >= TimeSpan.Zero;
            // The magnitude is floored to whole seconds, so 90.7 seconds either side of the end
            // gives 00 : 01 : 30.
            ts = TimeSpan.FromSeconds(Math.Floor(Math.Abs(span.TotalSeconds)));

            // TotalHours is used, not Hours, so spans over a day keep counting: 26 hours give 26 :
            // 00 : 00.
            return string.Format("{0:00} : {1:00} : {2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }
    }
}
