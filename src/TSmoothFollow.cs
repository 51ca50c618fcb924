using UnityEngine;

/// <summary>
/// Follow camera: eases toward distance behind and height above the target (behind along the
/// target's yaw) and looks at it; Shake_Camera jolts it for a while (damage).
/// </summary>
public class TSmoothFollow : MonoBehaviour {
	private static TSmoothFollow FInstance;
	public static TSmoothFollow Instance { get { return FInstance; } }

	public Transform target;
	public float distance = 8.0f;
	public float height = 5.0f;

	private Vector3 FPosition;
	private float FShake_Time0;
	private float FShake_Time1;

	void Awake () {
		FInstance = this;
		FPosition = transform.position;
	}

	void LateUpdate () {
		if(target == null) return;
		// Only the target's yaw counts, so a tilted car does not tip the camera.
		Vector3 AWanted = target.position + Quaternion.Euler(0, target.eulerAngles.y, 0) * new Vector3(0, height, -distance);
		FPosition = Vector3.Lerp(FPosition, AWanted, Time.deltaTime * 5.0f);
		transform.position = FPosition;
		transform.rotation = Quaternion.LookRotation(target.position - FPosition);
		if(FShake_Time1 > 0) {
			FShake_Time1 -= Time.deltaTime;
			if(FShake_Time1 < 0) FShake_Time1 = 0;
			// A random offset of up to 0.5 units that dies away with the time left; the eased
			// place itself is not moved.
			float r = FShake_Time1 / FShake_Time0 * 0.5f;
			transform.position = FPosition + new Vector3(Random.Range(-r, r), Random.Range(-r, r), Random.Range(-r, r));
		}
	}

	public void Shake_Camera(float _time) {
		FShake_Time0 = FShake_Time1 = _time;
	}
}
