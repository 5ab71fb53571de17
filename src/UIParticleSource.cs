using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sprite particles for interface effects (stars round a badge, sparks along a stamped text):
/// copies of a template sprite start on an ellipse round the source, drift outward and fade.
/// </summary>
public class UIParticleSource : MonoBehaviour
{
	/// <summary>
	/// Template particle, kept inactive.
	/// </summary>
	public UISprite particle;
	/// <summary>
	/// Seconds the source emits after Show; 0 emits until StopEmitting.
	/// </summary>
	public float lifetime = 1f;
	/// <summary>
	/// Seconds each particle lives.
	/// </summary>
	public float particleLifetime = 0.5f;
	/// <summary>
	/// Half width and half height of the ellipse the particles start on.
	/// </summary>
	public Vector2 startRadius = new Vector2(10, 10);
	public float particlesPerSecond = 20f;
	/// <summary>
	/// Outward speed in pixels per second.
	/// </summary>
	public float speed = 30f;

	class Particle
	{
		public UISprite sprite;
		public Vector3 direction;
		public float age;
	}

	private List<Particle> particles = new List<Particle>();
	private bool emitting;
	private float emitTime;
	private float emitCarry;

	void Awake()
	{
		particle.cachedGameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		emitting = true;
		emitTime = 0;
		emitCarry = 0;
	}

	public void StopEmitting()
	{
		emitting = false;
	}

	public void Hide()
	{
		emitting = false;
		foreach (Particle p in particles)
		{
			Destroy(p.sprite.cachedGameObject);
		}
		particles.Clear();
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (emitting)
		{
			emitTime += dt;
			emitCarry += particlesPerSecond * dt;
			while (emitCarry >= 1)
			{
				emitCarry -= 1;
				Emit();
			}
			if (lifetime > 0 && emitTime >= lifetime)
			{
				emitting = false;
			}
		}
		for (int i = particles.Count - 1; i >= 0; i--)
		{
			Particle p = particles[i];
			p.age += dt;
			if (p.age >= particleLifetime)
			{
				Destroy(p.sprite.cachedGameObject);
				particles.RemoveAt(i);
				continue;
			}
			p.sprite.cachedTransform.localPosition += p.direction * speed * dt;
			p.sprite.alpha = 1 - p.age / particleLifetime;
		}
	}

	void Emit()
	{
		float angle = Random.Range(0f, Mathf.PI * 2);
		Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
		GameObject go = Instantiate(particle.cachedGameObject);
		go.transform.parent = transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = new Vector3(dir.x * startRadius.x, dir.y * startRadius.y, 0);
		go.SetActive(true);
		Particle p = new Particle();
		p.sprite = go.GetComponent<UISprite>();
		p.direction = dir;
		particles.Add(p);
	}
}
