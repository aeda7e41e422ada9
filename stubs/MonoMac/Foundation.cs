// MonoMac stand-in (Foundation, ObjCRuntime): the members TwitterListScraper calls, with no Objective-C runtime behind them
using System;

namespace MonoMac.Foundation
{
	public class NSObject : IDisposable
	{
		//one lock stands for the main thread
		internal static readonly object MainThread = new object ();

		/// <summary>
		/// Runs the action on the calling thread under a lock; MonoMac instead runs it on the main
		/// thread and waits.
		/// </summary>
		public void InvokeOnMainThread (Action action)
		{
			lock (MainThread)
				action ();
		}

		public virtual void AwakeFromNib ()
		{
		}

		public void Dispose ()
		{
		}
	}

	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector)
		{
		}
	}

	public class OutletAttribute : Attribute
	{
	}

	public class NSCoder : NSObject
	{
	}

	public class NSError : NSObject
	{
	}

	public class NSUrl : NSObject
	{
		public string Path { get; internal set; }
	}

	public class NSAttributedString : NSObject
	{
		public NSAttributedString (string str)
		{
			Value = str;
		}

		public string Value { get; private set; }
	}
}

namespace MonoMac.ObjCRuntime
{
	public class Selector
	{
		public Selector (string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
