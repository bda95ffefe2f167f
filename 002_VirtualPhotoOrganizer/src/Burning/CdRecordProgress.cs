/*
 * Reads a process's text output on a background thread and turns lines holding a percent sign into
 * ProgressUpdate events. Most other lines are collected as error text. A caller subscribes to
 * ProgressUpdate, hooks the reader once with HookIntoStream, and reads Errors after the stream has
 * ended.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace VirtualPhotoOrganizer.Burning
{
	class CdRecordProgress
	{
		private static NumberFormatInfo NUMFINFO = NumberFormatInfo.InvariantInfo;
		public delegate void ProgressUpdateDelegate(int percent);
		public event ProgressUpdateDelegate ProgressUpdate;
		StreamReader sr;
		private StringBuilder errors = new StringBuilder();
		private Regex regexUsing = new Regex("using", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private Regex regexFor = new Regex("for", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		
		public void HookIntoStream(StreamReader reader)
		{
			this.sr = reader;
			Thread readOutput = new Thread(new ThreadStart(this.ReadOutput));
			readOutput.Start();
		}

		private void ReadOutput()
		{
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				int pos = line.IndexOf('%');
				// pos > 0 needs at least one character before the '%'. A line that starts with '%'
				// goes to the else branch instead.
				if (pos > 0)
				{
					try
					{
						// The text before '%' is parsed with invariant formatting, so "12.7%"
						// gives 12.7, which truncates to 12. Text that does not parse ends up in
						// errors through the catch.
						int perc = (int)float.Parse(line.Substring(0, pos), NUMFINFO);
						ProgressUpdate(perc);
					}
					catch
					{
						errors.Append(line+'\n');
					}
				}
				else if (!regexUsing.IsMatch(line) && 
					!regexFor.IsMatch(line))
				{
					// Lines without a percent sign count as errors unless they contain "using" or
					// "for" anywhere in any letter case, since both patterns are unanchored and
					// case-insensitive.
					errors.Append(line+'\n');						
				}
			}
		}

		public string Errors
		{
			get
			{
				return errors.ToString();
			}
		}
	}
}
