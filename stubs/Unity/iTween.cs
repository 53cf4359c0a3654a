// Stands in for the iTween tweening library. Holds only what the game calls: each tween is a component on
// its target that moves the value linearly over the frames (every ease type) and then sends oncomplete.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutSine }
	public enum LoopType { loop }

	enum Kind { Move, Scale, Value, Fade, Shake }

	Kind mKind;
	Hashtable mArgs;
	float mTime;
	float mDelay;
	float mElapsed;
	bool mStarted;
	bool mLocal;
	Vector3[] mPoints;
	float mFrom;
	float mTo;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }

	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

	// From the given alpha back to the one the target's widget has now.
	public static void FadeFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Fade); }

	public static void ShakePosition(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), Kind.Shake); }

	// Called every frame: one step of the way toward position.
	public static void MoveUpdate(GameObject target, Hashtable args)
	{
		float time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 0.05f;
		bool local = args.Contains("islocal") && (bool)args["islocal"];
		Transform t = target.transform;
		Vector3 from = local ? t.localPosition : t.position;
		Vector3 pos = Vector3.Lerp(from, (Vector3)args["position"], Mathf.Clamp01(Time.deltaTime / time));
		if (local) t.localPosition = pos;
		else t.position = pos;
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.Dispose();
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		// A new tween of a kind replaces the one the target runs already.
		foreach (iTween old in target.GetComponents<iTween>())
			if (old.enabled && old.mKind == kind) old.Dispose();
		iTween tween = target.AddComponent<iTween>();
		tween.mKind = kind;
		tween.mArgs = args;
		tween.mTime = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.mDelay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.mLocal = args.Contains("islocal") && (bool)args["islocal"];
	}

	void Dispose()
	{
		enabled = false;
		Destroy(this);
	}

	Vector3 Position
	{
		get { return mLocal ? transform.localPosition : transform.position; }
		set { if (mLocal) transform.localPosition = value; else transform.position = value; }
	}

	// The start values are taken when the delay is over, as iTween does.
	void Begin()
	{
		mStarted = true;
		switch (mKind)
		{
			case Kind.Move:
				Vector3[] path = mArgs.Contains("path") ? (Vector3[])mArgs["path"] : new Vector3[] { (Vector3)mArgs["position"] };
				bool toPath = !mArgs.Contains("movetopath") || (bool)mArgs["movetopath"];
				bool fromHere = toPath && Position != path[0];
				mPoints = new Vector3[path.Length + (fromHere ? 1 : 0)];
				if (fromHere) mPoints[0] = Position;
				path.CopyTo(mPoints, fromHere ? 1 : 0);
				if (mPoints.Length == 1) mPoints = new Vector3[] { Position, path[0] };
				break;
			case Kind.Scale:
				mPoints = new Vector3[] { transform.localScale, (Vector3)mArgs["scale"] };
				break;
			case Kind.Value:
				mFrom = Convert.ToSingle(mArgs["from"]);
				mTo = Convert.ToSingle(mArgs["to"]);
				break;
			case Kind.Fade:
				UIWidget w = GetComponent<UIWidget>();
				mFrom = Convert.ToSingle(mArgs["alpha"]);
				mTo = w != null ? w.alpha : 1f;
				break;
			case Kind.Shake:
				mPoints = new Vector3[] { Position, (Vector3)mArgs["amount"] };
				break;
		}
	}

	void Update()
	{
		if (mDelay > 0f)
		{
			mDelay -= Time.deltaTime;
			return;
		}
		if (!mStarted) Begin();
		mElapsed += Time.deltaTime;
		float f = mTime > 0f ? Mathf.Clamp01(mElapsed / mTime) : 1f;
		Apply(f);
		if (f < 1f) return;
		if (mArgs.Contains("looptype") && (LoopType)mArgs["looptype"] == LoopType.loop)
		{
			mElapsed = 0f;
			return;
		}
		Dispose();
		if (mArgs.Contains("oncomplete"))
		{
			GameObject receiver = mArgs.Contains("oncompletetarget") ? (GameObject)mArgs["oncompletetarget"] : gameObject;
			receiver.SendMessage((string)mArgs["oncomplete"], mArgs["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		}
	}

	void Apply(float f)
	{
		switch (mKind)
		{
			case Kind.Move:
				float along = f * (mPoints.Length - 1);
				int i = Mathf.Min((int)along, mPoints.Length - 2);
				Position = Vector3.Lerp(mPoints[i], mPoints[i + 1], along - i);
				break;
			case Kind.Scale:
				transform.localScale = Vector3.Lerp(mPoints[0], mPoints[1], f);
				break;
			case Kind.Value:
				if (mArgs.Contains("onupdate"))
					gameObject.SendMessage((string)mArgs["onupdate"], Mathf.Lerp(mFrom, mTo, f), SendMessageOptions.DontRequireReceiver);
				break;
			case Kind.Fade:
				UIWidget w = GetComponent<UIWidget>();
				if (w != null) w.alpha = Mathf.Lerp(mFrom, mTo, f);
				break;
			case Kind.Shake:
				Vector3 a = mPoints[1] * (1f - f);
				Position = mPoints[0] + new Vector3(UnityEngine.Random.Range(-a.x, a.x), UnityEngine.Random.Range(-a.y, a.y), UnityEngine.Random.Range(-a.z, a.z));
				break;
		}
	}
}
