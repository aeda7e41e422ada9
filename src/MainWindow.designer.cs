using MonoMac.Foundation;

namespace TwitterListScraper
{
	[Register ("MainWindow")]
	partial class MainWindow
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}

	partial class MainWindowController
	{
		[Outlet]
		MonoMac.AppKit.NSToolbar MainToolbar { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton ScrapeButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField UrlList { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton AltaRioButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ScrapeButton != null) {
				ScrapeButton.Dispose ();
				ScrapeButton = null;
			}

			if (UrlList != null) {
				UrlList.Dispose ();
				UrlList = null;
			}

			if (AltaRioButton != null) {
				AltaRioButton.Dispose ();
				AltaRioButton = null;
			}

			if (MainToolbar != null) {
				MainToolbar.Dispose ();
				MainToolbar = null;
			}
		}
	}
}
