// Stands in for the NGUI UI library's EventDelegate, with the game's generic extension EventDelegate<T>.
// Holds only what the game calls, plus the target and method a view names for a list the scene wired.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();
	public delegate void Callback<T>(T arg);

	// A delegate the scene wired in the editor: a component and the name of its method.
	public MonoBehaviour target;
	public string methodName;

	[System.NonSerialized] Callback mCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call) { mCallback = call; }

	public bool isValid
	{
		get
		{
			if (mCallback != null) return Alive(mCallback.Target);
			return target != null && !string.IsNullOrEmpty(methodName);
		}
	}

	// A callback on a destroyed component is no longer valid, as in NGUI.
	internal static bool Alive(object owner)
	{
		MonoBehaviour mb = owner as MonoBehaviour;
		return (object)mb == null || mb != null;
	}

	public void Execute()
	{
		if (mCallback != null) mCallback();
		else target.gameObject.SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate d in list)
			if (d != null && d.mCallback == callback) return d;
		EventDelegate ed = new EventDelegate(callback);
		list.Add(ed);
		return ed;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d == null || !d.isValid) continue;
			// On the device NGUI logs a failing delegate and goes on with the rest.
			try { d.Execute(); }
			catch (System.Exception ex) { Debug.LogError((ex.InnerException ?? ex).ToString()); }
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list != null)
			foreach (EventDelegate d in list)
				if (d != null && d.isValid) return true;
		return false;
	}

	public static EventDelegate<T> Add<T>(List<EventDelegate<T>> list, Callback<T> callback)
	{
		foreach (EventDelegate<T> d in list)
			if (d != null && d.callback == callback) return d;
		EventDelegate<T> ed = new EventDelegate<T>(callback);
		list.Add(ed);
		return ed;
	}

	public static bool Remove<T>(List<EventDelegate<T>> list, Callback<T> callback)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].callback == callback)
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static void Execute<T>(List<EventDelegate<T>> list, T arg)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate<T> d = list[i];
			if (d == null || !d.isValid) continue;
			try { d.callback(arg); }
			catch (System.Exception ex) { Debug.LogError((ex.InnerException ?? ex).ToString()); }
		}
	}

	public static bool IsValid<T>(List<EventDelegate<T>> list)
	{
		if (list != null)
			foreach (EventDelegate<T> d in list)
				if (d != null && d.isValid) return true;
		return false;
	}
}

// The game's typed event list entry: a callback that takes the event's value.
public class EventDelegate<T>
{
	internal EventDelegate.Callback<T> callback;

	public EventDelegate(EventDelegate.Callback<T> call) { callback = call; }

	public bool isValid { get { return callback != null && EventDelegate.Alive(callback.Target); } }
}
