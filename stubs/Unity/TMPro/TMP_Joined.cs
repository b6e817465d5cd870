// Stand-in for the TextMesh Pro members that name other stand-ins' or the project's types (pointer events, canvas updates, Bounds, DrasavoTextString/Character, Destroy).
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text
    {
        /// <summary>The edited addition: the project's formatted string this text shows; held, not read.</summary>
        public DrasavoTextString tString;

        /// <summary>Local-space box of the laid-out characters, from the rectangle's top-left.</summary>
        public Bounds textBounds
        {
            get
            {
                Vector2 size = GetRenderedValues(false);
                RectTransform rt = transform as RectTransform;
                Rect r = rt != null ? rt.rect : new Rect(0, 0, 0, 0);
                return new Bounds(new Vector3(r.x + size.x * 0.5f, r.y + r.height - size.y * 0.5f, 0), new Vector3(size.x, size.y, 0));
            }
        }
    }

    public partial class TMP_InputField : IPointerClickHandler, IDragHandler, IScrollHandler
    {
        /// <summary>The edited addition: the character whose style the next typed one takes. Held for subscribers; not raised here (choosing it needs the project's DrasavoTextString).</summary>
        public event Action<DrasavoTextCharacter> OnNextCharacterUpdated;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        /// <summary>A left press focuses the field and puts the caret at the pressed character.</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (!interactable || eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
            int p = StringPositionAt(eventData.position);
            MoveCaret(p, p);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        /// <summary>Dragging moves the selection's end to the character under the pointer.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Focused || eventData.button != PointerEventData.InputButton.Left) return;
            MoveCaret(m_StringPosition, StringPositionAt(eventData.position));
        }

        /// <summary>Plain: there is no scrolled view.</summary>
        public virtual void OnScroll(PointerEventData eventData)
        {
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (m_IsTextComponentUpdateRequired) UpdateLabel();
        }

        int StringPositionAt(Vector2 position)
        {
            if (m_TextComponent == null) return m_Text.Length;
            CaretPosition cursor;
            int i = TMP_TextUtilities.GetCursorIndexFromPosition(m_TextComponent, new Vector3(position.x, position.y, 0), null, out cursor);
            TMP_TextInfo info = m_TextComponent.textInfo;
            if (info.characterCount == 0) return 0;
            int k = cursor == CaretPosition.Right ? i + 1 : i;
            return Math.Min(info.characterInfo[k].index, m_Text.Length);
        }
    }

    public partial class TMP_Dropdown : IPointerClickHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        partial void Discard(GameObject go)
        {
            Destroy(go);
        }
    }
}
