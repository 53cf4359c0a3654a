/*
 * Every press, release, drag or scroll on this object calls GamePlayUI.RegisterLastTap(false).
 */
using UnityEngine;

/// <summary>
/// Reports presses, drags and scrolls to the game UI as player activity.
/// </summary>

public class TapRegister : MonoBehaviour
{
	public TapRegister()
	{
	}
	
	/// <summary>
	/// Press state triggers a notification.
	/// </summary>
	
	void OnPress (bool pressed)
	{
		// Runs on release as well as press, because pressed is not checked.
		GamePlayUI.Instance.RegisterLastTap(false);
	}
	
	/// <summary>
	/// Dragging triggers a notification.
	/// </summary>
	
	void OnDrag (Vector2 delta)
	{
		GamePlayUI.Instance.RegisterLastTap(false);
	}
	
	/// <summary>
	/// Scrolling via a mouse wheel bumps the timestamp.
	/// </summary>
	
	void OnScroll (float delta)
	{
		GamePlayUI.Instance.RegisterLastTap(false);
	}
	
}
