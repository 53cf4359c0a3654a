/*
 * Drives the tapping hero. _Attack picks a combo step from the time since the last hit, plays it
 * through the "comb" animator integer and damages the current monster. Update counts that integer
 * back to idle and moves the hero into and out of sleep (stage 2) as the spirit value changes.
 * PlayShader and Yfs both create overlay animators as children of the hero. PlayShader keeps one
 * overlay that Update destroys after a one-second countdown. Yfs runs a coroutine of repeated hits
 * and then destroys its own overlay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class MainHero : Unitor {
	
	public GameObject m_DKSkill0GO;

	
	private Animator m_AnimtorShader;
	
	private ulong m_RealTapAttack;
	
	
	public ulong tabAttack {
		get {
			// Recomputes the value from the current level on each read, using the calculator's
			// default options, and does not touch m_RealTapAttack.
			return (ulong)Calculator.CalculateRealTapAtk ((int)this.m_UnitInfo.m_Level);
		}
	}
	
	

	/// <summary>
	/// Stage 2 is the asleep state; Update enters and leaves it from the spirit value.
	/// </summary>
	public bool IsSleep() {
		return 2 == this.m_Stage;
	}

	// Use this for initialization
	protected new void Start () {
		base.Start ();
	}

	public void Attack ()
	{
		this._Attack ();
	}
	
	/// <summary>
	/// Only the length of this array is used here, to bound combo indices 0..3. Play receives index
	/// + 1, so "comb" takes values 1..4, and 0 means idle.
	/// </summary>
	private string[] m_AttackArray= new string[]{"att0","att1","att2","att3"};
	
	
	protected override void Update ()
	{
		
		if (this.m_Stage == 2) {
			
			if (this.m_UnitInfo.m_SpirtValue > 0) {
				this.m_Stage = 0;
				if (null != this.m_Animtor) {
					this.m_Animtor.SetInteger ("sleep", 0);
				}
				EventDelegate.Execute (PlayerData.Instance.OnHeroSleep);
			} else {
				
				// The effect fires on the frame when the running time crosses the random
				// threshold. With a threshold of 9.0, it fires on the first frame after 9 s of
				// sleep, and then both the threshold and the timer are reset.
				float lastLoadTime = this.m_SleepLoadTime;
				this.m_SleepLoadTime = this.m_SleepLoadTime + Time.deltaTime;
				
				if (lastLoadTime <= this.m_SleepEffectTime && this.m_SleepLoadTime > this.m_SleepEffectTime) {
					GameTools.PlayVfx (ConfManager.Instance.m_EffectSleepPrefabGO, this.transform.position);
					this.m_SleepEffectTime = UnityEngine.Random.Range (8.0f, 10.0f);
					this.m_SleepLoadTime = 0.0f;
				}
			}
		} else if (this.m_Stage != 2 && 0 >= this.m_UnitInfo.m_SpirtValue) {
			
			// Clearing "comb" here stops any combo animation before the sleep animation starts.
			if (null != this.m_Animtor) {
				this.m_Animtor.SetInteger ("comb", 0);
				this.m_Animtor.SetInteger ("sleep", 1);
			}
			
			this.m_SleepLoadTime = 0;
			this.m_SleepEffectTime = UnityEngine.Random.Range (8.0f, 10.0f);
			this.m_Stage = 2;
			
			// Auto attack is switched off when the hero falls asleep. Waking in the branch above
			// does not switch it back on.
			GamePlayUI.Instance.ResetAutoAttack (false);
			
			EventDelegate.Execute (PlayerData.Instance.OnHeroSleep);
		} else {
			
			// After each Play, the combo animation gets 0.5 s. When that time runs out, Play(0, 1)
			// forces "comb" back to idle even though it is not idle yet.
			if (this.m_Animtor.GetInteger ("comb") != 0) {
				
				if (0 >= this.m_DeltaTime) {
					this.Play (0, 1);
				} else {
					this.m_DeltaTime = this.m_DeltaTime - Time.deltaTime;
				}
			}
		}
		
		
		// The overlay's one-second countdown only runs while the overlay object is active. Each
		// PlayShader call restarts the countdown at 1.0 s.
		if (0.0f < this.m_PlaySkill0Delta && null != this.m_AnimtorShader && this.m_AnimtorShader.gameObject.activeSelf) {
			
			this.m_PlaySkill0Delta = this.m_PlaySkill0Delta - Time.deltaTime;
			
			if (0 >= this.m_PlaySkill0Delta) {
				GameObject.Destroy (this.m_AnimtorShader.gameObject);
				this.m_AnimtorShader = null;
			}
		}
	}

	//if animator is idle?
	public bool isIdle {
		get {
			return this.m_Animtor.GetInteger ("comb") == 0;
		}
	}
	
	
	private float m_DeltaTime;
	
	/// <summary>
	/// Calls are ignored until m_Start is set. A new combo index only replaces a running one when
	/// flag is 1; otherwise it waits for idle. Each accepted call restarts the 0.5 s return-to-idle
	/// timer.
	/// </summary>
	public void Play (int index, int flag = 0) {
		
		if (!this.m_Start) {
			return;
		}
		if (this.m_Animtor.GetInteger ("comb") == 0 || flag == 1) {
			
			this.m_DeltaTime = 0.5f;
			
			this.m_Animtor.SetInteger ("comb", index);
		}
	}
	
	
	private float m_PlaySkill0Delta;
	
	/// <summary>
	/// Reuses the existing overlay, or creates one if there is none, so repeated calls share a
	/// single overlay animator.
	/// </summary>
	public void PlayShader (int index, int flag = 0) {
		
		if (!this.m_Start) {
			return;
		}
		
		this.m_PlaySkill0Delta = 1.0f;
		
		if (null == this.m_AnimtorShader) {
			
			this.m_AnimtorShader = this._CreateShaderAnim ();
		}
		
		if (this.m_AnimtorShader.GetInteger ("comb") == 0 || flag == 1) {
			
			this.m_AnimtorShader.SetInteger ("comb", index);
		}
	}
	
	//if animator is idle?
	public bool isIdleStats {
		get {
			return this.m_Animtor.GetCurrentAnimatorStateInfo (0).IsName ("idle");
		}
	}
	
	
	public float animProgress {
		get {
			
			AnimatorStateInfo _stateInfo = this.m_Animtor.GetCurrentAnimatorStateInfo (0);
			
			float _time = _stateInfo.normalizedTime;
			// Keeps only the progress within the current loop. A normalized time of 2.3 gives 0.3.
			return _time - (int)_time;
		}
	}
	
	
	public float shaderAnimProgress {
		get {
			
			if (null == this.m_AnimtorShader || !this.m_AnimtorShader.gameObject.activeSelf) {
				
				// Having no active overlay is reported as finished (1.0), so callers that wait for
				// the overlay to complete are not blocked.
				return 1.0f;
			}
			
			AnimatorStateInfo _stateInfo = this.m_AnimtorShader.GetCurrentAnimatorStateInfo (0);
			
			float _time = _stateInfo.normalizedTime;
			return _time - (int)_time;
		}
	}
	
	
	public GameObject m_ShaderAnimaPrefabGO;
	
	public bool m_IsYfsing;
	
	
	public void Yfs () {
		
		// While a Yfs coroutine is running, further calls do nothing. The flag is cleared only at
		// the end of that coroutine.
		if (this.m_IsYfsing) {
			return;
		}
		this.m_IsYfsing = true;
		
		Animator _yfsAnima = this._CreateShaderAnim ();
		_yfsAnima.SetTrigger ("tt");
		
		base.StartCoroutine (this.waitSkillDelay (_yfsAnima, 180.0f));
	}
	
	
	/// <summary>
	/// Runs for whole seconds (180.0 gives 180 one-second rounds). A hit lands whenever more
	/// than 0.07 s has built up and a monster exists, then ends with the "cc" trigger and a 0.8 s
	/// wait before the overlay is destroyed.
	/// </summary>
	IEnumerator waitSkillDelay (Animator yfsAnima, float seconds) {
		float time;
		float sinceHit = 0;
		int rounds = (int)seconds;
		while (rounds-- > 0) {
			time = 0;
			while (1.0f > time) {
				
				// sinceHit is not reset between the one-second rounds, so the hit rhythm carries
				// on across them. Frames with no monster keep adding to it, and the next monster
				// is hit at once.
				if (0.07f < sinceHit && null != FightController.Instance.monster) {
					
					ulong preAtk = this.m_RealTapAttack;
					this.m_RealTapAttack = (ulong)Calculator.CalculateRealTapAtk ((int)this.m_UnitInfo.m_Level, true);
					float labelScale = 1.0f;
					if (preAtk != 0 && this.m_RealTapAttack > preAtk) {
						labelScale = 1.5f;
					}
					GameTools.AddFlyLabel (this.m_RealTapAttack, labelScale, 20f);
					FightController.Instance.monster.BeAttack (this.m_RealTapAttack, true);
					
					sinceHit = 0.0f;
				}
				sinceHit += Time.deltaTime;
				
				time = time + Time.deltaTime;
				// Yielding a value makes the coroutine resume on the next frame, so each loop step
				// spans one frame.
				yield return 0.0f;
			}
		}
		
		yfsAnima.SetTrigger ("cc");
		
		yield return new WaitForSeconds (0.8f);
		
		yfsAnima.gameObject.SetActive (false);
		GameObject.Destroy (yfsAnima.gameObject);
		this.m_IsYfsing = false;
	}
	
	
	
	/// <summary>
	/// The overlay is parented to the hero at local zero and unit scale, and turned 180 degrees
	/// about Y.
	/// </summary>
	private Animator _CreateShaderAnim () {
		
		GameObject _animGo = GameObject.Instantiate (this.m_ShaderAnimaPrefabGO) as GameObject;
		_animGo.SetActive (true);
		
		Animator _animator = _animGo.GetComponent <Animator> ();
		_animator.transform.parent = this.transform;
		_animator.transform.localPosition = Vector3.zero;
		_animator.transform.localScale = Vector3.one;
		_animator.transform.localRotation = Quaternion.Euler (new Vector3 (0, -180, 0));
		
		return _animator;
	}
	
	
	protected override void _Attack () {
		
		if (null == FightController.Instance.monster) {
			return;
		}

		ulong preAtk = this.m_RealTapAttack;
		this.m_RealTapAttack = (ulong)Calculator.CalculateRealTapAtk ((int)this.m_UnitInfo.m_Level, true);
		// When the computed attack is zero, a fixed label text is passed to the fly label, and
		// that label is enlarged further down.
		string attack = (this.m_RealTapAttack <= 0) ? "闪避" : null;
		
		GameTools.PlayVfx (this.m_AttackVFXGO, this.transform.position);
		
		int _index = UnityEngine.Random.Range (0, this.m_AttackArray.Length - 1);
		
		
		// With four entries, the combo index is clamped to 2 and cycles 0, 1, 2 across hits. It is
		// set to -1 after 2, so the next hit starts at 0 again.
		this.m_CombIndex++;
		this.m_CombIndex = Mathf.Min (this.m_CombIndex, this.m_AttackArray.Length - 2);
		_index = this.m_CombIndex;
		
		this.m_CombIndex = this.m_CombIndex >= this.m_AttackArray.Length - 2 ? -1 : this.m_CombIndex;
		
		float _intervalTime = (Time.time - this.m_LastHitTime);
		
		this.m_LastHitTime = Time.time;
		
		// Hits less than 0.5 s apart always use the last animation (index 3), and flag 1 lets it
		// interrupt the one already playing. A gap of more than 2 s falls back to the first step
		// and restarts the combo.
		if (0.5f > _intervalTime ) {
			_index = this.m_AttackArray.Length - 1;
		} else if (2f < _intervalTime) {
			_index = 0;
			this.m_CombIndex = this.m_CombIndex > 0 ? -1 : this.m_CombIndex;
		}
		
		AudioManager.Instance.PlayBladeSlice (_index);
		
		Play (_index + 1, _index == (this.m_AttackArray.Length - 1) ? 1 : 0);

		FightController.Instance.monster.BeAttack (this.m_RealTapAttack, true);

		float labelScale = 1.0f;
		// Because of operator precedence, this condition reads as (a rise over a nonzero previous
		// attack) or (a label text is set).
		if (preAtk != 0 && this.m_RealTapAttack > preAtk || attack != null) {
			labelScale = 1.5f;
		}
		GameTools.AddFlyLabel (this.m_RealTapAttack, labelScale, 20f, attack);

	}
	
	
	/// <summary>
	/// -1 means the next hit begins the combo at index 0.
	/// </summary>
	private int m_CombIndex=-1;
	
	private float m_LastHitTime;
}
