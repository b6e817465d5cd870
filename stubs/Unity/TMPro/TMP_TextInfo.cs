// Stand-in for TextMesh Pro's text information: TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo and TMP_MeshInfo, filled by TMP_Text's layout.
using UnityEngine;

namespace TMPro
{
    /// <summary>What TMP_Text laid out: shown characters (plus one entry marking the end of the text), links and mesh colours.</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    /// <summary>One shown character: index is its position in the text, the corners are in the text's local space.</summary>
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Vector3 bottomLeft;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }

    /// <summary>A &lt;link="id"&gt; span: the first shown character and how many follow, and where the id sits in the text.</summary>
    public struct TMP_LinkInfo
    {
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        string linkId;

        internal TMP_LinkInfo(string id, int firstCharacter, int idFirstCharacter)
        {
            linkId = id;
            linkIdLength = id.Length;
            linkIdFirstCharacterIndex = idFirstCharacter;
            linkTextfirstCharacterIndex = firstCharacter;
            linkTextLength = 0;
        }

        public string GetLinkID()
        {
            return linkId ?? "";
        }
    }

    /// <summary>Vertex colours, four per character entry, in the text's colour.</summary>
    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public enum TMP_VertexDataUpdateFlags
    {
        All = 255
    }
}
