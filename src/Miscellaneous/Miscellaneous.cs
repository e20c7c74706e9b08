using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Telmeria.Sysatia.Sync.Miscellaneous
{
	public class RegexUtilities
	{
		static readonly Regex MAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s\.]+$", RegexOptions.Compiled);

		public bool IsValidEmail(string mail)
		{
			return !string.IsNullOrEmpty(mail) && MAIL.IsMatch(mail);
		}
	}

	public static class Measure
	{
		static readonly string[] UNITS = { "o", "Ko", "Mo", "Go", "To" };

		/// <summary>
		/// A byte count in the largest unit that keeps it at or above 1, e.g. 1536 gives "1.5 Ko".
		/// </summary>
		public static string GetHumanFriendlyValue(double value, int decimals = 1)
		{
			int unit = 0;
			while (Math.Abs(value) >= 1024 && unit < UNITS.Length - 1) {
				value /= 1024;
				++unit;
			}
			return Math.Round(value, decimals).ToString("0." + new string('#', Math.Max(decimals, 0)), CultureInfo.InvariantCulture) + " " + UNITS[unit];
		}
	}
}
