// Stand-in for the game engine's UI, event and event-system API: Image, Text, Button, Slider,
// UnityEvent and EventSystem. Nothing is drawn; EngineHost.Press clicks buttons.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
		// A copy for Instantiate, each listener passed through `remap`.
		internal abstract UnityEventBase Copy(Func<object, object> remap);
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public override void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
		internal override UnityEventBase Copy(Func<object, object> remap)
		{
			var e = (UnityEvent)MemberwiseClone();
			e.calls = calls.ConvertAll(a => (UnityAction)remap(a));
			return e;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		public static EventSystem current { get; } = new EventSystem();
		// Host taps are never over the UI.
		public bool IsPointerOverGameObject() => false;
		public bool IsPointerOverGameObject(int pointerId) => false;
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		Material mat;
		bool ownDefault;
		public Color color { get; set; } = Color.white;
		// The assigned material, or this graphic's own default one.
		public virtual Material material
		{
			get
			{
				// An unset material here is a new Material made for this graphic alone, and
				// Instantiate gives the copy its own; in Unity an unset Graphic.material returns
				// the default UI material that all graphics share.
				if (mat == null) { mat = new Material((Shader)null) { name = "Default UI Material" }; ownDefault = true; }
				return mat;
			}
			set { mat = value; ownDefault = false; }
		}
		internal override void CopyOwnData() { if (ownDefault) mat = new Material(mat); }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		float m_value, min = 0f, max = 1f;
		public float minValue { get => min; set { min = value; this.value = m_value; } }
		public float maxValue { get => max; set { max = value; this.value = m_value; } }
		// Clamped to minValue..maxValue.
		public float value { get => m_value; set => m_value = Mathf.Clamp(value, minValue, maxValue); }
	}
}
