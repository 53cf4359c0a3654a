/*
 * Moves a projectile toward a local target position and deals its damage when it arrives. It then
 * shrinks the projectile and destroys it once the destroy particle duration has passed. The
 * projectile is also destroyed on any frame with no current monster.
 */
using UnityEngine;

public class Missle : MonoBehaviour {

	public Transform m_TF;
	
	public ParticleSystem m_DestroyPS;
	
	[System.NonSerialized]
	public Vector3 m_TargetPos;
	[System.NonSerialized]
	public ulong m_Damage;
	
	int m_Stage;
	
	
	float m_DestroyDuration;
	
	// Use this for initialization
	void Start () {
		
		this.m_TF = this.transform;
	}
	
	
	void Update () {
		
		if (null == FightController.Instance.monster) {
			
			GameObject.Destroy (this.gameObject) ;
			return;
		}
		
		//go stage
		if (0 == this.m_Stage) {
			
			Vector3 _cur = this.m_TF.localPosition;
			
			Vector3 _dir = this.m_TargetPos - _cur;
			_dir.Normalize ();
			
			// MoveUpdate is called every frame, which moves the object a step toward the target
			// each frame rather than starting a one-off tween.
			iTween.MoveUpdate (this.m_TF.gameObject, iTween.Hash (
			 "speed", 0.1f,
			 "position", this.m_TargetPos,
			"islocal", true,
			"easetype", iTween.EaseType.easeOutSine));
			
			this.m_TF.localRotation = Quaternion.LookRotation (_dir);
			
			//it boom!
			if (0.5f > Vector3.Distance (this.m_TF.localPosition, this.m_TargetPos)) {
				
				// Changing the stage before applying damage means the damage is applied only once.
				this.m_Stage = 1;
				
				this.ApplyDamage ();
			}
			
		} else if (1 == this.m_Stage) {
			//it proj has boom and destroy
			
			this.m_TF.localScale = Vector3.Lerp (this.m_TF.localScale, Vector3.zero, 0.5f);
			
			// If there is no destroy particle system, the duration stays at 0, so the projectile
			// is destroyed on the first frame of stage 1.
			if (0 >= this.m_DestroyDuration) {
				
				GameObject.Destroy (this.gameObject);
			}
			this.m_DestroyDuration -= Time.deltaTime;
		}
	}
	
	
	void ApplyDamage () {
		
		if (null != FightController.Instance.monster) {
			
			FightController.Instance.monster.BeAttack (this.m_Damage);
		}
		
		if (null != this.m_DestroyPS) {
			this.m_DestroyDuration = this.m_DestroyPS.duration;
			this.m_DestroyPS.Play ();
		}
	}
	
	
	//effect
	Vector3 EaseOutSine (Vector3 start, Vector3 end, float value) {
		end -= start;
		return end * Mathf.Sin(value * (0.5f * Mathf.PI)) + start;
	}
}
