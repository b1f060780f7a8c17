/*
 * A single regex splits the HTML into comments, tags and text, and the tokens are processed in
 * order against one ConverterState. The state keeps the current paragraph, created only when
 * content first arrives, and a stack of open inline elements; new content always goes into the
 * innermost open element, or into the paragraph when none is open. Block tags clear the paragraph
 * and the stack, so the next content starts a fresh paragraph. Attributes are parsed only for img.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Valrivan.ZenlaLia.Utils.Document
{
    /// <summary>
    /// Output forms of HtmlToDocumentConverter.
    /// </summary>
    public enum HtmlToDocumentOutput
    {
        /// <summary>A FlowDocument in XAML.</summary>
        Xaml
    }

    /// <summary>
    /// Converts simple HTML into a FlowDocument: p and div start paragraphs; br is a LineBreak;
    /// b/strong, i/em and u become Bold, Italic and Underline; img becomes an InlineUIContainer
    /// holding an Image whose Source is the src; text is a Run. Other tags are dropped, their text
    /// kept; comments are dropped. Unclosed or stray tags are tolerated; a new paragraph closes the
    /// inline tags still open.
    /// </summary>
    public static class HtmlToDocumentConverter
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Alternatives in order: a comment, matched lazily up to its first "--&gt;"; a tag, where
        /// group 1 is the slash of a closing tag, group 2 the name and group 3 the rest up to
        /// "&gt;"; otherwise a text run or a lone "&lt;". Example: "a &lt; b" yields "a ", "&lt;"
        /// and " b" as text.
        /// </summary>
        private static readonly Regex TokenRegex = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|([^<]+|<)", RegexOptions.Singleline);

        /// <summary>
        /// Values may be double-quoted, single-quoted or bare; groups 2, 3 and 4 hold whichever
        /// form matched.
        /// </summary>
        private static readonly Regex AttributeRegex = new Regex(@"([a-zA-Z_:][-a-zA-Z0-9_:.]*)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");

        private static readonly Dictionary<string, string> InlineTags = new Dictionary<string, string>
        {
            { "b", "Bold" }, { "strong", "Bold" }, { "i", "Italic" }, { "em", "Italic" },
            { "u", "Underline" }
        };

        /// <summary>
        /// The FlowDocument root element for <paramref name="html"/>; it declares the WPF
        /// presentation namespace as its default xmlns.
        /// </summary>
        public static XElement ToDocument(string html, HtmlToDocumentOutput output)
        {
            // The xmlns attribute is added explicitly so the serialized root declares the
            // presentation namespace as default.
            var state = new ConverterState(new XElement(Ns + "FlowDocument", new XAttribute("xmlns", Ns.NamespaceName)));
            foreach (Match token in TokenRegex.Matches(html ?? string.Empty))
            {
                if (token.Value.StartsWith("<!--"))
                {
                    continue;
                }
                // Group 2 matches only in the tag alternative, so everything else, including a
                // lone "<", is text; entities are decoded, so "&amp;" becomes "&".
                if (!token.Groups[2].Success)
                {
                    state.AddText(WebUtility.HtmlDecode(token.Value));
                    continue;
                }
                var tag = token.Groups[2].Value.ToLowerInvariant();
                bool closing = token.Groups[1].Value == "/";
                // Opening and closing p or div both end the paragraph, so "<p>a</p>b" gives two
                // paragraphs.
                if (tag == "p" || tag == "div")
                {
                    state.EndParagraph();
                }
                else if (tag == "br" && !closing)
                {
                    state.Add(new XElement(Ns + "LineBreak"));
                }
                else if (tag == "img" && !closing)
                {
                    state.Add(ToImage(ParseAttributes(token.Groups[3].Value)));
                }
                else if (InlineTags.ContainsKey(tag))
                {
                    if (closing)
                    {
                        state.Close(tag);
                    }
                    else
                    {
                        state.Open(tag, new XElement(Ns + InlineTags[tag]));
                    }
                }
            }
            return state.Root;
        }

        /// <summary>
        /// Names are case-insensitive and a later duplicate overwrites an earlier one, so SRC is
        /// found as src.
        /// </summary>
        private static Dictionary<string, string> ParseAttributes(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in AttributeRegex.Matches(text))
            {
                var value = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Value;
                result[match.Groups[1].Value] = WebUtility.HtmlDecode(value);
            }
            return result;
        }

        private static XElement ToImage(Dictionary<string, string> attributes)
        {
            var image = new XElement(Ns + "Image");
            string value;
            double size;
            if (attributes.TryGetValue("src", out value))
            {
                image.SetAttributeValue("Source", value);
            }
            foreach (var dimension in new[] { "Width", "Height" })
            {
                // "px" is stripped, so width="120px" gives 120; width="50%" fails to parse and the
                // attribute is skipped.
                if (attributes.TryGetValue(dimension, out value) && double.TryParse(value.Replace("px", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                {
                    image.SetAttributeValue(dimension, size);
                }
            }
            // The Image is wrapped because a paragraph's inline content holds UI elements only
            // through an InlineUIContainer.
            return new XElement(Ns + "InlineUIContainer", image);
        }

        /// <summary>
        /// The paragraph being filled and the inline elements open in it.
        /// </summary>
        private class ConverterState
        {
            private readonly List<KeyValuePair<string, XElement>> _open = new List<KeyValuePair<string, XElement>>();
            private XElement _paragraph;

            public ConverterState(XElement root)
            {
                Root = root;
            }

            public XElement Root { get; private set; }

            public void AddText(string text)
            {
                // Collapses each whitespace run to one space, as HTML does: "a\n\n  b" becomes "a
                // b".
                text = Regex.Replace(text, @"[ \t\r\n\f]+", " ");
                // Whitespace-only text outside a paragraph is dropped, so gaps between block tags
                // create no empty paragraphs; inside a paragraph it stays as a space.
                if (_paragraph == null && string.IsNullOrWhiteSpace(text))
                {
                    return;
                }
                Add(new XElement(Ns + "Run", new XAttribute("Text", text)));
            }

            public void Add(XElement inline)
            {
                if (_paragraph == null)
                {
                    _paragraph = new XElement(Ns + "Paragraph");
                    Root.Add(_paragraph);
                }
                // The innermost open inline takes the content, so "<b><i>x" nests the Run in
                // Italic inside Bold.
                var container = _open.Count > 0 ? _open[_open.Count - 1].Value : _paragraph;
                container.Add(inline);
            }

            public void Open(string tag, XElement inline)
            {
                Add(inline);
                _open.Add(new KeyValuePair<string, XElement>(tag, inline));
            }

            public void Close(string tag)
            {
                // Searches from the end, and everything opened after the match closes too: in
                // "<b><i>x</b>y" both close and "y" goes straight into the paragraph. A close with
                // no matching open does nothing.
                var index = _open.FindLastIndex(x => x.Key == tag);
                if (index >= 0)
                {
                    _open.RemoveRange(index, _open.Count - index);
                }
            }

            public void EndParagraph()
            {
                // The stack is cleared too, so inline tags never continue into the next paragraph.
                _paragraph = null;
                _open.Clear();
            }
        }
    }
}
