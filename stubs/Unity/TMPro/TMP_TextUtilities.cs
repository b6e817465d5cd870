// Stand-in for TextMesh Pro's TMP_TextUtilities: links and caret places found from TMP_Text's laid-out characters.
using UnityEngine;

namespace TMPro
{
    public enum CaretPosition
    {
        None,
        Left,
        Right
    }

    /// <summary>
    /// Positions are taken as world positions on the canvas (an overlay canvas, where screen and
    /// world agree) and brought into the text's local space; the camera is not used.
    /// </summary>
    public static class TMP_TextUtilities
    {
        /// <summary>Index of the link whose characters contain the position, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            TMP_TextInfo info = text.textInfo;
            Vector3 p = text.transform.InverseTransformPoint(position);
            for (int l = 0; l < info.linkCount; l++)
            {
                TMP_LinkInfo link = info.linkInfo[l];
                for (int i = link.linkTextfirstCharacterIndex; i < link.linkTextfirstCharacterIndex + link.linkTextLength && i < info.characterCount; i++)
                {
                    if (Contains(info.characterInfo[i], p)) return l;
                }
            }
            return -1;
        }

        /// <summary>The edited addition: the id of the link under the position, or null.</summary>
        public static string FindLinkAtMousePosition(TMP_Text text, Vector3 position, Camera camera)
        {
            int link = FindIntersectingLink(text, position, camera);
            return link < 0 ? null : text.textInfo.linkInfo[link].GetLinkID();
        }

        /// <summary>
        /// The character nearest the position on the nearest line; cursor says which half of it was
        /// hit. An empty text gives 0, Left.
        /// </summary>
        public static int GetCursorIndexFromPosition(TMP_Text textComponent, Vector3 position, Camera camera, out CaretPosition cursor)
        {
            cursor = CaretPosition.Left;
            if (textComponent == null) return 0;
            TMP_TextInfo info = textComponent.textInfo;
            if (info.characterCount == 0) return 0;
            Vector3 p = textComponent.transform.InverseTransformPoint(position);

            int bestLine = -1;
            float bestLineDistance = float.MaxValue;
            for (int i = 0; i < info.characterCount; i++)
            {
                TMP_CharacterInfo c = info.characterInfo[i];
                float d = p.y > c.topLeft.y ? p.y - c.topLeft.y : p.y < c.bottomLeft.y ? c.bottomLeft.y - p.y : 0;
                if (d < bestLineDistance) { bestLineDistance = d; bestLine = c.lineNumber; }
            }

            int best = 0;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < info.characterCount; i++)
            {
                TMP_CharacterInfo c = info.characterInfo[i];
                if (c.lineNumber != bestLine) continue;
                float centre = (c.bottomLeft.x + c.topRight.x) * 0.5f;
                float d = p.x > centre ? p.x - centre : centre - p.x;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                    cursor = p.x < centre ? CaretPosition.Left : CaretPosition.Right;
                }
            }
            return best;
        }

        static bool Contains(TMP_CharacterInfo c, Vector3 p)
        {
            return p.x >= c.bottomLeft.x && p.x <= c.topRight.x && p.y >= c.bottomLeft.y && p.y <= c.topRight.y;
        }
    }
}
