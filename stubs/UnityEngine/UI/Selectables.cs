// Stand-in for Unity UI selectables: Button clicks, Toggle/ToggleGroup state, Slider/Dropdown/InputField values with their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public bool interactable = true;
		public Graphic targetGraphic;

		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;
		ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public ToggleGroup group { get => m_Group; set => SetGroup(value, true); }
		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void SetGroup(ToggleGroup newGroup, bool setMember)
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMember) m_Group = newGroup;
			if (newGroup != null && enabled && gameObject.activeInHierarchy)
			{
				newGroup.RegisterToggle(this);
				if (m_IsOn) newGroup.NotifyToggleOn(this);
			}
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.IsActive() && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
		}

		protected override void OnEnable() { base.OnEnable(); SetGroup(m_Group, false); }
		protected override void OnDisable() { SetGroup(null, false); base.OnDisable(); }
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		[NonSerialized] List<Toggle> toggles;
		List<Toggle> Toggles => toggles ??= new List<Toggle>();

		public void RegisterToggle(Toggle toggle) { if (!Toggles.Contains(toggle)) Toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { Toggles.Remove(toggle); }
		public bool AnyTogglesOn() { return Toggles.Exists(t => t.isOn); }

		/// <summary>
		/// There is no check here that toggle is registered; Unity throws an ArgumentException when
		/// it is not.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (Toggle t in Toggles.ToArray())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false;
				else t.SetIsOnWithoutNotify(false);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_Value;
		public float minValue, maxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();

		public virtual float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		int m_Value;
		public DropdownEvent onValueChanged = new DropdownEvent();

		public int value
		{
			get => m_Value;
			// Any int is stored here; Unity clamps it to the option indices.
			set { if (value == m_Value) return; m_Value = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		string m_Text = "";
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();

		public string text
		{
			get => m_Text;
			// Stored as given here; Unity also applies the character limit and content type.
			set { value ??= ""; if (value == m_Text) return; m_Text = value; onValueChanged.Invoke(value); }
		}
	}
}
