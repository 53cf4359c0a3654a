/*
 * Turns this object toward a point that eases after the target smoothly.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour {
	[SerializeField]private Transform _target;
	private Vector3 _lookAtTarget;
	[SerializeField]private float _speed = 0.5f;
	
	// Update is called once per frame
	void Update () {
		// Each frame closes a fraction deltaTime*_speed of the remaining gap.
		_lookAtTarget = Vector3.Lerp(_lookAtTarget, _target.position, Time.deltaTime * _speed);
		transform.LookAt(_lookAtTarget);
	}
}
