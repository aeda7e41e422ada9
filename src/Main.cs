/*
 * Starts the Cocoa application. Once launching finishes, it creates the main window controller and
 * shows its window in front; closing the last window quits the app.
 */
using System.Runtime.CompilerServices;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace TwitterListScraper
{
	class MainClass
	{
		static void Main (string[] args)
		{
			// Init must run before Main starts the event loop.
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
	
	// The name AppDelegate is referenced in the MainMenu.xib file.
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		MainWindowController mainWindowController;
		
		public AppDelegate ()
		{
		}
		
		public override void FinishedLaunching (NSObject notification)
		{
			mainWindowController = new MainWindowController ();
			mainWindowController.Window.MakeKeyAndOrderFront (this);
		}
		
		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}
	}
}
