using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scatters copies of one animal at random in the water around its object: within radius, between
/// the depths given, only where the ground lies below the animal, each facing a random way.
/// </summary>
public class PlaceRandomSealife : MonoBehaviour {
	public GameObject prefab;
	public int count = 5;
	public float radius = 30f;
	[Tooltip("Depths below the water surface, in metres")]
	public float minDepth = 0.5f;
	public float maxDepth = 3f;
	public float waterLevel = 0f;

	List<GameObject> animals = new List<GameObject>();

	public void CreateAnimals() {
		RemoveAnimals();
		Terrain terrain = Terrain.activeTerrain;
		// Places on land are skipped; a few tries per animal are made.
		for (int tries = 0; tries < count * 4 && animals.Count < count; tries++) {
			Vector2 c = Random.insideUnitCircle * radius;
			Vector3 pos = transform.position + new Vector3(c.x, 0f, c.y);
			pos.y = waterLevel - Random.Range(minDepth, maxDepth);
			if (terrain != null && terrain.transform.position.y + terrain.SampleHeight(pos) >= pos.y) {
				continue;
			}
			GameObject animal = Instantiate(prefab, pos, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
			animal.transform.parent = transform;
			animal.SetActive(true);
			animals.Add(animal);
		}
	}

	public void RemoveAnimals() {
		foreach (GameObject animal in animals) {
			if (animal != null) {
				Destroy(animal);
			}
		}
		animals.Clear();
	}
}
