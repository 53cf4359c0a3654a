/*
 * Switches the melee weapon trails on only while the animator's current layer-0 state matches a
 * listed clip and its looped playback lies within that clip's frame window; otherwise the trails
 * stay off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SwoonNode{
	public string clipname;
	public int start;
	public int end;
}

public class SwooshNew : MonoBehaviour {
	public SwoonNode[] _animations;
	AnimatorStateInfo _animationState;
	float _startN;
	float _endN;
	float _time;
	public List<MeleeWeaponTrail> _trails;
	private Animator mAnimator;

	void Start () {
		mAnimator = GetComponent<Animator>();
		_trails.ForEach(x => x.Emit = false);
	}
	
	// Update is called once per frame
	void Update () {
		_startN = 0f;
		_endN = 0f;
		_animationState = mAnimator.GetCurrentAnimatorStateInfo(0);

		SwoonNode _node = System.Array.Find(_animations, xx => _animationState.IsName(xx.clipname));
		if(_node != null){
			// Keeps only the fractional part, so a looping clip restarts at 0 each cycle.
			_time = _animationState.normalizedTime - Mathf.Floor(_animationState.normalizedTime);
			// Counts frames at 30 per second, so a 1 s clip gives 30 frames and start 6 becomes
			// 0.2.
			float _frames = (int)(_animationState.length * 30);
			_startN = _node.start / _frames;
			_endN = _node.end / _frames;
			if(_time >= _startN && _time < _endN){
				_trails.ForEach(x => x.Emit = true);
			}else{
				_trails.ForEach(x => x.Emit = false);
			}
		}else{
			_time = 0f;
			_trails.ForEach(x => x.Emit = false);
		}
	}
}
