// Stand-in for TextMesh Pro's TMP_Dropdown: options, the chosen value and its event, the caption; the list itself is a plain object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// value is kept within the options (left alone while there are none) and shown in
    /// captionText; changing it raises onValueChanged. Show makes a plain list object (a GameObject with a Canvas under the
    /// dropdown) and a blocker through the overridable Create* methods; nothing is drawn.
    /// </summary>
    public partial class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        OptionDataList m_Options = new OptionDataList();
        int m_Value;
        GameObject m_Dropdown;
        GameObject m_Blocker;

        public TMP_Text captionText { get; set; }
        public TMP_Text itemText { get; set; }
        public RectTransform template { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options.options; }
            set { m_Options.options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        void Set(int input, bool sendCallback)
        {
            if (options.Count == 0) return;
            int clamped = Math.Max(0, Math.Min(input, options.Count - 1));
            if (clamped == m_Value) return;
            m_Value = clamped;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        /// <summary>Shows the chosen option from the start, though value was never changed.</summary>
        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        /// <summary>The caption shows the chosen option's text (empty without options).</summary>
        public void RefreshShownValue()
        {
            if (captionText == null) return;
            captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        /// <summary>The open list, or null while closed.</summary>
        protected GameObject DropdownObj { get { return m_Dropdown; } }

        public bool IsExpanded { get { return m_Dropdown != null; } }

        /// <summary>Opens the list under the top canvas above the dropdown; does nothing when not interactable, already open or outside a canvas.</summary>
        public void Show()
        {
            if (!interactable || IsExpanded) return;
            Canvas[] canvases = GetComponentsInParent<Canvas>();
            if (canvases.Length == 0) return;
            m_Dropdown = CreateDropdownList(template != null ? template.gameObject : null);
            m_Blocker = CreateBlocker(canvases[canvases.Length - 1]);
        }

        public void Hide()
        {
            if (m_Dropdown != null) DestroyDropdownList(m_Dropdown);
            if (m_Blocker != null) { m_Blocker.SetActive(false); Discard(m_Blocker); }
            m_Dropdown = null;
            m_Blocker = null;
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            GameObject list = new GameObject("Dropdown List");
            list.transform.SetParent(transform, false);
            list.AddComponent<Canvas>();
            return list;
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            dropdownList.SetActive(false);
            Discard(dropdownList);
        }

        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            GameObject blocker = new GameObject("Blocker");
            blocker.transform.SetParent(rootCanvas.transform, false);
            return blocker;
        }

        /// <summary>Destroys the object once the engine's Destroy is joined (TMP_Joined.cs).</summary>
        partial void Discard(GameObject go);
    }
}
