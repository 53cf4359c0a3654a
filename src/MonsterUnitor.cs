/*
 * A monster that takes hits, tracks its HP and flags when the HP display should refresh. After
 * m_SpawDuation it becomes attackable. Hero hits replay its "attack" animation, faster the closer
 * together the hits land. Create spawns and initializes an instance, and Destroy plays the death
 * effect and audio and removes the object.
 */
using UnityEngine;

public class MonsterUnitor : MonoBehaviour {

	public Animator m_Animtor;

	public MonsterInfo m_MonsterInfo;

	
	[System.NonSerialized]
	public	ulong m_CurrentHP;
	
	private bool m_CanBeAttack;
	
	[System.NonSerialized]
	public bool m_IsBoss;
	
	public GameObject m_SpawnPSGO;
	
	public GameObject m_DeathPSGO;
	
	public float m_SpawDuation=0.1f;
	
	private int m_Stage;
	
	// Use this for initialization
	void Start () {
	
		if (null == this.m_Animtor) {
			this.m_Animtor = this.GetComponentInChildren <Animator> ();
		}
		
		GameTools.PlayVfx (this.m_SpawnPSGO, transform.position);
		
		if (this.m_IsBoss) {
			
			this.transform.localScale = Vector3.one * 1.8f;
		}
	}
	
	
	private float m_LastTime;
	
	public string monsterName {
		get { 
			return m_MonsterInfo.m_Name; 
		}
	}
	
	public int monsterID {
		get { 
			return m_MonsterInfo.m_ID; 
		}
	}
	
	private float m_UpHPDelay;
	
	[System.NonSerialized]
	public bool m_IsRefrshHP = true;


	
	// Update is called once per frame
	void Update () {
		
		// A refresh is triggered only on the frame the delay crosses from positive to zero or
		// below. A delay that was already non-positive does not trigger it again.
		float preDelay = this.m_UpHPDelay;
		this.m_UpHPDelay -= Time.deltaTime;
		if (0 < preDelay && 0 >= this.m_UpHPDelay) {
			this.m_IsRefrshHP = true;
			this.m_UpHPDelay = 0f;
		}
		
		// Stage -1 is set once the spawn effect is removed or the monster is destroyed. It stops
		// this update after the HP delay is handled.
		if (this.m_Stage == -1) {
			return;	
		}
		
		//status to attack
		if (0 >= this.m_SpawDuation) {
			
			// Once the spawn time has run out, the monster stays attackable from then on. Stage -1
			// is set only if a spawn effect exists to remove.
			this.m_CanBeAttack = true;
			
			//if spawn effect
			if (null != this.m_SpawnPSGO) {
				GameObject.Destroy (this.m_SpawnPSGO.gameObject);
				this.m_SpawnPSGO = null;
				this.m_Stage = -1;
			}
		}
		
		this.m_SpawDuation -= Time.deltaTime;
	}
	
	private float m_AttackLength = -1.0f;
	
	public Vector3 attackWorldPos {
		get {
			// Returns a point 100 units above the monster in its parent's space, so the monster
			// must have a parent.
			return this.transform.parent.TransformPoint (this.transform.localPosition + Vector3.up * 100.0f);
		}
	}
	
	public bool canBeAttack {
		get {
			return this.m_CanBeAttack;
		}
	}
	
	
	public static MonsterUnitor Create (MonsterInfo minfo) {
		
		MonsterUnitor monster = ConfManager.Instance.CreateMonster(minfo.m_ID, FightController.Instance.containerTF);
		// HP is taken from the info's hp value before the info itself is stored.
		monster.m_CurrentHP = minfo.hp;
		monster.m_MonsterInfo = minfo;
		
		return monster;
	}
	
	
	public void BeAttack (ulong damage, bool isHeroAtk = false, float upHPdelay = 0f) {
		
		this.m_CurrentHP = GameTools.SubNum (this.m_CurrentHP, damage);
		// The shorter delay wins: with 0.3 s pending and a new delay of 0.1 s, the delay becomes
		// 0.1 s. A new delay of 0 means the refresh happens now.
		this.m_UpHPDelay = this.m_UpHPDelay > 0 ? Mathf.Min (this.m_UpHPDelay, upHPdelay) : upHPdelay;
		if (0 >= this.m_UpHPDelay) {
			this.m_IsRefrshHP = true;
		}
		
		if (isHeroAtk) {
			AnimatorStateInfo stateInfo = this.m_Animtor.GetCurrentAnimatorStateInfo (0);
			if (stateInfo.IsName ("attack")) {
				this.m_AttackLength = stateInfo.length;
			}
			
			// The length stays -1 until a hit finds the animator already in the "attack" state.
			// Until then, the animation simply restarts.
			if (0 > this.m_AttackLength) {
				this.m_Animtor.Play ("attack");
			} else {
				
				// With a length of 1.0 s and hits 0.25 s apart, e is 0.75, so the speed is 1.525
				// and playback starts at 0.55. Hits a full length or more apart give a speed of 1
				// from the start.
				float e = 1 - Mathf.Min (this.m_AttackLength, Time.time - m_LastTime) / this.m_AttackLength;
				this.m_LastTime = Time.time;
				this.m_Animtor.speed = 1f + e * 0.7f;
				this.m_Animtor.Play ("attack", 0, Mathf.Max (0.0f, e - 0.2f));
			}
			
			// Monster ID 70 selects the female noise, and every other monster uses the male noise.
			if (null != this.m_MonsterInfo && this.m_MonsterInfo.m_ID == 70) {
				AudioManager.Instance.PlayMonsterNoise (GlobalDefine.eMonsterAudioType.Female);
			} else {
				AudioManager.Instance.PlayMonsterNoise (GlobalDefine.eMonsterAudioType.Male);
			}
		}
	}
	
	public void Destroy (bool isBoss) {
		
		// The stage is set to -1 first so that Update skips spawn handling for the rest of this
		// frame.
		this.m_Stage = -1;
		
		GameTools.PlayVfx (m_DeathPSGO, transform.position);
		
		GameObject.Destroy (this.gameObject);
		
		//Play dead audio
		if (isBoss) {
			AudioManager.Instance.PlayAudio (GlobalDefine.AudioType.BossDeath);
		} else {
			AudioManager.Instance.PlayAudio (GlobalDefine.AudioType.MonsterDeath);
		}
	}
}
