using UnityEngine;

/// <summary>
/// The water effects of the fishing scene: each call emits a burst of its particle system at the
/// given place, on the water surface (bubbles rise from where they are made).
/// </summary>
public class ParticleWaterRipples : MonoBehaviour {
	[Tooltip("Height of the water surface")]
	public float waterLevel = 0f;
	public ParticleSystem waves;
	public ParticleSystem bubbles;
	public ParticleSystem splashes;
	public ParticleSystem bigSplashes;
	public ParticleSystem flatSplashes;
	public int waveParticles = 3;
	public int bubbleParticles = 6;
	public int splashParticles = 15;
	public int bigSplashParticles = 40;
	public int flatSplashParticles = 10;

	public void Wave(Vector3 p) {
		Emit(waves, OnSurface(p), waveParticles);
	}

	public void Bubble(Vector3 p) {
		Emit(bubbles, p, bubbleParticles);
	}

	public void Splash(Vector3 p) {
		Emit(splashes, OnSurface(p), splashParticles);
	}

	public void BigSplash(Vector3 p) {
		Emit(bigSplashes, OnSurface(p), bigSplashParticles);
	}

	public void FlatSplash(Vector3 p) {
		Emit(flatSplashes, OnSurface(p), flatSplashParticles);
	}

	Vector3 OnSurface(Vector3 p) {
		p.y = waterLevel;
		return p;
	}

	void Emit(ParticleSystem ps, Vector3 p, int count) {
		ps.transform.position = p;
		ps.Emit(count);
	}
}
