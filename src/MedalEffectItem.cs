/*
 * Flies a medal sprite from startPos to targetPos along a curved three-point iTween path, then
 * destroys it. Each live item is kept in a shared static list from Start until the flight ends, so
 * other code can see which medals are still in the air.
 */
using UnityEngine;
using System.Collections.Generic;

public class MedalEffectItem : MonoBehaviour {
		
	/// <summary>
	/// The list is shared by all instances: items are added in Start and removed in _OnFlyComplete.
	/// </summary>
	public static List<MedalEffectItem> m_DropItemList = new List<MedalEffectItem>();	
	
	public float m_OffsetX = 0.5f;
	public float m_OffsetY = 0.4f;
	public float m_OffsetRandom = 2f;
	public float m_FlyTime = 0.7f;
	
	public Vector3 startPos { get; set; }
	public Vector3 targetPos { get; set; }
	
	void Start ()
	{
		transform.localPosition = startPos;
		m_DropItemList.Add(this);
		
		var midPos = new Vector3();
		var xOffset = (targetPos.x - startPos.x) * m_OffsetX;
		var yOffset = (targetPos.y - startPos.y) * m_OffsetY;
		var randOffset = UnityEngine.Random.Range(-m_OffsetRandom, m_OffsetRandom);
		
		// Example: start (0,0), target (10,4) → xOffset 5, yOffset 1.6. A random r in [-2,2] puts
		// mid.x at 5+5r, between -5 and 15, and mid.y at 1.6.
		midPos.x = startPos.x + xOffset + randOffset * xOffset;
		midPos.y = startPos.y + yOffset;
		
		var paths = new Vector3[]{ transform.localPosition, midPos, targetPos };
		
		for(var i = 0; i < paths.Length; i++)
		{
			// The points are worked out in the parent's local space and turned into world space
			// for the iTween path.
			paths[i] = transform.parent.TransformPoint(paths[i]);
		}
		
		iTween.MoveTo(gameObject, iTween.Hash("path", paths, "movetopath", true, "time", m_FlyTime, "oncomplete", "_OnFlyComplete", "easetype", iTween.EaseType.easeOutSine));
		
	}

	void _OnFlyComplete() 
	{
		m_DropItemList.Remove(this);
		Destroy(gameObject);
	}
}
