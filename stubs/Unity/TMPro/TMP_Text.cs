// Stand-in for TextMesh Pro's TMP_Text (the project's edited TextMeshPro): text, style values, and a text info laid out from the text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Base of both text components. Holds the text and its style values; textInfo is built from the
    /// text when read: rich-text tags are stripped from the visible characters, link spans are
    /// recorded, and characters are placed on a monospace grid (width fontSize * 0.5, line height
    /// fontSize) from the top-left of the RectTransform, wrapping at its width and breaking on '\n'.
    /// </summary>
    public abstract partial class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        float m_fontSize = 36;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }

        /// <summary>Characters, links and mesh colours of the current text, rebuilt when the text, size, colour or rectangle changed.</summary>
        public TMP_TextInfo textInfo
        {
            get { UpdateTextInfo(); return m_textInfo; }
        }

        /// <summary>True when a visible character lies outside the RectTransform.</summary>
        public bool isTextTruncated
        {
            get { UpdateTextInfo(); return m_truncated; }
        }

        /// <summary>Width of the widest line and height of all lines, as laid out in the rectangle.</summary>
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            UpdateTextInfo();
            return onlyVisibleCharacters ? m_renderedVisible : m_renderedAll;
        }

        /// <summary>Plain: the mesh is not drawn, so new vertex data has nowhere to go.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        /// <summary>Size the text takes unwrapped at the given font size, plus the margin.</summary>
        protected virtual Vector2 CalculatePreferredValues(float defaultFontSize, Vector2 marginSize, bool ignoreTextAutoSizing)
        {
            List<TMP_RichText.Glyph> glyphs = TMP_RichText.Parse(m_text, richText, null);
            int column = 0, widest = 0, lines = glyphs.Count > 0 ? 1 : 0;
            foreach (TMP_RichText.Glyph g in glyphs)
            {
                if (g.character == '\n') { lines++; column = 0; continue; }
                column++;
                if (column > widest) widest = column;
            }
            return new Vector2(widest * defaultFontSize * 0.5f + marginSize.x, lines * defaultFontSize + marginSize.y);
        }

        // Layout cache: rebuilt when any input differs from the last build, or when this is a copy
        // that took the cache of the object it was copied from.
        TMP_Text m_builtFor;
        TMP_TextInfo m_textInfo = new TMP_TextInfo();
        bool m_truncated;
        Vector2 m_renderedAll, m_renderedVisible;
        string m_builtText;
        bool m_builtRich;
        float m_builtSize, m_builtWidth = -1, m_builtHeight = -1;
        Color m_builtColor;

        void UpdateTextInfo()
        {
            RectTransform rt = transform as RectTransform;
            bool bounded = rt != null;
            Rect r = bounded ? rt.rect : new Rect(0, 0, 0, 0);
            Color c = color;
            if (ReferenceEquals(m_builtFor, this) && m_builtText == m_text && m_builtRich == richText && m_builtSize == m_fontSize && m_builtWidth == r.width && m_builtHeight == r.height
                && m_builtColor.r == c.r && m_builtColor.g == c.g && m_builtColor.b == c.b && m_builtColor.a == c.a)
            {
                return;
            }
            m_builtFor = this; m_builtText = m_text; m_builtRich = richText; m_builtSize = m_fontSize; m_builtWidth = r.width; m_builtHeight = r.height; m_builtColor = c;
            Layout(bounded, r, c);
        }

        void Layout(bool bounded, Rect r, Color c)
        {
            var links = new List<TMP_LinkInfo>();
            List<TMP_RichText.Glyph> glyphs = TMP_RichText.Parse(m_text, richText, links);
            int count = glyphs.Count;
            float w = m_fontSize * 0.5f, h = m_fontSize;
            bool wrap = bounded && r.width >= w && w > 0;

            // Line and column of each character; a line too wide breaks after its last space, or
            // before the character that does not fit when the line has no space.
            var lineOf = new int[count + 1];
            var colOf = new int[count + 1];
            int line = 0, col = 0, lineStart = 0, lastSpace = -1;
            for (int i = 0; i < count; i++)
            {
                char ch = glyphs[i].character;
                if (ch == '\n')
                {
                    lineOf[i] = line; colOf[i] = col;
                    line++; col = 0; lineStart = i + 1; lastSpace = -1;
                    continue;
                }
                if (wrap && col > 0 && (col + 1) * w > r.width && ch != ' ')
                {
                    line++; col = 0;
                    if (lastSpace >= lineStart)
                    {
                        for (int j = lastSpace + 1; j < i; j++) { lineOf[j] = line; colOf[j] = col++; }
                        lineStart = lastSpace + 1;
                    }
                    else
                    {
                        lineStart = i;
                    }
                    lastSpace = -1;
                }
                lineOf[i] = line; colOf[i] = col++;
                if (ch == ' ') lastSpace = i;
            }
            // The entry after the last character marks the end of the text, where a caret would stand.
            lineOf[count] = line; colOf[count] = col;

            float left = r.x, top = r.y + r.height;
            var info = new TMP_TextInfo();
            info.characterCount = count;
            info.characterInfo = new TMP_CharacterInfo[count + 1];
            float widestAll = 0, widestVisible = 0;
            int lastLine = -1;
            bool truncated = false;
            for (int i = 0; i <= count; i++)
            {
                bool end = i == count;
                char ch = end ? '\0' : glyphs[i].character;
                var ci = new TMP_CharacterInfo();
                ci.character = ch;
                ci.index = end ? m_text.Length : glyphs[i].index;
                ci.lineNumber = lineOf[i];
                ci.isVisible = !end && !char.IsWhiteSpace(ch);
                ci.materialReferenceIndex = 0;
                ci.vertexIndex = i * 4;
                float x0 = left + colOf[i] * w, x1 = x0 + (ch == '\n' || end ? 0 : w);
                float y1 = top - lineOf[i] * h, y0 = y1 - h;
                ci.bottomLeft = new Vector3(x0, y0, 0);
                ci.topLeft = new Vector3(x0, y1, 0);
                ci.topRight = new Vector3(x1, y1, 0);
                ci.bottomRight = new Vector3(x1, y0, 0);
                info.characterInfo[i] = ci;
                if (end) break;
                if (ch != '\n')
                {
                    float right = (colOf[i] + 1) * w;
                    if (right > widestAll) widestAll = right;
                    if (ci.isVisible && right > widestVisible) widestVisible = right;
                    if (lineOf[i] > lastLine) lastLine = lineOf[i];
                }
                if (ci.isVisible && bounded && ((colOf[i] + 1) * w > r.width + 0.001f || (lineOf[i] + 1) * h > r.height + 0.001f))
                {
                    truncated = true;
                }
            }
            int lineCount = count == 0 ? 0 : line + 1;
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;

            var mesh = new TMP_MeshInfo();
            mesh.colors32 = new Color32[(count + 1) * 4];
            Color32 c32 = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
            for (int i = 0; i < mesh.colors32.Length; i++) mesh.colors32[i] = c32;
            info.meshInfo = new[] { mesh };

            m_textInfo = info;
            m_truncated = truncated;
            m_renderedAll = new Vector2(widestAll, lineCount * h);
            m_renderedVisible = new Vector2(widestVisible, (lastLine + 1) * h);
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
        }
    }

    /// <summary>Splits text into the characters shown and the rich-text tags around them.</summary>
    internal static class TMP_RichText
    {
        internal struct Glyph
        {
            public char character;
            public int index;
        }

        static readonly HashSet<string> TagNames = new HashSet<string>
        {
            "b", "i", "u", "s", "color", "size", "link", "align", "mark", "sup", "sub", "font", "alpha", "cspace", "indent",
            "line-height", "line-indent", "lowercase", "uppercase", "smallcaps", "allcaps", "margin", "mspace", "nobr",
            "noparse", "page", "pos", "space", "sprite", "style", "voffset", "width", "rotate", "gradient", "material", "br"
        };

        /// <summary>
        /// Length of the tag starting at text[start] ('<' … '>'), or 0 when no known tag starts there.
        /// name is lower-case without '/', value is what follows '=' with quotes removed.
        /// </summary>
        internal static int TagAt(string text, int start, out string name, out string value, out bool closing)
        {
            name = null; value = null; closing = false;
            if (text[start] != '<') return 0;
            int end = -1;
            for (int i = start + 1; i < text.Length && i < start + 256; i++)
            {
                if (text[i] == '<') return 0;
                if (text[i] == '>') { end = i; break; }
            }
            if (end < 0) return 0;
            string inner = text.Substring(start + 1, end - start - 1);
            if (inner.StartsWith("/")) { closing = true; inner = inner.Substring(1); }
            if (inner.StartsWith("#") && inner.Length > 1 && !closing)
            {
                name = "color"; value = inner;
                return end - start + 1;
            }
            int cut = inner.IndexOfAny(new[] { '=', ' ' });
            name = (cut < 0 ? inner : inner.Substring(0, cut)).ToLowerInvariant();
            if (!TagNames.Contains(name)) return 0;
            if (cut >= 0 && inner[cut] == '=')
            {
                value = inner.Substring(cut + 1).Trim();
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                {
                    value = value.Substring(1, value.Length - 2);
                }
            }
            return end - start + 1;
        }

        /// <summary>The characters shown, each with its index in the text; links (when given a list) as spans of those characters.</summary>
        internal static List<Glyph> Parse(string text, bool rich, List<TMP_LinkInfo> links)
        {
            var glyphs = new List<Glyph>();
            int openLink = -1;
            for (int i = 0; i < text.Length; i++)
            {
                if (rich && text[i] == '<')
                {
                    string name, value;
                    bool closing;
                    int len = TagAt(text, i, out name, out value, out closing);
                    if (len > 0)
                    {
                        if (name == "br" && !closing)
                        {
                            glyphs.Add(new Glyph { character = '\n', index = i });
                        }
                        else if (name == "link" && links != null)
                        {
                            if (openLink >= 0) CloseLink(links, openLink, glyphs.Count);
                            openLink = -1;
                            if (!closing)
                            {
                                string id = value ?? "";
                                int idStart = text.IndexOf(id, i, len, StringComparison.Ordinal);
                                links.Add(new TMP_LinkInfo(id, glyphs.Count, idStart < 0 ? i : idStart));
                                openLink = links.Count - 1;
                            }
                        }
                        i += len - 1;
                        continue;
                    }
                }
                glyphs.Add(new Glyph { character = text[i], index = i });
            }
            if (openLink >= 0) CloseLink(links, openLink, glyphs.Count);
            return glyphs;
        }

        static void CloseLink(List<TMP_LinkInfo> links, int link, int characterCount)
        {
            TMP_LinkInfo l = links[link];
            l.linkTextLength = characterCount - l.linkTextfirstCharacterIndex;
            links[link] = l;
        }

        /// <summary>How many shown characters come before stringIndex in text.</summary>
        internal static int VisibleIndex(string text, int stringIndex, bool rich)
        {
            if (stringIndex <= 0) return 0;
            if (stringIndex > text.Length) stringIndex = text.Length;
            int count = 0;
            foreach (Glyph g in Parse(text, rich, null))
            {
                if (g.index >= stringIndex) break;
                count++;
            }
            return count;
        }

        /// <summary>The index in text after the shown character that starts at or after stringIndex (tags before it are passed over).</summary>
        internal static int NextPosition(string text, int stringIndex, bool rich)
        {
            foreach (Glyph g in Parse(text, rich, null))
            {
                if (g.index >= stringIndex)
                {
                    int next = g.index + 1;
                    if (g.character == '\n' && text[g.index] == '<')
                    {
                        string n, v; bool c;
                        next = g.index + TagAt(text, g.index, out n, out v, out c);
                    }
                    return next;
                }
            }
            return text.Length;
        }
    }
}
