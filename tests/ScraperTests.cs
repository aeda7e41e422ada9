using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TwitterListScraper.Tests
{
	//the program started from its entry point, the user at standard input
	public class ScraperTests : IDisposable
	{
		readonly BlockingCollection<string> _user = new BlockingCollection<string> ();
		readonly StringWriter _screen = new StringWriter ();
		Task _program;

		public void Dispose ()
		{
			_user.CompleteAdding ();
			_program?.Wait ();
		}

		class User : TextReader
		{
			public BlockingCollection<string> Lines;

			public override string ReadLine ()
			{
				string line;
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

		void End ()
		{
			_user.CompleteAdding ();
			_program.Wait ();
		}

		[Fact]
		public void StartsWithItsWindowAndEndsWithTheInput ()
		{
			Start ();
			End ();
			Assert.Equal ("Twitter List Scraper" + Environment.NewLine, Screen ());
		}
	}
}
