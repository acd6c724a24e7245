using UnityEngine;

/// <summary>
/// The camera whose screen carries the old-TV distortion; effects reach its OLDTVScreen children
/// through the one instance.
/// </summary>
public class DistortionCamera : MonoBehaviour
{
	public static DistortionCamera instance;

	private void Awake()
	{
		instance = this;
	}
}
