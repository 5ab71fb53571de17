using UnityEngine;

/// <summary>
/// The sparkle shown when rod or line is repaired: one glow runs up the rod from its base to its
/// tip while another sits on the hook; the effect removes itself after its duration.
/// </summary>
public class RepairEffect : MonoBehaviour {
	public ParticleSystem rodSparkles;
	public ParticleSystem hookSparkles;
	[Tooltip("Seconds the effect lasts")]
	public float duration = 1.5f;

	RodController rod;
	Transform hook;
	float timer;

	public void SetRodController(RodController rodController) {
		rod = rodController;
	}

	public void SetHookTransform(Transform t) {
		hook = t;
	}

	void Start() {
		rodSparkles.Play();
		hookSparkles.Play();
	}

	void Update() {
		timer += Time.deltaTime;
		if (rod != null) {
			rodSparkles.transform.position = Vector3.Lerp(rod.GetPos(), rod.GetTopPos(), Mathf.Clamp01(timer / duration));
		}
		if (hook != null) {
			hookSparkles.transform.position = hook.position;
		}
		if (timer >= duration) {
			rodSparkles.Stop();
			hookSparkles.Stop();
			Destroy(gameObject);
		}
	}
}
