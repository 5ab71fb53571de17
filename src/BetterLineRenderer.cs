using UnityEngine;

/// <summary>
/// Draws a line as a ribbon mesh that faces the camera, with a colour per point. The mesh is
/// rebuilt in CheckUpdateMesh only when a point, a colour or the camera has changed. Segments whose
/// both ends are fully transparent get no triangles.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class BetterLineRenderer : MonoBehaviour {
	[Tooltip("Width of the ribbon in metres")]
	public float width = 0.01f;

	Vector3[] positions = new Vector3[0];
	Color[] colors = new Color[0];
	bool dirty = true;
	Vector3 lastCameraPos;

	public void SetVertexCount(int count) {
		if (count != positions.Length) {
			System.Array.Resize(ref positions, count);
			System.Array.Resize(ref colors, count);
			dirty = true;
		}
	}

	public void SetPositionAndColor(int index, Vector3 position, Color color) {
		if (positions[index] != position || colors[index] != color) {
			positions[index] = position;
			colors[index] = color;
			dirty = true;
		}
	}

	public void CheckUpdateMesh() {
		Camera cam = Camera.main;
		Vector3 camPos = cam != null ? cam.transform.position : transform.position + Vector3.up;
		if (!dirty && camPos == lastCameraPos) {
			return;
		}
		dirty = false;
		lastCameraPos = camPos;

		int n = positions.Length;
		Vector3[] vertices = new Vector3[n * 2];
		Vector2[] uv = new Vector2[n * 2];
		for (int i = 0; i < n; i++) {
			Vector3 along = positions[Mathf.Min(i + 1, n - 1)] - positions[Mathf.Max(i - 1, 0)];
			Vector3 side = Vector3.Cross(along, camPos - positions[i]);
			if (side.sqrMagnitude < 1e-12f) {
				side = Vector3.Cross(along, Vector3.up);
			}
			side = side.normalized * (width * 0.5f);
			vertices[i * 2] = transform.InverseTransformPoint(positions[i] - side);
			vertices[i * 2 + 1] = transform.InverseTransformPoint(positions[i] + side);
			float v = n > 1 ? (float)i / (n - 1) : 0f;
			uv[i * 2] = new Vector2(0f, v);
			uv[i * 2 + 1] = new Vector2(1f, v);
		}

		System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
		for (int i = 0; i + 1 < n; i++) {
			if (colors[i].a <= 0f && colors[i + 1].a <= 0f) {
				continue;
			}
			int a = i * 2;
			triangles.AddRange(new[] { a, a + 1, a + 2, a + 1, a + 3, a + 2 });
		}

		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.triangles = new int[0];
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
	}
}
