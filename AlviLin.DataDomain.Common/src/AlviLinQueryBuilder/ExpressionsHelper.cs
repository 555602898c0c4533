/*
 * Compares two string values as numbers or as dates under a QueryOperator. Both compare methods
 * return false when either value is empty, fails to parse, or the operator is not one of the six
 * handled cases. Exceptions are caught and only passed to Log, which writes to a static buffer
 * shared by every instance when that instance's WriteLogs is set. CompareDate depends on
 * GetDatePart to cut FromDateFormat down to its date portion.
 */
using System;
using System.Globalization;
using System.Text;
using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
	public abstract class ExpressionsHelper
	{
		public bool WriteLogs { get; set; } = false;
		/// <summary>
		/// Static, so all instances and subclasses append to one buffer, and it grows with each
		/// logged line.
		/// </summary>
		public static StringBuilder Logs { get; } = new StringBuilder();

		protected readonly string[] StringSeparators = new string[] { "[->]" };
		protected readonly string[] BetweenSeparators = new string[] { "[and]" };
		protected readonly string[] PairSeparators = new string[] { "[pair]" };

		public string FromDateFormat { get; set; } = "dd/MM/yyyy HH:mm";

		public bool CompareNumber(string value1, string value2, QueryOperator opr)
		{
			const double epsilon = 0.00001;
			try
			{

				if (!string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2))
				{
					var parsed1 = double.TryParse(value1, out var vout1);
					var parsed2 = double.TryParse(value2, out var vout2);

					if (parsed1 && parsed2)
					{
						Log($"CompareNumber [{value1}] {opr}  [{value2}]");

						switch (opr)
						{
							case QueryOperator.Equal:
								// Equality allows a tolerance, so "1.000001" and "1" differ by
								// 0.000001, which is under epsilon, and count as equal.
								return Math.Abs(vout1 - vout2) < epsilon;
							case QueryOperator.NotEqual:
								return Math.Abs(vout1 - vout2) > epsilon;
							case QueryOperator.Greater:
								return vout1 > vout2;
							case QueryOperator.GreaterOrEqual:
								return vout1 >= vout2;
							case QueryOperator.Less:
								return vout1 < vout2;
							case QueryOperator.LessOrEqual:
								return vout1 <= vout2;
						}
					}
				}
			}
			catch (Exception exception)
			{
				Log($"CompareNumber Failed: {exception}");
			}
			return false;
		}



		public bool CompareDate(string value1, string value2, QueryOperator opr)
		{
			try
			{
				if (!string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2))
				{
					// Only the text before the first space is kept, so any time portion is dropped
					// and dates compare by day.
					string[] vall = value1.Split(' ');
					if (vall.Length > 1)
						value1 = vall[0] ?? "";
					string[] sp = value2.Split(' ');
					if (sp.Length > 1)
						value2 = sp[0] ?? "";
					// Dates are read in the date part of FromDateFormat first, then in any form the
					// current culture accepts.
					var dateFormat = GetDatePart(FromDateFormat);
					// With the default FromDateFormat the exact format is "dd/MM/yyyy"; the
					// fallback TryParse uses the current culture.
					var parsed1 = DateTime.TryParseExact(value1, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var vout1) || DateTime.TryParse(value1, out vout1);
					var parsed2 = DateTime.TryParseExact(value2, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var vout2) || DateTime.TryParse(value2, out vout2);

					if (parsed1 && parsed2)
					{
						Log($"CompareDate [{value1}] {opr}  [{value2}]");
						switch (opr)
						{
							case QueryOperator.Equal:
								return vout1 == vout2;
							case QueryOperator.NotEqual:
								return vout1 != vout2;
							case QueryOperator.Greater:
								return vout1 > vout2;
							case QueryOperator.GreaterOrEqual:
								return vout1 >= vout2;
							case QueryOperator.Less:
								return vout1 < vout2;
							case QueryOperator.LessOrEqual:
								return vout1 <= vout2;
						}
					}

				}
			}
			catch (Exception ee)
			{
				Log($"CompareDate Failed: {ee}");
			}

			return false;
		}

		/// <summary>
		/// A string with no space is returned whole.
		/// </summary>
		public string GetDatePart(string dtTimeString)
		{
			string[] dtTimeArr = dtTimeString.Split(' ');
			return dtTimeArr[0];
		}

		public DateTime DateTimeParse(string dateString)
		{
			try
			{
				// A failed parse returns DateTime.MaxValue instead of throwing.
				return DateTime.Parse(dateString);
			}
			catch (Exception)
			{
				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Logger
		/// </summary>
		public void Log(string logs)
		{
			// Nothing is recorded unless WriteLogs is true, so by default comparison failures
			// leave no trace.
			if (WriteLogs)
			{
				Logs.AppendLine(logs);
			}
		}

	}
}
