using UnityEngine;

/// <summary>
/// Holds the shop's particle effects; Reset stops and clears every one of them.
/// </summary>
public class ShopEffects : MonoBehaviour {

	public void Reset() {
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) {
			ps.Stop();
			ps.Clear();
		}
	}
}
