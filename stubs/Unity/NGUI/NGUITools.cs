// Stands in for the NGUI UI library's helpers NGUITools and NGUIText.
// Holds only what the game calls.
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
	// A copy of prefab placed under parent at its origin, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Moves every widget under go by adjustment; 2 when widgets were moved, else 0.
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget w in widgets) w.depth += adjustment;
		return widgets.Length > 0 ? 2 : 0;
	}

	// Destroys obj; a GameObject leaves its parent at once so layouts no longer count it.
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		if (obj is GameObject) ((GameObject)obj).transform.parent = null;
		Object.Destroy(obj);
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}
}

public static class NGUIText
{
	// NGUI's markup: colours [rrggbb] [rrggbbaa], [-], and [b] [i] [u] [s] [c] [sub] [sup] [url=...] with their ends.
	static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[biusc]|/?sub|/?sup|url=[^\]]*|/url)\]");

	public static string StripSymbols(string text)
	{
		return text == null ? null : Symbols.Replace(text, "");
	}
}
