// Stand-in for TextMesh Pro's TMP_InputField (the project's edited TextMeshPro): text and its events, caret and selection, typing at the caret.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Holds the text and shows it in textComponent. The caret and selection are positions in the
    /// text (m_StringPosition is the anchor, m_StringSelectPosition the end that moves); the caret
    /// positions m_CaretPosition/m_CaretSelectPosition and the edited GetRealText*Position count the
    /// characters shown, without rich-text tags. Typing (Append) edits the text at the caret and
    /// raises, in order: OnTextRemoved for a replaced selection, OnCharacterEntered (the caret still
    /// on the new character), onValueChanged, then OnHighlightUpdated when a selection changed,
    /// OnCaretPositionChanged with the caret's shown-character position, and OnResizeRequired when
    /// the laid-out height changed.
    /// Setting text raises onValueChanged only.
    /// </summary>
    public partial class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public enum ContentType
        {
            Standard,
            IntegerNumber,
            DecimalNumber,
            Password
        }

        protected TMP_Text m_TextComponent;
        protected string m_Text = "";
        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;
        protected int m_StringPosition;
        protected int m_StringSelectPosition;
        protected bool m_IsTextComponentUpdateRequired;
        protected bool m_AllowInput;
        protected RectTransform caretRectTrans;

        static string s_Clipboard = "";
        bool m_Focused;
        bool m_CaretVisible;
        bool m_Pasting;
        float m_LastHeight;
        TMP_FontAsset m_FontAsset;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public event Action<char, int, bool> OnCharacterEntered;
        public event Action<int, int> OnTextRemoved;
        public event Action<int, int> OnHighlightUpdated;
        public event Action<int> OnCaretPositionChanged;
        public event Action OnResizeRequired;

        public ContentType contentType { get; set; }
        public int caretWidth { get; set; } = 1;

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        /// <summary>Also given to the text component.</summary>
        public TMP_FontAsset fontAsset
        {
            get { return m_FontAsset; }
            set { m_FontAsset = value; if (m_TextComponent != null) m_TextComponent.font = value; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        void SetText(string value, bool sendCallback)
        {
            if (value == null) value = "";
            if (m_Text == value) return;
            m_Text = value;
            m_StringPosition = Math.Min(m_StringPosition, m_Text.Length);
            m_StringSelectPosition = Math.Min(m_StringSelectPosition, m_Text.Length);
            SyncCaretPositions();
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public bool isFocused { get { return m_Focused; } }

        /// <summary>Position in the text where the caret stands; setting it clears the selection.</summary>
        public int caretPosition
        {
            get { return m_StringSelectPosition; }
            set
            {
                int p = Math.Max(0, Math.Min(value, m_Text.Length));
                MoveCaret(p, p);
            }
        }

        /// <summary>The caret (selection anchor) counted in shown characters.</summary>
        public int GetRealTextPosition()
        {
            return TMP_RichText.VisibleIndex(m_Text, m_StringPosition, RichText);
        }

        /// <summary>The moving end of the selection counted in shown characters.</summary>
        public int GetRealTextSelectPosition()
        {
            return TMP_RichText.VisibleIndex(m_Text, m_StringSelectPosition, RichText);
        }

        public void ActivateInputField()
        {
            if (!interactable) return;
            m_Focused = true;
            m_AllowInput = true;
            m_CaretVisible = true;
        }

        /// <summary>Ends an edit in progress and raises onEndEdit with the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_AllowInput = false;
            m_CaretVisible = false;
            onEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift)
        {
            MoveCaret(shift ? m_StringPosition : m_Text.Length, m_Text.Length);
        }

        /// <summary>Without shift a selection collapses to its end; otherwise the caret steps over one shown character (a word with ctrl).</summary>
        protected void MoveRight(bool shift, bool ctrl)
        {
            if (m_StringPosition != m_StringSelectPosition && !shift)
            {
                int end = Math.Max(m_StringPosition, m_StringSelectPosition);
                MoveCaret(end, end);
                return;
            }
            int p = m_StringSelectPosition;
            if (ctrl)
            {
                while (p < m_Text.Length && !char.IsWhiteSpace(m_Text[p])) p = TMP_RichText.NextPosition(m_Text, p, RichText);
                while (p < m_Text.Length && char.IsWhiteSpace(m_Text[p])) p++;
            }
            else
            {
                p = TMP_RichText.NextPosition(m_Text, p, RichText);
            }
            MoveCaret(shift ? m_StringPosition : p, p);
        }

        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        /// <summary>Shows the text in the text component (asterisks for a password).</summary>
        protected void UpdateLabel()
        {
            m_IsTextComponentUpdateRequired = false;
            if (m_TextComponent == null) return;
            m_TextComponent.text = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        protected void SetCaretVisible()
        {
            m_CaretVisible = true;
        }

        protected static string clipboard
        {
            get { return s_Clipboard; }
            set { s_Clipboard = value ?? ""; }
        }

        /// <summary>Copies the selected text (never a password's).</summary>
        protected void CopyText()
        {
            if (contentType == ContentType.Password || m_StringPosition == m_StringSelectPosition) return;
            int start = Math.Min(m_StringPosition, m_StringSelectPosition);
            clipboard = m_Text.Substring(start, Math.Abs(m_StringSelectPosition - m_StringPosition));
        }

        /// <summary>Types the clipboard at the caret; each character is reported as pasted.</summary>
        protected void PasteText()
        {
            m_Pasting = true;
            try { Append(clipboard); }
            finally { m_Pasting = false; }
        }

        /// <summary>Tabs, NUL and DEL are refused.</summary>
        protected virtual bool IsValidChar(char c)
        {
            return c != '\0' && c != '\t' && c != (char)127;
        }

        protected virtual void Append(string input)
        {
            if (input == null) return;
            foreach (char c in input) Append(c);
        }

        /// <summary>Types one character at the caret, replacing the selection; characters the content type refuses are dropped.</summary>
        protected virtual void Append(char input)
        {
            if (!IsValidChar(input) || !AllowedByContentType(input)) return;

            int prevAnchor = m_StringPosition, prevFocus = m_StringSelectPosition;
            DeleteSelection();
            int at = m_StringPosition;
            int real = GetRealTextPosition();
            m_Text = m_Text.Insert(at, input.ToString());
            SyncCaretPositions();
            UpdateLabel();
            OnCharacterEntered?.Invoke(input, real, m_Pasting);
            onValueChanged.Invoke(m_Text);
            m_StringPosition = m_StringSelectPosition = at + 1;
            SyncCaretPositions();
            NotifyCaret(prevAnchor, prevFocus, true);
            CheckResize();
        }

        protected virtual void LateUpdate()
        {
            if (m_IsTextComponentUpdateRequired) UpdateLabel();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // As TextMesh Pro does, the caret is a rect made beside the text the first time the field is enabled.
            if (caretRectTrans == null && m_TextComponent != null)
            {
                GameObject caret = new GameObject("Caret", typeof(RectTransform));
                caret.transform.SetParent(m_TextComponent.transform.parent, false);
                caretRectTrans = (RectTransform)caret.transform;
            }
            UpdateLabel();
        }

        bool RichText { get { return m_TextComponent == null || m_TextComponent.richText; } }

        bool AllowedByContentType(char c)
        {
            int at = Math.Min(m_StringPosition, m_StringSelectPosition);
            string rest = m_Text.Remove(at, Math.Abs(m_StringSelectPosition - m_StringPosition));
            switch (contentType)
            {
                case ContentType.IntegerNumber:
                    return char.IsDigit(c) || (c == '-' && at == 0 && rest.IndexOf('-') < 0);
                case ContentType.DecimalNumber:
                    return char.IsDigit(c) || (c == '-' && at == 0 && rest.IndexOf('-') < 0) || (c == '.' && rest.IndexOf('.') < 0);
                default:
                    return true;
            }
        }

        /// <summary>Removes the selected text and raises OnTextRemoved (count -1 when it was all the text).</summary>
        void DeleteSelection()
        {
            if (m_StringPosition == m_StringSelectPosition) return;
            int start = Math.Min(m_StringPosition, m_StringSelectPosition);
            int end = Math.Max(m_StringPosition, m_StringSelectPosition);
            bool rich = RichText;
            int realStart = TMP_RichText.VisibleIndex(m_Text, start, rich);
            int realCount = TMP_RichText.VisibleIndex(m_Text, end, rich) - realStart;
            bool all = start == 0 && end == m_Text.Length;
            m_Text = m_Text.Remove(start, end - start);
            m_StringPosition = m_StringSelectPosition = start;
            SyncCaretPositions();
            OnTextRemoved?.Invoke(realStart, all ? -1 : realCount);
        }

        void MoveCaret(int anchor, int focus)
        {
            int prevAnchor = m_StringPosition, prevFocus = m_StringSelectPosition;
            m_StringPosition = anchor;
            m_StringSelectPosition = focus;
            SyncCaretPositions();
            NotifyCaret(prevAnchor, prevFocus, false);
        }

        void NotifyCaret(int prevAnchor, int prevFocus, bool moved)
        {
            bool changed = prevAnchor != m_StringPosition || prevFocus != m_StringSelectPosition;
            if (changed && (prevAnchor != prevFocus || m_StringPosition != m_StringSelectPosition))
            {
                int a = GetRealTextPosition(), b = GetRealTextSelectPosition();
                OnHighlightUpdated?.Invoke(Math.Min(a, b), Math.Max(a, b));
            }
            if (changed || moved) OnCaretPositionChanged?.Invoke(GetRealTextSelectPosition());
        }

        void SyncCaretPositions()
        {
            m_CaretPosition = GetRealTextPosition();
            m_CaretSelectPosition = GetRealTextSelectPosition();
        }

        void CheckResize()
        {
            if (m_TextComponent == null) return;
            float height = m_TextComponent.GetRenderedValues(false).y;
            if (height != m_LastHeight)
            {
                m_LastHeight = height;
                OnResizeRequired?.Invoke();
            }
        }
    }
}
