// Stands in for the NGUI UI library's widgets, panels and containers.
// Holds only what the game calls; each keeps the state the code sets.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	Color mColor = Color.white;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth { get; set; }

	public virtual Texture mainTexture { get; set; }

	// The stand-in draws nothing, so there is no size to fit.
	public virtual void MakePixelPerfect() { }
}

public abstract class UIBasicSprite : UIWidget { }

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas { get; set; }
	public string spriteName { get; set; }
}

public class UITexture : UIBasicSprite { }

public class UILabel : UIWidget
{
	string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = value; } }

	public Vector2 clipOffset { get; set; }
}

[System.Serializable]
public class UISpriteData { public string name; }

// An atlas lists the names of its sprites; there is no art behind them.
public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name) { return spriteList.Find(s => s.name == name); }
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
}

public class UIWidgetContainer : MonoBehaviour { }

public class UIProgressBar : UIWidgetContainer
{
	float mValue = 1f;

	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider { }

public class UIScrollView : MonoBehaviour
{
	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
}

// Lays out its active children cell by cell, in child order, from its own origin.
public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public virtual void Reposition()
	{
		int x = 0, y = 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (arrangement == Arrangement.Horizontal)
			{
				if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
			}
			else if (++y >= maxPerLine && maxPerLine > 0) { y = 0; ++x; }
		}
	}
}

// A chat-style list: each Add is a new line, shown on its label.
public class UITextList : MonoBehaviour
{
	public UILabel textLabel;

	List<string> mLines = new List<string>();

	public float scrollValue { get; set; }

	public void Add(string text)
	{
		mLines.Add(text);
		Show();
	}

	public void Clear()
	{
		mLines.Clear();
		Show();
	}

	void Show()
	{
		if (textLabel != null) textLabel.text = string.Join("\n", mLines);
	}
}
