/*
 * Animates one dropped coin or diamond. Create or CreateDiamond instantiates the prefab under the
 * fight effect container and records the amount. Start scatters the item and drives a drop arc
 * with two tweens, one on a temporary parent and one on the item. Coins then wait three seconds or
 * a click, fly along a curve to the coin counter, credit their amount in OnFlycomplete and are
 * destroyed. Diamonds keep their collider off, never fly and are destroyed after 2.5 s.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinDropItem : MonoBehaviour {
	private ulong number;

	private Vector3 startPosition,TargetPos;
	private Transform mTrans;

    public static bool flyCompleted = false; //标记是否有金币还在飞翔收回去阶段

	private float delay;

	/// <summary>
	/// Shared by all instances; a coin (never a diamond) is added in Start and leaves only in
	/// OnFlycomplete.
	/// </summary>
	public static List<CoinDropItem> dropItemList= new List<CoinDropItem>();

	public bool ifDiamond;
	private delegate Vector3 EasingFunction(Vector3 start, Vector3 now, Vector3 end, float Value);
	//start 初始位置,end 目标位置

	private EasingFunction ease;

	private Transform pTrans;

	/// <summary>
	/// Makes onScaleComplete start the flight once, whether a click or the 3 s timer comes first.
	/// </summary>
	private bool isFlying;

	private List<Vector3> tarposes=new List<Vector3>();
	void Start () {
		if(null==GetComponent<Collider>()){
			gameObject.AddComponent<BoxCollider>();
		}
		delay=Random.Range(0f,0.5f);
		mTrans = transform;
		startPosition=transform.localPosition;
		//随机偏移位置

		startPosition.x += Random.Range (-30f,30f);
		startPosition.y += Random.Range (-20f,20f);

		transform.localPosition=startPosition;

		//计算出平移路径
		Vector3 target1=startPosition+Vector3.up*Random.Range(100f,200f)+Vector3.right*Random.Range(-150f,150f);
        tarposes.Add (target1);
		// The landing x is the apex's horizontal run scaled by the fall to y = -20 against the
		// rise. For example, start (0,100) and apex (60,250) give jl 60, xfactor 120/150*0.9 =
		// 0.72 and landing (103.2,-20).
		float jl = target1.x-startPosition.x;
		tarposes.Add (new Vector3(target1.x+jl*2f,startPosition.y,0f));
		float xfactor = (startPosition.y+20)/(target1.y-startPosition.y)*0.9f;
		tarposes.Add (new Vector3(target1.x+jl*xfactor,-20,0f));
		Vector3 lastTarget = tarposes[tarposes.Count-1];

		NGUITools.AdjustDepth (gameObject,14);


		GetComponent<UIRect> ().alpha = 0.6f;
		TweenAlpha.Begin (gameObject,0.8f,1);

		mTrans.localScale=Vector3.zero;
		iTween.ScaleTo (gameObject,Vector3.one,3);

		// Temporary parent at the apex; the item sits at its origin so horizontal and vertical
		// motion can use separate curves.
		pTrans = new GameObject("ppp").transform;

		pTrans.parent = transform.parent;
		pTrans.localScale=Vector3.one;

		pTrans.localPosition = tarposes[0];
        transform.parent = pTrans;
		transform.localPosition=Vector3.zero;

		// The parent tweens only horizontally (its y stays at the apex) and the child only
		// vertically by r2p. In the example the child drops 270, from 250 to -20.
		Vector3 r2p = lastTarget - pTrans.localPosition;
		r2p.x = 0;
		lastTarget.y=pTrans.localPosition.y;

		TweenPosition t1 = UITweener.Begin<TweenPosition>(pTrans.gameObject,1);
		t1.from=pTrans.localPosition;
		t1.to=lastTarget;
		t1.delay=delay;
		t1.animationCurve=ConfManager.Instance.m_TweenCureGOArray[0].GetComponent<TweenPosition>().animationCurve;

		TweenPosition t2 = UITweener.Begin<TweenPosition>(gameObject,1f);
		t2.from=transform.localPosition;
		t2.to=r2p;
		t2.animationCurve=ConfManager.Instance.m_TweenCureGOArray[1].GetComponent<TweenPosition>().animationCurve;
		t2.delay =delay;
		// Only the child reports completion; both tweens last 1 s with the same delay, so they
		// finish together.
		t2.SetOnFinished(new EventDelegate.Callback(onmoveComplete));
	 

		GetComponent<Collider>().enabled = false;
		isFlying=false;
		GetComponent<UIWidget> ().depth = -10;
		if(ifDiamond==false){
			dropItemList.Add(this);
		}
	}

	private void onmoveComplete(){
		// The item is moved back first, because destroying the temporary parent would also destroy
		// its children.
		transform.parent=pTrans.parent; 
		Destroy(pTrans.gameObject);
		GetComponent<Collider>().enabled = !ifDiamond;
		if(ifDiamond==false){
			// A 3 s value tween used as a timer: its oncomplete starts the flight unless a click
			// already did.
			iTween.ValueTo (gameObject,iTween.Hash ("from",0f,"to",1f,"time",3f,"onupdate","onUpdate","oncomplete","onScaleComplete"));
		}
		SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.CollectCoin2);
	}
	private void onUpdate(){
	}

	private void onScaleComplete(){
		if(isFlying){
			return;
		}
		isFlying = true;
		TargetPos = GamePlayUI.Instance.coinsPosition;
		Vector3[] pathPos = new Vector3[3] ;
		Vector3 midPos = new Vector3();
		float xOffset = (TargetPos.x-mTrans.localPosition.x)*0.5f;
		float yOffset = (TargetPos.y-mTrans.localPosition.y)*0.8f;


		float side = Random.Range(0f,1f)<0.5?1:-1f;
		midPos.x = mTrans.localPosition.x+xOffset;
		// side 1 puts the control point at 1.5 of the horizontal gap and side -1 at -0.5. For
		// example, a gap of 200 gives +300 or -100, so the curve bows to either side.
		midPos.x += 2*xOffset*side;
		midPos.y = mTrans.localPosition.y+yOffset;
		pathPos[0] = transform.localPosition;
		pathPos[1] = midPos;
		pathPos[2] = TargetPos;
		// Points are local to the parent, while the MoveTo path is in world space, so each one is
		// converted.
		for(var i=0;i<pathPos.Length;i++){
			pathPos[i] = mTrans.transform.parent.TransformPoint(pathPos[i]);
		}
		iTween.MoveTo (gameObject,iTween.Hash ("path",pathPos,"movetopath",true,"time",1f,"oncomplete","OnFlycomplete","easetype",iTween.EaseType.easeOutSine)); 
		GetComponent<Collider>().enabled = false;
		SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.CollectCoin);
		GameTools.AddCoinFlyLabel(ConfManager.Instance.m_GoldCollectingNumberGO,transform.position,number);
	}



	private void OnFlycomplete(){
		if(ifDiamond==false){
			dropItemList.Remove(this);
		}
		GamePlayUI.Instance.coinCount = Mathf.Max(0,GamePlayUI.Instance.coinCount -1);
		GamePlayUI.Instance.UpdateShowCoin(number);
		Destroy (gameObject);
	}

	public void OnClick(){
		onScaleComplete ();
	}

	Vector3 tweenFn0(Vector3 start, Vector3 now, Vector3 end, float value){
		if(Vector3.Distance(now,end)<1){
			value=1;
		}
		return Vector3.Lerp(now,end,value*1.3f);
	}
	Vector3 tweenFn1(Vector3 start, Vector3 now, Vector3 end, float value){
		Vector3 target = end;
		value /= 1f;
		end -= start;
		Vector3 ret = end*(7.5625f*value*value)+start;
		if (value < 4/11.0f) {
			ret = end*(7.5625f*value*value)+start;
		}
		else if (value < 8/11.0f) {
			value -= (6/11.0f);
			ret = end*(7.5625f*value*value + 0.75f)+start;
		}
		else if (value < 10/11.0f) {
			value -= (9/11.0f);
			ret = end*(7.5625f*value*value + 0.9375f)+start;
		}
		else {
			value -= (21/22.0f);
			ret = end*(7.5625f*value*value + 0.984375f)+start;
		}

		ret.y -= Mathf.Pow(value,2f)*Mathf.Abs(target.y-start.y);
		ret.y = Mathf.Max(target.y,ret.y);
		return ret;
	}
	Vector3 tweenFn2(Vector3 start, Vector3 now, Vector3 end, float value){
		end -= start;
		return end * Mathf.Sin(value*Mathf.PI*(0.5f)) + start;
	}
	public static CoinDropItem Create(ulong num,Vector3 pos){
		GameObject pref = ConfManager.Instance.m_CoinsDropPrefabGO;
		GameObject go = Instantiate(pref) as GameObject;
		go.transform.parent = FightController.Instance.effectContainerTF;
		go.transform.localScale=Vector3.one;
		go.transform.localPosition=new Vector3(pos.x,pos.y,0);

		CoinDropItem cdi = go.GetComponent<CoinDropItem>();
		cdi.number = num;
		return cdi;
	}

	public static CoinDropItem CreateDiamond(ulong num,Vector3 pos){
		SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.DiamondSound);
		GameObject pref = ConfManager.Instance.m_DiamondDropGO;
		GameObject go = Instantiate(pref) as GameObject;
		go.transform.parent = FightController.Instance.effectContainerTF;
		go.transform.localScale=Vector3.one;
		go.transform.localPosition=new Vector3(pos.x,pos.y,0);
		
		CoinDropItem cdi = go.GetComponent<CoinDropItem>();
		cdi.number = num;
		cdi.ifDiamond=true;
		// 2.5 s outlasts the drop tween (at most 0.5 s delay plus 1 s), so onmoveComplete still
		// runs first.
		Destroy(go,2.5f);
		return cdi;
	}

}
