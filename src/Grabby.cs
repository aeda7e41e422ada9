using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

namespace TwitterListScraper
{
	/// <summary>
	/// Run a process to scrape the specified url
	/// </summary>
	public class Grabby
	{
		private string _path;
		private string _jsPath;

		public Grabby (string path)
		{
			_path = path; //phantomjs file
			_jsPath = Path.Combine (Path.GetDirectoryName(path), "scraper.js");
		}

		/// <summary>
		/// Runs phantomjs with the scraper script against the url and returns what it prints
		/// </summary>
		/// <returns>The page html.</returns>
		/// <param name="url">URL.</param>
		public string Grab (string url)
		{
			// Quotes each argument and escapes embedded quotes, so a path or URL with spaces stays
			// one argument.
			Func<string, string> quote = value => "\"" + value.Replace ("\"", "\\\"") + "\"";
			List<string> args = new List<string> {
				"--ssl-protocol=any",
				quote (_jsPath),
				quote (url)
			};
			Process process = new Process ();
			ProcessStartInfo si = new ProcessStartInfo {
				WindowStyle = ProcessWindowStyle.Hidden,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				Arguments = String.Join (" ", args)
			};
			if (_path.IndexOf (" ") > -1) {
				si.FileName = string.Format ("\"{0}\"", _path);
			}
			else {
				si.FileName = _path;
			}
			process.StartInfo = si;
			process.Start ();
			// Stderr is drained asynchronously while stdout is read, because reading both pipes
			// one after the other can block if the child fills the unread one.
			var errors = process.StandardError.ReadToEndAsync ();
			var html = process.StandardOutput.ReadToEnd ();
			process.WaitForExit ();
			// On a nonzero exit, the collected stderr text becomes the exception message.
			if (process.ExitCode != 0)
				throw new Exception (errors.Result);
			return html;
		}
	}
}
