/*
 * Runs the program's entry point on a background task, feeds it user lines through a blocking
 * queue read as standard input, and checks what it prints to a captured writer. The constructor
 * starts a node server on a free loopback port and points http_proxy at it; Dispose ends the
 * input, waits for the program, kills the server and deletes the CSV. Start must run before
 * WaitFor or End, since it redirects the console and launches the program.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TwitterListScraper.Tests
{
	//the program started from its entry point, the user at standard input, the Twitter stand-in behind http_proxy
	public class ScraperTests : IDisposable
	{
		const string Friends = "https://twitter.com/alice/lists/friends/members";
		const string Work = "https://twitter.com/dave/lists/work/members";

		readonly Process _twitter;
		readonly BlockingCollection<string> _user = new BlockingCollection<string> ();
		readonly StringWriter _screen = new StringWriter ();
		readonly string _file = Path.GetTempPath () + Guid.NewGuid () + ".csv";
		Task _program;

		public ScraperTests ()
		{
			// Port 0 gets a free port from the OS; the listener stops at once so node can bind
			// that number.
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			_twitter = Process.Start (new ProcessStartInfo ("node", "server.js " + port + " lists.json") {
				WorkingDirectory = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/twitter"),
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// Waits for the server's first line of output before the tests go on.
			_twitter.StandardOutput.ReadLine ();
			Environment.SetEnvironmentVariable ("http_proxy", "http://127.0.0.1:" + port);
		}

		public void Dispose ()
		{
			End ();
			_twitter.Kill ();
			File.Delete (_file);
		}

		class User : TextReader
		{
			public BlockingCollection<string> Lines;

			public override string ReadLine ()
			{
				string line;
				// Blocks until a line is queued; once CompleteAdding is called and the queue is
				// empty it returns null, ending the program's input loop.
				return Lines.TryTake (out line, Timeout.Infinite) ? line : null;
			}
		}

		void Start (params string[] lines)
		{
			foreach (var line in lines)
				_user.Add (line);
			Console.SetIn (new User { Lines = _user });
			Console.SetOut (_screen);
			_program = Task.Run (() => typeof (AppDelegate).Assembly.EntryPoint.Invoke (null, new object[] { new string[0] }));
		}

		string Screen ()
		{
			lock (Console.Out)
				return _screen.ToString ();
		}

		void WaitFor (string text)
		{
			// Polls every 100 ms for up to 300 tries, about 30 seconds.
			for (int i = 0; i < 300 && !Screen ().Contains (text); i++)
				Thread.Sleep (100);
			Assert.Contains (text, Screen ());
		}

		void End ()
		{
			_user.CompleteAdding ();
			_program?.Wait ();
		}

		[Fact]
		public void StartsWithItsWindowAndEndsWithTheInput ()
		{
			Start ();
			End ();
			Assert.Equal ("Twitter List Scraper" + Environment.NewLine, Screen ());
		}

		[Fact]
		public void ScrapesEachListUrlIntoTheCsv ()
		{
			// The last line answers the save panel with the CSV path; only the friends and work
			// lists yield rows.
			Start ("UrlList " + Friends, "UrlList https://example.com/nothing", "UrlList https://twitter.com/zed/lists/none/members",
				"UrlList " + Work, "ScrapeButton", _file);
			WaitFor ("Done!");
			Assert.Contains ("Scraping 3 of 4", Screen ());
			Assert.Contains ("Error: Could not load https://twitter.com/zed/lists/none/members", Screen ());
			Assert.Equal (new[] { "https://twitter.com/bob,bob", "https://twitter.com/carol,carol", "https://twitter.com/erin,erin",
				"https://twitter.com/frank,frank", "https://twitter.com/grace,grace" }, File.ReadAllLines (_file));
		}

		[Fact]
		public void AsksForUrlsAndScrapesNothingWhenTheSavePanelIsCancelled ()
		{
			// Input ends while the save panel waits, so RunModal returns 0 and scraping never
			// starts.
			Start ("ScrapeButton", "UrlList " + Friends, "ScrapeButton");
			WaitFor ("Save as");
			End ();
			Assert.Contains ("Please one or mores URLs!", Screen ());
			Assert.DoesNotContain ("Starting", Screen ());
		}

		[Fact]
		public void CancellingStopsBeforeTheNextUrlAndSavesWhatItHas ()
		{
			Start ("UrlList " + Friends, "UrlList " + Work, "ScrapeButton", _file);
			WaitFor ("Scraping 1 of 2");
			_user.Add ("ScrapeButton");
			WaitFor ("Done!");
			Assert.Contains ("Cancelling...", Screen ());
			Assert.Equal (new[] { "https://twitter.com/bob,bob", "https://twitter.com/carol,carol" }, File.ReadAllLines (_file));
			//the button is Scrape again: a click opens the save panel
			_user.Add ("ScrapeButton");
			End ();
			Assert.Equal (2, Regex.Matches (Screen (), "Save as").Count);
		}

		[Fact]
		public void GrabReadsThePageOfAHelperThatWritesManyWarnings ()
		{
			var helper = Path.GetTempPath () + Guid.NewGuid ();
			// The 200000 bytes on standard error exceed a usual pipe buffer, so the helper would
			// block unless stderr is drained while its page is read.
			File.WriteAllText (helper, "#!/bin/sh\nhead -c 200000 /dev/zero >&2\necho page\n");
			Process.Start ("chmod", "+x " + helper).WaitForExit ();
			var grab = Task.Run (() => new Grabby (helper).Grab (Friends));
			Assert.True (grab.Wait (10000));
			File.Delete (helper);
			Assert.Equal ("page\n", grab.Result);
		}

		[Fact]
		public void MakeFileSafeKeepsTheFolderAndEndsInCsv ()
		{
			Assert.Equal ("/tmp/twitter_com_lists=a.csv", MainWindowController.MakeFileSafe ("/tmp/twitter.com?lists=a.b"));
		}
	}
}
