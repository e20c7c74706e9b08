/*
 * Collects rows of cells and prints them as aligned columns. Each column's width grows to its
 * longest header or cell, and Write builds one composite format string from those widths.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	public class TabularOutput
	{
		string[]				    Headers;
		int [] 				        Widths;
		List< string[] >	        Values;

		public TabularOutput(params string[] headers)
		{
			Headers = headers;
			Widths = Headers.Select(h => h.Length).ToArray();
			Values = new List<string[]>();
		}

		public TabularOutput AddRow(params object[] row)
		{
			// Every row must have one cell per header; cells become strings through ToString, so a
			// null cell throws.
			if (row.Length != Headers.Length)
				throw new ArgumentException("Expected " + Headers.Length + " arguments.");
			var stringValues = row.Select( cell => cell.ToString() ).ToArray();
			Values.Add(stringValues);
			for(int i = 0; i < stringValues.Length; i++)
				Widths[i] = Math.Max(stringValues[i].Length, Widths[i]);
			return this;
		}

		public TabularOutput AddRows(IEnumerable<IEnumerable<object>> rows)
		{
			foreach(var row in rows)
				this.AddRow(row.ToArray());
			return this;
		}

		public void Write(TextWriter writer)
		{
			// Widths [4, 7] give "{0,4}  {1,7}"; the positive widths right-align every cell.
			string format = string.Join("  ", Enumerable.Range(0, this.Widths.Length)
				.Zip(this.Widths, (i, len) => "{" + i + "," + len + "}"));
			writer.WriteLine(string.Format(format, Headers));
			foreach(var row in Values)
				writer.WriteLine(format, row);
		}
	}
}
