/*
 * Solves a two-bone chain analytically. This object is the end, its parent the lower joint, and
 * its grandparent the upper joint. Each LateUpdate rereads bone lengths from local positions,
 * clamps the target distance just under full reach, gets the joint angle from the law of cosines,
 * and sets both joints' local z rotations minus their rest angles. Because it runs in LateUpdate,
 * it sees the lower joint that ArmRescaling moved in Update.
 */
using UnityEngine;

public class IKSolver2D : MonoBehaviour {

	public Transform Target;
	public bool BendCCW = false;

	private Transform _end = null;
	private Transform _lower = null;
	private Transform _upper = null;
	private Transform _root = null;

	private Vector3 _upperLeg;
	private Vector3 _lowerLeg;

	private float _upperLength, _lowerLength, _maxLength;
	private float _upperBias,   _lowerBias;

	public Transform Upper {
		get { return _upper; }
	}

	public Transform Root {
		get { return _root; }
	}

	public Transform Lower {
		get { return _lower; }
	}

	public Transform End {
		get { return _end; }
	}

	private void Awake() {
		GetTransforms();
	}

	private void GetTransforms() {
		if (_end == null) {
			_end = transform;
		}

		_lower = _end.parent;
		_upper = _lower.parent;

		if (_upper != null) {
			_root = _upper.parent;
		}
	}

	private void UpdateJoints() {
		_upperLeg = _lower.localPosition;
		_lowerLeg = _end.localPosition;
		
		_upperLength = _upperLeg.magnitude;
		_lowerLength = _lowerLeg.magnitude;
		// Taking a little off full reach keeps the Acos argument at or below 1 when the arm is
		// straight.
		_maxLength = _upperLength + _lowerLength - 0.0001f;
		
		_upperBias = Mathf.Atan2(_upperLeg.y, _upperLeg.x);
		_lowerBias = Mathf.Atan2(_lowerLeg.y, _lowerLeg.x);
	}

	private void LateUpdate() {
		if (InGameOptions.Paused) {
			return;
		}

		if (Target == null) {
			return;
		}
		
		UpdateJoints();
		
		Vector3 targetPos = Target.position;
		Vector3 rootPos = _upper.position;
		
		Vector3 fromRootToEnd = targetPos - rootPos;
		
		if (fromRootToEnd.magnitude > _maxLength) {
			fromRootToEnd = fromRootToEnd.normalized * _maxLength;
		}
		
		Vector3 localTargetPosition = fromRootToEnd;
		
		if (_root != null){
			// Rotations are local, so the direction is put into root space; with no root, world
			// space is used.
			localTargetPosition = _root.InverseTransformDirection(fromRootToEnd);
		}
		
		float angleA    = localTargetPosition.x;
		float adjacentA = localTargetPosition.y;
		
		// inverse kinematics
		float angleC = Mathf.Acos((angleA * angleA + adjacentA * adjacentA - 
		                           _upperLeg.sqrMagnitude - _lowerLeg.sqrMagnitude) / 
		                          (2 * _lowerLength * _upperLength));
		
		if (BendCCW){
			angleC *= -1;
		}
		
		float oppositeC = angleA * (_upperLength + _lowerLength * Mathf.Cos(angleC)) + 
								  adjacentA * (_lowerLength * Mathf.Sin(angleC));
		
		float adjacentC = adjacentA * (_upperLength + _lowerLength * Mathf.Cos(angleC)) - 
								angleA * (_lowerLength * Mathf.Sin(angleC));
		
		float angle1 = Mathf.Atan2(adjacentC, oppositeC);

		
		float rot1 = (angle1 - _upperBias) * Mathf.Rad2Deg;
		
		// A target nearer than the bones can fold makes Acos return NaN; the joints then keep last
		// frame's rotation.
		if (!float.IsNaN(rot1)) {
			_upper.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, rot1));
		}
		
		float rot2 = (angleC - _lowerBias + _upperBias) * Mathf.Rad2Deg;
		
		if (!float.IsNaN(rot2)) {
			_lower.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, rot2));
		}
	}
}
