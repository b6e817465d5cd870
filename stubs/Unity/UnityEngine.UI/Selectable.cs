// Stand-in for UnityEngine.UI's Selectable, Button, Toggle and ToggleGroup: interactability, pointer/selection state, clicks and toggle groups (no visual transition is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        bool m_Interactable = true;
        bool isPointerInside;
        bool isPointerDown;
        bool hasSelection;

        public Graphic targetGraphic { get; set; }
        /// <summary>Keyboard/controller navigation between selectables; kept, not acted on.</summary>
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        /// <summary>The target graphic when it is an Image.</summary>
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                if (IsActive()) DoStateTransition(currentSelectionState, false);
            }
        }

        /// <summary>Interactable, and no CanvasGroup above (up to one that ignores its parents) turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        protected override void OnCanvasGroupChanged() { if (IsActive()) DoStateTransition(currentSelectionState, false); }

        /// <summary>Plain: the look of a state is the renderer's; subclasses override it to recolour.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting) return;
            system.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Unity moves the selection to the neighbour in the event's direction; here a move does
        /// nothing.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }

        /// <summary>Automatic navigation: the nearest active, interactable Selectable below (or, with layout positions all equal, the next one in scene order).</summary>
        public Selectable FindSelectableOnDown() { return FindSelectable(Vector3.down); }

        /// <summary>As FindSelectableOnDown, upwards (or the previous one in scene order).</summary>
        public Selectable FindSelectableOnUp() { return FindSelectable(Vector3.up); }

        Selectable FindSelectable(Vector3 dir)
        {
            List<Selectable> all = FindObjectsOfType<Selectable>().Where(s => s == this || (s.IsActive() && s.IsInteractable())).ToList();
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in all)
            {
                if (s == this) continue;
                // Unity measures from the edges of the two rectangles and skips selectables whose
                // navigation mode is None; here only transform positions count.
                Vector3 d = s.transform.position - transform.position;
                float dot = Vector3.Dot(dir, d);
                if (dot <= 0f) continue;
                float score = dot / d.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            if (best != null || all.Any(s => s.transform.position != transform.position)) return best;
            // Only this stub falls back to scene order; Unity returns null when nothing lies in
            // that direction.
            int i = all.IndexOf(this) + (dir.y < 0 ? 1 : -1);
            return i >= 0 && i < all.Count ? all[i] : null;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity selects on press only when the navigation mode is not None; this stub ignores
            // the mode.
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>
        /// Unity also shows the Pressed state briefly after a submit.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        /// <summary>
        /// Unity sets this through the public group property; nothing in this stub assigns it, so
        /// every group branch below finds it null.
        /// </summary>
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>
        /// Unity also shows or hides the toggle's graphic; this stub has no graphic.
        /// </summary>
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        /// <summary>Leaves the current group (keeping the reference when only disabling) and joins the new one while active.</summary>
        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn) newGroup.NotifyToggleOn(this);
            }
        }

        /// <summary>
        /// In an active group, turning on turns the others off, and the last toggle on stays on unless the group
        /// allows switching off. onValueChanged is raised only when the value really changed.
        /// </summary>
        void Set(bool value, bool sendCallback)
        {
            bool old = m_IsOn;
            if (old == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // Unity raises onValueChanged even when the group forces the toggle back on; here it
            // stays silent then.
            if (sendCallback && m_IsOn != old) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Unity throws an ArgumentException for a null toggle or one not in the group; this
            // stub registers it instead.
            RegisterToggle(toggle);
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public void RegisterToggle(Toggle toggle)
        {
            if (toggle != null && !m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        /// <summary>Without switch-off, a group with toggles but none on turns its first one on.</summary>
        public void EnsureValidState()
        {
            // Unity then also turns off every toggle that is on but the first; this stub leaves
            // several on.
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
        }

        public bool AnyTogglesOn() { return m_Toggles.Exists(t => t != null && t.isOn); }
    }
}
