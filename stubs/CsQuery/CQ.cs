// CsQuery stand-in: CQ.Create and Select handed on to AngleSharp's HTML parser and QuerySelectorAll
using System.Collections.Generic;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;

namespace CsQuery
{
	public class CQ : List<IElement>
	{
		public static CQ Create (string html)
		{
			return new CQ { new HtmlParser ().ParseDocument (html).DocumentElement };
		}

		public CQ Select (string selector)
		{
			var selection = new CQ ();
			foreach (var element in this)
				selection.AddRange (element.QuerySelectorAll (selector));
			return selection;
		}
	}
}
