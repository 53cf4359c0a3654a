/*
 * A dropped coin sprite. On start it moves under the "Effects" object, then flies along a
 * three-point curve to the coin counter's position, either when a zero-length iTween value tween
 * completes or when it is clicked. Each live instance sits in a shared static list. On arrival the
 * coin removes itself from that list, lowers GamePlayUI's coin count (not below zero), adds number
 * to the shown coins and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;
using Mogo.Util;

public class OfflineCashFly : MonoBehaviour {
	
	public ulong number;
	
	public static bool flyCompleted = false;
	private Vector3 startPosition;
	
	private Vector3 TargetPos;
	
	public static List<OfflineCashFly> dropItemList = new List<OfflineCashFly>();
	private Transform mTrans;
	
	private delegate Vector3 EasingFunction(Vector3 start, Vector3 now, Vector3 end, float Value);
	
	private EasingFunction ease;
	
	private Transform pTrans;
	
	private bool isFlying = false;
	
	void Start () {
		mTrans = transform;
		onmoveComplete();
		isFlying = false;
		GetComponent<UIWidget>().depth = - 10;
		dropItemList.Add(this);
	}
	
	public void onmoveComplete() {
		transform.parent = GameObject.Find ("Effects").transform;
		// With zero time, this tween's completion calls onScaleComplete almost at once; the empty
		// onUpdate is the receiver for the "onupdate" callback name.
		iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 0.0f, "time", 0.0f, "onupdate", "onUpdate", "oncomplete", "onScaleComplete"));
	}
	
	private void onUpdate() {
	}

	private void onScaleComplete() {
		// Blocks a second flight when both the click and the tween completion arrive.
		if(isFlying) {
			return;
		}
		isFlying = true;
		TargetPos = GamePlayUI.Instance.coinsPosition;
		Vector3 midPos = new Vector3();

		// Middle waypoint: halfway across in x plus a random extra of 0 to 2 times that, and 80%
		// of the way in y. Example: start (0,0), target (100,200), randomFactor 1 gives (100,160).
		float diff = (TargetPos.x - mTrans.localPosition.x) * 0.5f;
		float diffy=(TargetPos.y - mTrans.localPosition.y) * 0.8f;
		float randomFactor = Random.Range(0f, 2f);
		midPos.x=mTrans.localPosition.x+diff+randomFactor*diff;
		midPos.y=mTrans.localPosition.y+diffy;
		Vector3[] paths=new Vector3[]{transform.localPosition,midPos,TargetPos};
		//change the local position to world position
		for(int i=0;i<paths.Length;i++) {
			// The path points are in the parent's local space, but MoveTo without "islocal" takes
			// world points, so each point is transformed through the parent.
			paths[i] = mTrans.transform.parent.TransformPoint(paths[i]);
		}
		iTween.MoveTo(gameObject, iTween.Hash("path", paths, "movetopath", true, "time", 1, "oncomplete", "OnFlycomplete", "easetype", iTween.EaseType.easeOutSine));
		AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.CollectCoin); 
	}
	
	private void OnFlycomplete() {
		dropItemList.Remove(this);
		
		GamePlayUI.Instance.coinCount = Mathf.Max(0, GamePlayUI.Instance.coinCount - 1);
		
		GamePlayUI.Instance.UpdateShowCoin(number);
		Destroy (this.gameObject);
	}
	
	public void OnClick() {
		onScaleComplete();
	}
	
	private Vector3 tweenFn1(Vector3 start, Vector3 now, Vector3 end, float value) {
		Vector3 tweenScale0 = start;
		Vector3 paramEnd = end;
		value = value /1f;
		
		{
			end-=start;
			// Four quadratic arcs, split at 4/11, 8/11 and 10/11 of progress, give a bouncing
			// ease-out from start to end.
			if(value < 4/11.0f) {
				tweenScale0=end*(7.5625f*value*value) + start;
			} else if (value < 8/11.0f) {
				value -= (6/11.0f);
				tweenScale0=end*(7.5625f*(value)*value + .75f) + start;
			} else if (value < 10/11.0) {
				value -= (9/11.0f);
				tweenScale0=end*(7.5625f*(value)*value + .9375f) + start;
			} else {
				value -= (21/22.0f);
				tweenScale0=end*(7.5625f*(value)*value + .984375f) + start;
			}
		}
		
		// This uses the shifted value, then clamps y so it never drops below end.y.
		tweenScale0.y -= Mathf.Pow(value,2)*Mathf.Abs(paramEnd.y-start.y);
		tweenScale0.y = Mathf.Max(paramEnd.y, tweenScale0.y);
		return tweenScale0;
	}
	
	private Vector3 tweenFn2(Vector3 start, Vector3 now, Vector3 end, float value) {
		end -= start;
		// Sine ease-out: progress 0.5 gives sin(π/4), about 0.707 of the way.
		return end * Mathf.Sin(value * Mathf.PI * (0.5f)) + start;
	}
}
