// Stand-in for mshtml, Internet Explorer's document object model (a Windows COM library that no
// package serves): only the members that IE Ink calls, doing the work on HtmlAgilityPack.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace mshtml
{
	public interface IHTMLElementCollection : IEnumerable { }

	public interface IHTMLElement
	{
		string tagName { get; }
		object children { get; }
		object getAttribute(string strAttributeName, int lFlags);
		void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
		string outerHTML { get; }
		string innerHTML { get; set; }
	}

	public interface IHTMLScriptElement { string text { set; } string src { set; } }
	public interface IHTMLAnchorElement { string href { set; } }
	public interface IHTMLAreaElement { string href { set; } }
	public interface IHTMLImgElement { string src { set; } }

	public interface IHTMLDocument2
	{
		IHTMLElement body { get; }
		void write(string psarray);
		void close();
		IHTMLElementCollection scripts { get; }
		IHTMLElementCollection links { get; }
		IHTMLElementCollection images { get; }
		string charset { get; }
	}

	public interface IHTMLDocument3
	{
		IHTMLElementCollection getElementsByTagName(string v);
	}

	class HTMLElementCollection : IHTMLElementCollection
	{
		IEnumerable<HtmlNode> nodes;
		public HTMLElementCollection(IEnumerable<HtmlNode> nodes) { this.nodes = nodes.ToList(); }
		/// <summary>
		/// Each enumeration wraps the nodes in new HTMLElement objects, so the same element comes
		/// back as a different object every time, whereas mshtml hands out one element object per
		/// node.
		/// </summary>
		public IEnumerator GetEnumerator() { return nodes.Select(n => new HTMLElement(n)).GetEnumerator(); }
	}

	/// <summary>
	/// One element of the document; it answers for the specialised element interfaces too.
	/// </summary>
	class HTMLElement : IHTMLElement, IHTMLScriptElement, IHTMLAnchorElement, IHTMLAreaElement, IHTMLImgElement
	{
		HtmlNode node;
		public HTMLElement(HtmlNode node) { this.node = node; }
		public string tagName { get { return node.Name.ToUpperInvariant(); } }
		public object children { get { return new HTMLElementCollection(node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element)); } }
		public object getAttribute(string strAttributeName, int lFlags)
		{
			HtmlAttribute a = node.Attributes[strAttributeName];
			return a == null ? null : a.Value;
		}
		/// <summary>
		/// lFlags is ignored here and the name is looked up as HtmlAgilityPack looks it up, whereas
		/// in mshtml the flags choose, among other things, whether the name matches
		/// case-sensitively.
		/// </summary>
		public void setAttribute(string strAttributeName, object AttributeValue, int lFlags) { node.SetAttributeValue(strAttributeName, AttributeValue.ToString()); }
		public string outerHTML { get { return node.OuterHtml; } }
		public string innerHTML { get { return node.InnerHtml; } set { node.InnerHtml = value; } }
		public string text { set { node.InnerHtml = value; } }
		public string src { set { setAttribute("src", value, 0); } }
		public string href { set { setAttribute("href", value, 0); } }
	}

	public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument3
	{
		HtmlDocument document;
		StringBuilder written = new StringBuilder();

		public HTMLDocumentClass() { close(); }

		public void write(string psarray) { written.Append(psarray); }

		/// <summary>
		/// Parses what was written into a fresh document that always has html, head and body.
		/// </summary>
		public void close()
		{
			document = new HtmlDocument();
			document.LoadHtml(written.ToString());
			written.Clear();
			HtmlNode root = document.DocumentNode;
			HtmlNode html = Wrap(root, "html", n => true);
			if (html.Element("head") == null) html.PrependChild(document.CreateElement("head"));
			Wrap(html, "body", n => n.Name != "head");
		}

		/// <summary>
		/// Finds the child element named, or makes it and moves into it the children that fit.
		/// </summary>
		HtmlNode Wrap(HtmlNode parent, string name, Func<HtmlNode, bool> fits)
		{
			HtmlNode found = parent.Element(name);
			if (found != null) return found;
			found = document.CreateElement(name);
			foreach (HtmlNode child in parent.ChildNodes.Where(fits).ToList())
			{
				child.Remove();
				found.AppendChild(child);
			}
			return parent.AppendChild(found);
		}

		IEnumerable<HtmlNode> All { get { return document.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element); } }

		public IHTMLElementCollection getElementsByTagName(string v) { return new HTMLElementCollection(All.Where(n => n.Name == v.ToLowerInvariant())); }
		public IHTMLElement body { get { return new HTMLElement(All.First(n => n.Name == "body")); } }
		public IHTMLElementCollection scripts { get { return getElementsByTagName("script"); } }
		public IHTMLElementCollection images { get { return getElementsByTagName("img"); } }
		public IHTMLElementCollection links { get { return new HTMLElementCollection(All.Where(n => (n.Name == "a" || n.Name == "area") && n.Attributes["href"] != null)); } }

		/// <summary>
		/// The charset that the page declares, else the machine's default.
		/// </summary>
		public string charset
		{
			get
			{
				foreach (HtmlNode meta in All.Where(n => n.Name == "meta"))
				{
					string declared = meta.GetAttributeValue("charset", null);
					string content = meta.GetAttributeValue("content", "");
					int at = content.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
					if (declared == null && at >= 0) declared = content.Substring(at + 8);
					if (declared != null) return declared.Trim();
				}
				return Encoding.Default.WebName;
			}
		}
	}
}
