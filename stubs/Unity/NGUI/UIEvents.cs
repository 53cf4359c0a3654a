// Stands in for the NGUI UI library's input: UICamera, UIEventListener, UIButton, UIToggle, UIInput, UIPlaySound.
// Holds only what the game calls, plus UICamera.Tap and UIInput.Submit, the entries the host and tests use
// to tap and type as NGUI would pass on a touch.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject go, bool state);

	public static Camera currentCamera;
	public static BoolDelegate onPress;

	void Awake() { currentCamera = GetComponent<Camera>(); }

	// A touch on go and its release: OnPress(true), OnPress(false), then OnClick, as NGUI sends them.
	// Nothing happens on an object that is not active, a disabled button or a collider that is off.
	// As NGUI's raycast, the touch lands on an active child drawn over go whose collider spans go's area
	// (a gray cover over a button); a child button covering part of go leaves go its taps.
	public static void Tap(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return;
		Vector3 half = go.transform.lossyScale * 0.499f; // to go's corners, just inside its edges
		foreach (Transform child in go.transform)
		{
			Collider cover = child.GetComponent<Collider>();
			if (child.gameObject.activeSelf && cover != null && cover.enabled
				&& cover.bounds.Contains(go.transform.position - half) && cover.bounds.Contains(go.transform.position + half))
			{
				go = child.gameObject;
				break;
			}
		}
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return;

		Press(go, true);
		Press(go, false);
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}

	// A touch going down on go (pressed) or coming up from it, as NGUI sends it.
	public static void Press(GameObject go, bool pressed)
	{
		if (onPress != null) onPress(go, pressed);
		go.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick() { if (onClick != null) onClick(gameObject); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class UIButtonColor : UIWidgetContainer
{
	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }
}

public class UIButton : UIButtonColor
{
	// Wired by the scene; runs on a click while the button is enabled.
	public List<EventDelegate> onClick = new List<EventDelegate>();

	string mNormalSprite;

	// As in NGUI: the button's sprite shows the normal sprite once it is set (the stand-in's button is never left pressed).
	public string normalSprite
	{
		get { return mNormalSprite; }
		set { mNormalSprite = value; UISprite sprite = GetComponent<UISprite>(); if (sprite != null) sprite.spriteName = value; }
	}

	// As in NGUI: a button with a collider is switched through its collider.
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
		}
	}

	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }
}

public class UIToggle : UIWidgetContainer
{
	// The enabled toggles, as NGUI keeps them to find the others of a group.
	static List<UIToggle> list = new List<UIToggle>();

	public List<EventDelegate> onChange = new List<EventDelegate>();

	// Set by the view: toggles of one group (not 0) select one at a time; startsActive selects at Start.
	public int group;
	public bool startsActive;

	bool mIsActive;

	public bool value
	{
		get { return mIsActive; }
		set
		{
			// As in NGUI, a toggle in a group is turned off only by selecting another of the group.
			if (mIsActive == value || (group != 0 && !value)) return;
			if (group != 0)
				foreach (UIToggle t in list.ToArray())
					if (t != this && t.group == group && t.mIsActive) { t.mIsActive = false; EventDelegate.Execute(t.onChange); }
			mIsActive = value;
			EventDelegate.Execute(onChange);
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
	void Start() { if (startsActive) value = true; }
	void OnClick() { if (enabled) value = !value; }
}

public class UIInput : MonoBehaviour
{
	// Wired by the scene; runs when the player submits the text.
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	string mValue = "";

	public string value { get { return mValue; } set { mValue = value ?? ""; } }
	public string defaultText { get; set; }
	public bool isSelected { get; set; }

	// The player types text into this field and submits it; a disabled or hidden field takes nothing.
	public void Submit(string text)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		value = text;
		EventDelegate.Execute(onSubmit);
	}
}

public class UIPlaySound : MonoBehaviour
{
	// The game's addition: whether button sounds play.
	public static bool isEnabledAudio = true;
}
