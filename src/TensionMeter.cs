using UnityEngine;

/// <summary>
/// The HUD meter of the line tension during the fight, with the hooked fish's strength beside it.
/// While a fish nibbles, the tension bar beats at twitchSpeed, as far up as the fish's weight
/// reads on the scale (weightScale turns grams into the meter's 0..1).
/// </summary>
public class TensionMeter : MonoBehaviour {
	public UIProgressBar tensionBar;
	public UIProgressBar strengthBar;

	public float twitchSpeed = 10f;
	public float weightScale { get; set; }
	public float tension { get; set; }
	public float fishStrength { get; set; }

	bool twitching;
	float twitchAmplitude;
	float twitchTime;

	public void StartTwitching(float weight) {
		twitching = true;
		twitchAmplitude = Mathf.Clamp01(weight * weightScale);
		twitchTime = 0f;
	}

	public void StopTwitching() {
		twitching = false;
	}

	public void SetVisible(bool visible) {
		tensionBar.gameObject.SetActive(visible);
		strengthBar.gameObject.SetActive(visible);
	}

	void Update() {
		float shown = tension;
		if (twitching) {
			twitchTime += Time.deltaTime;
			shown += twitchAmplitude * Mathf.Abs(Mathf.Sin(twitchTime * twitchSpeed));
		}
		tensionBar.value = Mathf.Clamp01(shown);
		strengthBar.value = Mathf.Clamp01(fishStrength);
	}
}
