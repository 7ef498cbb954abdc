/*
 * Formats counts of seconds as zero-padded clock strings, maps short language codes to full
 * culture names, and keeps dates in ObscuredPrefs as seconds since the Unix epoch. The int and
 * long overloads share the same arithmetic, and the double overload rounds and then hands off to
 * the long one. SetDate and GetDate work as a pair, and a stored value of -1 or below reads back
 * as "not set".
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Utils
{
	public class TimeHelper
	{
		private static int secondsInDay = 60 * 60 * 24;

		public static readonly DateTime UnixStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Example with withDays: 90061 gives 1 day, leaving 3661, which is 1 hour, 1 minute and 1
		/// second, so the result is "01d:01h:01m:01s". Without days, hours are not capped at 24:
		/// 90061 gives "25:01:01". PadLeft only fills up to two characters, so larger parts print
		/// in full.
		/// </summary>
		public static string FormatTime(int secondsLeft, bool withDays = false)
		{
			if(withDays)
			{
				int daysPrint = secondsLeft / secondsInDay;
				int hoursDaysPrint = (secondsLeft - daysPrint * secondsInDay) / 60 / 60;
				int minutesDaysPrint = (secondsLeft - daysPrint * secondsInDay - hoursDaysPrint * 60 * 60) / 60;
				int secondsDaysPrint = (secondsLeft - daysPrint * secondsInDay - hoursDaysPrint * 60 * 60 - minutesDaysPrint * 60);

				return string.Format("{0}d:{1}h:{2}m:{3}s", daysPrint.ToString().PadLeft(2,'0'), hoursDaysPrint.ToString().PadLeft(2,'0'), minutesDaysPrint.ToString().PadLeft(2,'0'), secondsDaysPrint.ToString().PadLeft(2,'0'));
			}

			int hoursPrint = secondsLeft / 60 / 60;
			int minutesPrint = (secondsLeft - hoursPrint * 60 * 60) / 60;
			int secondsPrint = (secondsLeft - hoursPrint * 60 * 60 - minutesPrint * 60);

			return string.Format("{0}:{1}:{2}", hoursPrint.ToString().PadLeft(2,'0'), minutesPrint.ToString().PadLeft(2,'0'), secondsPrint.ToString().PadLeft(2,'0'));
		}
		
		/// <summary>
		/// Same steps in long arithmetic, so counts beyond int range still format. The int
		/// secondsInDay is widened to long before each multiply.
		/// </summary>
		public static string FormatTime(long secondsLeft, bool withDays = false)
		{
			if(withDays)
			{
				long daysPrint = secondsLeft / secondsInDay;
				long hoursDaysPrint = (secondsLeft - daysPrint * secondsInDay) / 60 / 60;
				long minutesDaysPrint = (secondsLeft - daysPrint * secondsInDay - hoursDaysPrint * 60 * 60) / 60;
				long secondsDaysPrint = (secondsLeft - daysPrint * secondsInDay - hoursDaysPrint * 60 * 60 - minutesDaysPrint * 60);

				return string.Format("{0}d:{1}h:{2}m:{3}s", daysPrint.ToString().PadLeft(2,'0'), hoursDaysPrint.ToString().PadLeft(2,'0'), minutesDaysPrint.ToString().PadLeft(2,'0'), secondsDaysPrint.ToString().PadLeft(2,'0'));
			}

			long hoursPrint = secondsLeft / 60 / 60;
			long minutesPrint = (secondsLeft - hoursPrint * 60 * 60) / 60;
			long secondsPrint = (secondsLeft - hoursPrint * 60 * 60 - minutesPrint * 60);

			return string.Format("{0}:{1}:{2}", hoursPrint.ToString().PadLeft(2,'0'), minutesPrint.ToString().PadLeft(2,'0'), secondsPrint.ToString().PadLeft(2,'0'));
		}
		
        public static string FormatTime(double secondsLeft, bool withDays = false)
        {
            // Rounds to the nearest whole second with ties going to even (2.5 becomes 2, 3.5
            // becomes 4). The formatting is then done by the long overload.
            double rounded = Math.Round(secondsLeft);
            if (rounded > long.MaxValue)
            {
                rounded = long.MaxValue;
            }
            
            return FormatTime((long) rounded, withDays);
        }
		
        public static readonly Dictionary<string, string> CultureCodes = new Dictionary<string, string>
        {
            {"en", "en-GB"},
            {"ru", "ru-RU"},
            {"zh-CN", "zh-CN"},
            {"zh-TW", "zh-TW"},
            {"de", "de-DE"},
            {"fr", "fr-FR"},
            {"es", "es-ES"},
            {"pt-BR", "pt-BR"},
            {"pt-PT", "pt-PT"},
            {"ja", "ja-JP"},
            {"ko", "ko-KR"},
            {"it", "it-IT"}
        };

		/// <summary>
		/// Keeps only the date part of the current UTC time. The DateTime constructor used here
		/// leaves Kind as Unspecified.
		/// </summary>
		public static DateTime GetToday()
		{
			var utcNow = DateTime.UtcNow;
			return new DateTime(utcNow.Year, utcNow.Month, utcNow.Day);
		}

		public static DateTime GetTomorrow()
		{
			return GetToday().AddDays(1);
		}

		/// <summary>
		/// The subtraction ignores DateTimeKind, so a local-time date is stored as if it were UTC.
		/// </summary>
		public static void SetDate(string key, DateTime date)
		{
			ObscuredPrefs.SetDouble(key, (date - UnixStartTime).TotalSeconds);
		}

		public static DateTime GetDate(string key, DateTime defaulTime)
		{
			// The -1 default marks a missing key. Any stored negative value, meaning a date before
			// 1970, also falls back to defaulTime.
			var resultUnixTimestamp = ObscuredPrefs.GetDouble(key, -1);
			if (resultUnixTimestamp < 0)
			{
				return defaulTime;
			}
			// AddSeconds keeps the Utc kind of UnixStartTime, so ToUniversalTime returns the same
			// instant unchanged.
			return UnixStartTime.AddSeconds(resultUnixTimestamp).ToUniversalTime();
		}

	}
}
