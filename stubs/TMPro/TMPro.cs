// Stand-in for TextMesh Pro (TMPro): text components that keep what the code sets, with a plain
// layout of the parsed text (rich-text tags removed, one quad per character along centred lines)
// behind GetParsedText, textInfo, meshInfo and textBounds.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public abstract class TMP_Text : Graphic
    {
        // Tags the text may carry; anything else between angle brackets is shown as written.
        static readonly Regex richTextTag = new Regex(@"<(/?(color|b|i|u|s|size|alpha|mark|sup|sub|font|align|cspace|mspace|voffset|nobr|lowercase|uppercase|smallcaps|indent|pos|rotate|style|link|line-height|margin|space|width)(=[^<>]*)?|#[0-9a-fA-F]{3,8}|br|sprite[^<>]*)>");
        // A sprite in the text is one character of the parsed text.
        const char SpriteChar = '\uFFFC';

        string textValue = "";
        float size = 36;
        bool changed = true;
        TMP_TextInfo info;

        public virtual string text { get => textValue; set { textValue = value; changed = true; } }
        public float fontSize { get => size; set { size = value; changed = true; } }
        public FontStyles fontStyle { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }

        /// <summary>World (or canvas) units per point of font size.</summary>
        protected abstract float unitsPerPoint { get; }

        public string GetParsedText() => richTextTag.Replace(textValue ?? "", m => m.Value == "<br>" ? "\n" : m.Value.StartsWith("<sprite") ? SpriteChar.ToString() : "");

        /// <summary>The layout of the current text; it is rebuilt, as the mesh is, once the text
        /// or the size has changed.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (changed || info == null || info.textComponent != this) ForceMeshUpdate();
                return info;
            }
        }

        /// <summary>Lays out the parsed text: each character is a quad of 4 vertices (bottom left,
        /// top left, top right, bottom right), 0.6 em wide (a sprite 1 em), lines 1 em high, each
        /// line centred on x = 0 and the block centred on y = 0.</summary>
        public void ForceMeshUpdate()
        {
            if (info == null || info.textComponent != this) info = new TMP_TextInfo { textComponent = this };
            changed = false;
            string parsed = GetParsedText();
            float em = size * unitsPerPoint;
            string[] lines = parsed.Split('\n');
            var chars = new TMP_CharacterInfo[parsed.Length];
            var vertices = new Vector3[parsed.Length * 4];
            int i = 0;
            for (int l = 0; l < lines.Length; l++)
            {
                float width = 0;
                foreach (char c in lines[l]) width += Advance(c, em);
                float x = -width / 2, top = lines.Length * em / 2 - l * em, bottom = top - em;
                int end = i + lines[l].Length + (l < lines.Length - 1 ? 1 : 0);
                for (; i < end; i++)
                {
                    char c = parsed[i];
                    float w = Advance(c, em);
                    chars[i] = new TMP_CharacterInfo
                    {
                        character = c, isVisible = !char.IsWhiteSpace(c), vertexIndex = i * 4, materialReferenceIndex = 0,
                    };
                    vertices[i * 4] = new Vector3(x, bottom);
                    vertices[i * 4 + 1] = new Vector3(x, top);
                    vertices[i * 4 + 2] = new Vector3(x + w, top);
                    vertices[i * 4 + 3] = new Vector3(x + w, bottom);
                    x += w;
                }
            }
            info.characterCount = parsed.Length;
            info.characterInfo = chars;
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices, mesh = new Mesh { vertices = (Vector3[])vertices.Clone() } } };
        }
        static float Advance(char c, float em) => c == '\n' ? 0 : c == SpriteChar ? em : 0.6f * em;

        /// <summary>Nothing is drawn: the mesh already holds the vertices it was given.</summary>
        public void UpdateGeometry(Mesh mesh, int index) { }

        /// <summary>The local box around the visible characters' quads.</summary>
        public Bounds textBounds
        {
            get
            {
                TMP_TextInfo ti = textInfo;
                Vector3[] v = ti.meshInfo[0].vertices;
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                for (int i = 0; i < ti.characterCount; i++)
                {
                    if (!ti.characterInfo[i].isVisible) continue;
                    x0 = Math.Min(x0, v[i * 4].x); y0 = Math.Min(y0, v[i * 4].y);
                    x1 = Math.Max(x1, v[i * 4 + 2].x); y1 = Math.Max(y1, v[i * 4 + 2].y);
                }
                if (x0 > x1) return new Bounds(Vector3.zero, Vector3.zero);
                return new Bounds(new Vector3((x0 + x1) / 2, (y0 + y1) / 2), new Vector3(x1 - x0, y1 - y0));
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
        // A 3D text: 10 points of font size make one world unit.
        protected override float unitsPerPoint => 0.1f;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        // A canvas text: one point of font size is one canvas unit.
        protected override float unitsPerPoint => 1f;
    }

    public class TMP_InputField : Behaviour
    {
        public string text { get; set; } = "";
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        /// <summary>A copy of each mesh's vertices, for effects that rebuild from the layout.</summary>
        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < meshInfo.Length; i++) copy[i].vertices = (Vector3[])meshInfo[i].vertices.Clone();
            return copy;
        }
    }
}
