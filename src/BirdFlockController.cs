using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A flock of birds circling above its object: each bird flies its own circle, at its own height
/// and pace, rising and sinking a little as it goes.
/// </summary>
public class BirdFlockController : MonoBehaviour {
	public GameObject birdPrefab;
	public int birdCount = 6;
	[Tooltip("Average radius of the circles, in metres")]
	public float radius = 25f;
	[Tooltip("Average height above the object, in metres")]
	public float height = 15f;
	[Tooltip("Flying speed in metres per second")]
	public float speed = 8f;

	class Bird {
		public Transform transform;
		public float angle;
		public float radius;
		public float height;
		public float angularSpeed;
	}

	List<Bird> birds = new List<Bird>();

	public void SpawnBirds() {
		RemoveBirds();
		for (int i = 0; i < birdCount; i++) {
			GameObject go = Instantiate(birdPrefab);
			go.transform.parent = transform;
			go.SetActive(true);
			Bird bird = new Bird();
			bird.transform = go.transform;
			bird.angle = Random.Range(0f, 2f * Mathf.PI);
			bird.radius = radius * Random.Range(0.6f, 1.4f);
			bird.height = height + Random.Range(-3f, 3f);
			bird.angularSpeed = speed * Random.Range(0.8f, 1.2f) / bird.radius;
			birds.Add(bird);
			Place(bird);
		}
	}

	public void RemoveBirds() {
		foreach (Bird bird in birds) {
			if (bird.transform != null) {
				Destroy(bird.transform.gameObject);
			}
		}
		birds.Clear();
	}

	void Update() {
		foreach (Bird bird in birds) {
			bird.angle += bird.angularSpeed * Time.deltaTime;
			Place(bird);
		}
	}

	void Place(Bird bird) {
		Vector3 center = transform.position;
		Vector3 offset = new Vector3(Mathf.Cos(bird.angle), 0f, Mathf.Sin(bird.angle)) * bird.radius;
		float rise = Mathf.Sin(bird.angle * 3f) * 1f;
		bird.transform.position = center + offset + Vector3.up * (bird.height + rise);
		// Flying counter-clockwise seen from above, along the tangent of the circle.
		Vector3 heading = new Vector3(-Mathf.Sin(bird.angle), 0f, Mathf.Cos(bird.angle));
		bird.transform.rotation = Quaternion.LookRotation(heading);
	}
}
