// Stand-in for Android.Text, Android.Text.Method and Android.Text.Style (Mono.Android): HTML turned
// into plain text with its links kept as URLSpans, spannable strings, and text-change arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63,
    }

    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveInclusive = 34,
    }

    public interface ISpanned : ICharSequence { }

    public interface ISpannable : ISpanned { }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        // Tags dropped (line breaks for <br> and block ends), entities decoded, <a href> kept as URLSpan.
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            // The flags are ignored: a closing p or div always adds two line breaks, where
            // Android's compact mode uses one, and formatting tags such as b or i give no spans.
            var text = new StringBuilder();
            var spans = new List<(Java.Lang.Object Span, int Start, int End)>();
            var open = new Stack<(string Href, int Start)>();
            foreach (Match token in Regex.Matches(source ?? "", @"<(/?)(\w+)([^>]*)>|[^<]+|<", RegexOptions.Singleline))
            {
                if (!token.Groups[2].Success)
                {
                    text.Append(WebUtility.HtmlDecode(Regex.Replace(token.Value, @"\s+", " ")));
                    continue;
                }
                var closing = token.Groups[1].Value == "/";
                var tag = token.Groups[2].Value.ToLowerInvariant();
                if (tag == "br")
                    text.Append('\n');
                else if ((tag == "p" || tag == "div") && closing)
                    text.Append("\n\n");
                else if (tag == "a" && !closing)
                    open.Push((Regex.Match(token.Groups[3].Value, "href\\s*=\\s*[\"']([^\"']*)[\"']").Groups[1].Value, text.Length));
                else if (tag == "a" && open.Count > 0)
                {
                    var (href, start) = open.Pop();
                    spans.Add((new Android.Text.Style.URLSpan(WebUtility.HtmlDecode(href)), start, text.Length));
                }
            }
            // Trailing line breaks are trimmed, where Android's FromHtml keeps those left by a
            // final block.
            var result = new SpannableString(new Java.Lang.String(text.ToString().TrimEnd('\n')));
            foreach (var (span, start, end) in spans)
                result.SetSpan(span, start, Math.Min(end, result.Length()), SpanTypes.ExclusiveExclusive);
            return result;
        }
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string text;
        readonly List<(Java.Lang.Object Span, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(ICharSequence source)
        {
            text = source?.ToString() ?? "";
            if (source is SpannableString spanned)
                spans.AddRange(spanned.spans);
        }

        public int Length() => text.Length;

        public Java.Lang.Object[] GetSpans(int start, int end, Class type) =>
            spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.Span))).Select(s => s.Span).ToArray();

        public int GetSpanStart(Java.Lang.Object what) => spans.FirstOrDefault(s => s.Span == what).Span == null ? -1 : spans.First(s => s.Span == what).Start;

        public int GetSpanEnd(Java.Lang.Object what) => spans.FirstOrDefault(s => s.Span == what).Span == null ? -1 : spans.First(s => s.Span == what).End;

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => s.Span == what);

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            RemoveSpan(what);
            spans.Add((what, start, end));
        }

        public override string ToString() => text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs(string text) { Text = text; }

        public IEnumerable<char> Text { get; }
    }

    public class TextPaint : Java.Lang.Object
    {
        internal TextPaint() { }

        public bool UnderlineText { get; set; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        LinkMovementMethod() { }

        /// <summary>
        /// Does nothing with taps, so links are not followed in this stub.
        /// </summary>
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public class URLSpan : CharacterStyle
    {
        public URLSpan(string url) { URL = url; }

        public string URL { get; }

        /// <summary>
        /// Only underlines; the real URLSpan also sets the paint to the link colour.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds) => ds.UnderlineText = true;
    }
}
