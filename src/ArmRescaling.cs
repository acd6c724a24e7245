/*
 * Stretches or shortens an arm to match how far away its IK target is. Start records this object's
 * distance to the IK solver and the upper-to-lower bone length. Update then moves the lower joint
 * along the upper bone by a ratio and sets the bicep sprite's vertical scale to the same ratio.
 */
using UnityEngine;

public class ArmRescaling : MonoBehaviour {

	public float CompressionLow = 0;

	private IKSolver2D _ikSolver = null;
	private float _maxDistance = 0;

	private float _upperToLower = 0;

	private Transform _bicepSprite = null;

	private float _xSign = 0;

	private void Start() {
		_ikSolver = GetComponentInChildren<IKSolver2D>();
		_maxDistance = Vector3.Distance(transform.position, _ikSolver.transform.position);
		_upperToLower = Vector3.Distance(_ikSolver.Upper.position, _ikSolver.Lower.position);

		_bicepSprite = _ikSolver.Upper.Find("bicep_sprite");
		if (_bicepSprite != null) {
			// Keeps the sprite's authored x scale, including its sign, so only the y scale changes
			// later.
			_xSign = _bicepSprite.localScale.x;
		}
	}

	private void Update() {
		if (InGameOptions.Paused) {
			return;
		}

		float distToTarget = Vector3.Distance(transform.position, _ikSolver.Target.position);
		// The ratio is target distance over the start distance. For example, 1 over 2 gives 0.5,
		// and with CompressionLow 0.7 that becomes 0.7.
		float dynCompression = Mathf.Clamp(distToTarget / _maxDistance, CompressionLow, 1f);
		_ikSolver.Lower.position = _ikSolver.Upper.position + _ikSolver.Upper.up * _upperToLower * dynCompression;

		if (_bicepSprite != null) {
			_bicepSprite.localScale = new Vector3(_xSign, dynCompression, 1f);
		}
	}
}
