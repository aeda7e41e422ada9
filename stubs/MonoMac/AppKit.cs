// MonoMac stand-in (AppKit): no screen. NSApplication.Main loads MainMenu.xib, then takes the user's actions
// from standard input, a line each: "NAME" clicks the outlet NAME, "NAME TEXT" pastes TEXT into it and presses Return.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
	public class NSApplication : NSObject
	{
		public NSApplicationDelegate Delegate { get; set; }

		/// <summary>
		/// Does nothing here; in MonoMac, Init sets up the Cocoa runtime before any other AppKit
		/// call.
		/// </summary>
		public static void Init ()
		{
		}

		/// <summary>
		/// Loops over lines of standard input instead of running the Cocoa event loop; when input
		/// ends it returns, or sleeps forever if the delegate says not to terminate.
		/// </summary>
		public static void Main (string[] args)
		{
			var app = new NSApplication ();
			Nib.Load ("MainMenu", app);
			app.Delegate.FinishedLaunching (app);
			string line;
			while ((line = Console.ReadLine ()) != null) {
				var words = line.Split (new[] { ' ' }, 2);
				NSObject outlet;
				var control = Nib.Outlets.TryGetValue (words [0], out outlet) ? outlet as NSControl : null;
				if (control == null)
					continue;
				lock (MainThread) {
					if (words.Length == 1) {
						control.PerformClick (app);
						continue;
					}
					NSPasteboard.GeneralPasteboard.SetStringForType (words [1], "NSStringPboardType");
					var editor = new NSTextView { Control = control };
					foreach (var name in new[] { "noop:", "insertNewline:" })
						control.DoCommandBySelector?.Invoke (control, editor, new Selector (name));
				}
			}
			//the window is closed
			if (!app.Delegate.ApplicationShouldTerminateAfterLastWindowClosed (app))
				Thread.Sleep (Timeout.Infinite);
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void FinishedLaunching (NSObject notification)
		{
		}

		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return false;
		}
	}

	public class NSView : NSObject
	{
		public bool Hidden { get; set; }
	}

	public class NSControl : NSView
	{
		public string StringValue { get; set; } = string.Empty;
		public bool Enabled { get; set; } = true;
		public Func<NSControl, NSTextView, Selector, bool> DoCommandBySelector { get; set; }
		public event EventHandler Activated;

		public void PerformClick (NSObject sender)
		{
			if (Enabled)
				Activated?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSButton : NSControl
	{
		public string Title { get; set; }
	}

	public class NSTextField : NSControl
	{
	}

	public class NSTextView : NSView
	{
		internal NSControl Control;

		public void InsertText (NSObject insertString)
		{
			Control.StringValue += ((NSAttributedString)insertString).Value;
		}
	}

	public class NSProgressIndicator : NSView
	{
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public double DoubleValue { get; set; }
		public bool UsesThreadedAnimation { get; set; }

		/// <summary>
		/// Empty here, while MonoMac starts the indicator's animation.
		/// </summary>
		public void StartAnimation (NSObject sender)
		{
		}

		public void IncrementBy (double delta)
		{
			DoubleValue += delta;
		}
	}

	public class NSWindow : NSObject
	{
		public NSWindow (IntPtr handle)
		{
		}

		public NSWindow (NSCoder coder)
		{
		}

		public string Title { get; set; }

		public void Center ()
		{
		}

		/// <summary>
		/// Only writes the title to standard output, where MonoMac shows the window and makes it
		/// key.
		/// </summary>
		public void MakeKeyAndOrderFront (NSObject sender)
		{
			Console.WriteLine (Title);
		}
	}

	public class NSWindowController : NSObject
	{
		string windowNibName;
		NSWindow window;

		public NSWindowController (IntPtr handle)
		{
		}

		public NSWindowController (NSCoder coder)
		{
		}

		public NSWindowController (string windowNibName)
		{
			this.windowNibName = windowNibName;
		}

		public NSWindow Window {
			get {
				if (window == null)
					Nib.Load (windowNibName, this);
				return window;
			}
			set {
				window = value;
			}
		}
	}

	public enum NSToolbarSizeMode
	{
		Small
	}

	public class NSToolbar : NSObject
	{
		public bool Visible { get; set; }
		public NSToolbarItem[] Items { get; set; }
		public bool AllowsUserCustomization { get; set; }
		public NSToolbarSizeMode SizeMode { get; set; }
	}

	public class NSToolbarItem : NSObject
	{
		string label;

		public NSView View { get; set; }

		public string Label {
			get {
				return label;
			}
			set {
				label = value;
				if (!string.IsNullOrEmpty (value))
					Console.WriteLine (value);
			}
		}
	}

	public class NSSavePanel : NSObject
	{
		public static NSSavePanel SavePanel {
			get {
				return new NSSavePanel ();
			}
		}

		public string[] AllowedFileTypes { get; set; }
		public string NameFieldStringValue { get; set; }
		public NSUrl Url { get; private set; }

		/// <summary>
		/// Reads the path from standard input instead of showing a modal panel; an empty line takes
		/// NameFieldStringValue, and end of input returns 0 as a cancelled panel would.
		/// </summary>
		public int RunModal ()
		{
			Console.WriteLine ("Save as ({0}):", NameFieldStringValue);
			var line = Console.ReadLine ();
			if (line == null)
				return 0;
			Url = new NSUrl { Path = Path.GetFullPath (line == string.Empty ? NameFieldStringValue : line) };
			return 1;
		}
	}

	public class NSAlert : NSObject
	{
		public string MessageText { get; set; }

		/// <summary>
		/// Keeps only the message and drops the button titles and informative text, which MonoMac's
		/// alert shows.
		/// </summary>
		public static NSAlert WithMessage (string message, string defaultButton, string alternateButton, string otherButton, string full)
		{
			return new NSAlert { MessageText = message };
		}

		public static NSAlert WithError (NSError error)
		{
			return new NSAlert { MessageText = error.ToString () };
		}

		/// <summary>
		/// Writes the message to standard output rather than showing a sheet on the window.
		/// </summary>
		public void BeginSheet (NSWindow window)
		{
			Console.WriteLine (MessageText);
		}
	}

	public class NSPasteboard : NSObject
	{
		public static readonly NSPasteboard GeneralPasteboard = new NSPasteboard ();

		readonly Dictionary<string, string> strings = new Dictionary<string, string> ();

		public void SetStringForType (string str, string type)
		{
			strings [type] = str;
		}

		public string GetStringForType (string type)
		{
			string str;
			strings.TryGetValue (type, out str);
			return str;
		}
	}

	/// <summary>
	/// Loads a .xib from the program's folder: an object for each element with an id and a class known here, then its outlets
	/// </summary>
	static class Nib
	{
		//every outlet that was set, by name: the controls the user can reach
		internal static readonly Dictionary<string, NSObject> Outlets = new Dictionary<string, NSObject> ();

		public static void Load (string name, NSObject owner)
		{
			var xib = XDocument.Load (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, name + ".xib"));
			var objects = new Dictionary<string, NSObject> ();
			foreach (var e in xib.Descendants ().Where (e => e.Attribute ("id") != null)) {
				var obj = (string)e.Attribute ("id") == "-2" ? owner : Create (e);
				if (obj != null)
					objects [(string)e.Attribute ("id")] = obj;
			}
			Func<XElement, NSObject> of = e => objects [(string)e.Attribute ("id")];
			foreach (var e in xib.Descendants ().Where (e => objects.ContainsKey ((string)e.Attribute ("id") ?? string.Empty))) {
				switch (of (e)) {
				case NSWindow window:
					window.Title = (string)e.Attribute ("title");
					break;
				case NSButton button:
					button.Title = (string)e.Element ("buttonCell").Attribute ("title");
					break;
				case NSToolbarItem item:
					item.Label = (string)e.Attribute ("label");
					item.View = (NSView)of (e.Elements ().First (view => (string)view.Attribute ("key") == "view"));
					break;
				case NSToolbar toolbar:
					toolbar.Items = e.Descendants ("toolbarItem").Where (item => item.Attribute ("id") != null).Select (of).Cast<NSToolbarItem> ().ToArray ();
					break;
				}
			}
			foreach (var outlet in xib.Descendants ("outlet")) {
				var source = of (outlet.Parent.Parent);
				var target = objects [(string)outlet.Attribute ("destination")];
				var property = (string)outlet.Attribute ("property");
				source.GetType ().GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.First (info => info.CanWrite && info.Name.Equals (property, StringComparison.OrdinalIgnoreCase))
					.SetValue (source, target);
				Outlets [property] = target;
			}
			foreach (var obj in objects.Values)
				obj.AwakeFromNib ();
		}

		static NSObject Create (XElement e)
		{
			//a customClass is the class registered under that name, else element textField is NSTextField and so on
			var customClass = (string)e.Attribute ("customClass");
			var type = customClass == null ? typeof (Nib).Assembly.GetType ("MonoMac.AppKit.NS" + char.ToUpper (e.Name.LocalName [0]) + e.Name.LocalName.Substring (1))
				: AppDomain.CurrentDomain.GetAssemblies ()
					.Where (assembly => assembly.GetReferencedAssemblies ().Any (reference => reference.Name == "MonoMac"))
					.SelectMany (assembly => assembly.GetTypes ())
					.FirstOrDefault (t => t.GetCustomAttributes<RegisterAttribute> (false).Any (register => register.Name == customClass));
			if (type == null)
				return null;
			//made with its NSCoder constructor where it has one, as when created from a XIB file
			if (type.GetConstructor (new[] { typeof (NSCoder) }) != null)
				return (NSObject)Activator.CreateInstance (type, new NSCoder ());
			return (NSObject)Activator.CreateInstance (type);
		}
	}
}
