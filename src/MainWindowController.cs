/*
 * Drives the scraping window. On Scrape it asks for a CSV save path, then on a background task
 * walks the pasted lines and keeps those that look like list member pages. Each one is fetched
 * through Grabby, which runs phantomjs, and profile links from the returned HTML are appended to a
 * shared StringBuilder. Progress and alerts are marshalled to the main thread. The same button
 * becomes Cancel, which sets a flag the loop checks before each line. When the loop ends, Finish
 * writes the collected rows to the chosen file once and restores the controls.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using CsQuery;
using System.Diagnostics;
using System.Reflection;

namespace TwitterListScraper
{
	public partial class MainWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
		#endregion
	}

	[Register ("MainWindowController")]
	public partial class MainWindowController : NSWindowController
	{
		/// <summary>
		/// _cancelled is set on the main thread and read by the background loop; _finished stops
		/// Finish from writing the file twice in one run.
		/// </summary>
		private bool _cancelled;
		private bool _finished;
		private string _file;

		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Static, so every controller instance shares it; it is recreated at the start of each
		/// run.
		/// </summary>
		private static StringBuilder _results;

		private NSProgressIndicator _processIndicator;
		private NSToolbarItem _processIndicatorItem;
		private Grabby _grabby;

		#region Constructors
		// Called when created from unmanaged code
		public MainWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public MainWindowController () : base ("MainWindow")
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}
		#endregion
		
		//strongly typed window accessor
		public new MainWindow Window {
			get {
				return (MainWindow)base.Window;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			Window.Center ();

			//create our webclient (this uses another executable to download URLs)
			var path = Assembly.GetExecutingAssembly ().Location;
			var directory = System.IO.Path.GetDirectoryName (path);
			// Maps the bundle's MonoBundle folder to its sibling Resources folder, where phantomjs
			// is expected; Grabby also looks for scraper.js beside it.
			var resources = directory.Replace ("MonoBundle", "Resources");
			_grabby = new Grabby (Path.Combine (resources, "phantomjs"));

			// Routes the URL field's editing commands through handleCommandSelectors, so Return
			// inserts a newline in the list.
			UrlList.DoCommandBySelector = handleCommandSelectors;

			FindAndHideProgress ();

			//altaRioButton hypertext click handler
			AltaRioButton.Activated += (sender,e) => 
				Process.Start ("http://altario.example");

			//scrapeButton click handler
			ScrapeButton.Activated += (sender, e) => 
				Scrape ();
		}

		/// <summary>
		/// Scrape the specified URLs
		/// </summary>
		private void Scrape ()
		{
			var title = ScrapeButton.Title;

			//cancel
			if (title != "Scrape") {
				_cancelled = true;
				// The token only matters before the task starts; a running loop stops through
				// _cancelled at its next line.
				_cancellationTokenSource.Cancel ();
				UpdateProgress ("Cancelling...");
				InvokeOnMainThread (delegate {
					// Stays disabled until the task's finally block re-enables it.
					ScrapeButton.Enabled = false;
				});
				return;
			}

			if (string.IsNullOrEmpty (UrlList.StringValue)) {
				Alert ("Please one or mores URLs!");
				return;
			}

			_file = string.Empty;
			var suggestedFileName = "member-list-results-" + DateTime.Now.ToString ("yyMMddHmmss") + ".csv";
				
			//display save panel
			using (var savepanel = NSSavePanel.SavePanel) {
				savepanel.AllowedFileTypes = new string[] { "csv" };
				savepanel.NameFieldStringValue = suggestedFileName;
				// RunModal returns 0 when the user cancels the panel, so no run starts.
				int result = savepanel.RunModal ();
				if (result == 0)
					return;
				_file = savepanel.Url.Path;
			}

			_results = new StringBuilder ();
			_cancelled = false;
			_finished = false;

			ScrapeButton.Title = "Cancel";
			_cancellationTokenSource = new CancellationTokenSource ();
			var token = _cancellationTokenSource.Token;
			// Splits on the platform newline and drops blank lines; three URLs with a blank line
			// between them give a total of 3.
			var lines = UrlList.StringValue.Split (new string [] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			int total = lines.Length;
			UrlList.Enabled = false;

			//fire it up
			StartProgress ();
			Task.Factory.StartNew (() => {
				try {
					//allow user to cancel
					UpdateProgress ("Starting");
					int i = 0;
					foreach (var line in lines) {
						if (_cancelled) {
							break;
						}
						// A line must contain //twitter.com/, /lists/ and /members, ignoring case.
						// Skipped lines are not counted, so i can end below total.
						if (line.IndexOf ("//twitter.com/", StringComparison.OrdinalIgnoreCase) == -1) {
							continue;
						}
						if (line.IndexOf ("/lists/", StringComparison.OrdinalIgnoreCase) == -1) {
							continue;
						}
						if (line.IndexOf ("/members", StringComparison.OrdinalIgnoreCase) == -1) {
							continue;
						}
						i++;
						UpdateProgress (string.Format ("Scraping {0} of {1}", i, total));
						Scrape (line.Trim ());
						// Pauses one second between fetches.
						Thread.Sleep (1000);
					}

					UpdateProgress ("Finished");
					// Also reached after a cancel, so the rows gathered so far are still written.
					Finish ();
				} 
				catch (Exception ex) {
					Alert ("Error: " + ex.Message);
				}
				finally {
					// Runs after success or an exception, so the controls are re-enabled even when
					// a run fails.
					InvokeOnMainThread (delegate {
						HideProgress ();
						ScrapeButton.Enabled = true;
						UrlList.Enabled = true;
					});
				}
			}
			, token);
		}

		#region UrlList handler for allowing pasting/return
		/// <summary>
		/// Returning true marks the command as handled. The noop: branch inserts the pasteboard's
		/// plain string at the cursor but returns false.
		/// </summary>
		private bool handleCommandSelectors (NSControl control, NSTextView textView, Selector commandSelector)
		{
			bool result = false;
			if (commandSelector.Name == "noop:") {
				var s = NSPasteboard.GeneralPasteboard.GetStringForType ("NSStringPboardType");
				var str = new NSAttributedString (s);
				textView.InsertText (str);
			}
			else if (commandSelector.Name == "insertNewline:") {
				result = true;
				var str = new NSAttributedString ("\n");
				textView.InsertText (str);
			}
			return result;
		}
		#endregion

		#region Progress helpers
		/// <summary>
		/// Keeps the toolbar item whose view is an NSProgressIndicator. HideProgress and the other
		/// helpers use both fields, so the toolbar must contain such an item.
		/// </summary>
		private void FindAndHideProgress ()
		{
			MainToolbar.Visible = false;
			var items = MainToolbar.Items;
			foreach (var item in items) {
				var view = item.View;
				if (view == null)
					continue;
				if (!(view is NSProgressIndicator))
					continue;
				this._processIndicator = view as NSProgressIndicator;
				this._processIndicator.Hidden = true;
				this._processIndicatorItem = item;
			}
			HideProgress ();
			MainToolbar.AllowsUserCustomization = false;
			MainToolbar.SizeMode = NSToolbarSizeMode.Small;
		}

		private void HideProgress ()
		{
			this._processIndicator.Hidden = true;
			this._processIndicatorItem.Label = string.Empty;
			MainToolbar.Visible = false;
		}
		private void StartProgress ()
		{
			MainToolbar.Visible = true;
			// UpdateProgress adds 1 per message. A run with five matching URLs reaches 7:
			// Starting, five Scraping messages and Finished.
			this._processIndicator.MinValue = 0;
			this._processIndicator.MaxValue = 100;
			this._processIndicator.DoubleValue = 0;
			this._processIndicator.Hidden = false;
			this._processIndicator.UsesThreadedAnimation = true;
			this._processIndicator.StartAnimation (this);
			this._processIndicatorItem.Label = "Starting scraper";
		}

		private void UpdateProgress (string message)
		{
			InvokeOnMainThread (delegate {
				// Once Cancelling is shown it stays, and later messages only advance the bar.
				if (_processIndicatorItem.Label.IndexOf ("Cancelling") == -1) {
					_processIndicatorItem.Label = message;
				}
				_processIndicator.IncrementBy (1);
			});
		}
		#endregion

		#region Results helpers
		/// <summary>
		/// Keeps the directory, drops the extension, turns scheme text, slashes, question marks,
		/// dots and invalid characters in the name into underscores, then appends .csv; reports/a
		/// b?c gives reports/a b_c.csv.
		/// </summary>
		public static string MakeFileSafe (string fileName)
		{
			var directory = Path.GetDirectoryName (fileName);
			var fileNamePart = Path.GetFileNameWithoutExtension (fileName);
			fileNamePart = fileNamePart.Replace ("https://", string.Empty)
				.Replace ("http://", string.Empty)
				.Replace ("/", "_")
				.Replace ("?", "_")
				.Replace (".", "_"); 
			fileNamePart = Path.GetInvalidFileNameChars ().Aggregate (fileNamePart, 
				(string current, char lDisallowed) => current.Replace (lDisallowed.ToString (), "_"));
			fileNamePart = Path.GetInvalidPathChars ().Aggregate (fileNamePart, 
				(string current, char lDisallowed) => current.Replace (lDisallowed.ToString (), "_"));
			return Path.Combine (directory, fileNamePart + ".csv");
		}

		private void Finish ()
		{
			// Makes the file write happen at most once per run.
			if (_finished)
				return;
			_finished = true;
			// Called from the background task, so the file is written off the main thread before
			// the UI is updated.
			File.WriteAllText (_file, _results.ToString ());
			InvokeOnMainThread (delegate {
				HideProgress ();
				ScrapeButton.Enabled = true;
				ScrapeButton.Title = "Scrape";
				UrlList.Enabled = true;
				Alert ("Done!");
			});
		}

		/// <summary>
		/// Scrape http://twitter.com/*/lists/*/members
		/// </summary>
		/// <param name="line">Line.</param>
		private void Scrape (string line)
		{
			try {
				var html = _grabby.Grab (line);
				if (string.IsNullOrEmpty (html))
					return;
				var dom = CQ.Create (html);
				var people = dom.Select ("li.js-stream-item a.js-user-profile-link");
				foreach (var person in people) {
					_results.AppendLine (string.Format ("https://twitter.com{0},{1}", person.GetAttribute ("href"), person.GetAttribute ("href").Replace ("/", string.Empty)));
				}
			}
			catch (Exception ex) {
				// An error on one URL shows an alert, and the loop moves on to the next line.
				Alert ("Error: " + ex.Message);
			}
		}
		#endregion

		#region Messages
		private void Alert (string message)
		{
			// Marshals to the main thread, so the background task can call this; the alert shows
			// as a sheet on the window.
			InvokeOnMainThread (delegate {
				var alert = NSAlert.WithMessage (message, "OK", string.Empty, string.Empty, string.Empty);
				alert.BeginSheet (Window);
			});	
		}

		private void Error (NSError error)
		{
			InvokeOnMainThread (delegate {
				var alert = NSAlert.WithError (error);
				alert.BeginSheet (Window);
			});
		}
		#endregion
	}
}
