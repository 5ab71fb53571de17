using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds the mesh of a square water patch as a binary triangle tree (ROAM): starting from two
/// right triangles, a triangle is split at the middle of its long edge while that edge is long
/// compared with its distance to the given line, so the mesh is fine along the line and coarse
/// far from it.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class ROAM : MonoBehaviour {
	[Tooltip("Side of the square patch in metres")]
	public float size = 256f;
	[Tooltip("Shortest edge that is still split, in metres")]
	public float minEdge = 1f;
	[Tooltip("Higher values refine further away from the line")]
	public float detail = 0.5f;
	public int maxDepth = 16;

	Vector3 lineStart, lineEnd;
	List<Vector3> vertices = new List<Vector3>();

	public void CreateMeshFor(Vector3 start, Vector3 end) {
		lineStart = start;
		lineEnd = end;
		vertices.Clear();

		// Corners counted clockwise from above, so the triangles face up.
		Vector3 c = (start + end) * 0.5f;
		float h = size * 0.5f;
		Vector3 p0 = c + new Vector3(-h, 0f, -h);
		Vector3 p1 = c + new Vector3(h, 0f, -h);
		Vector3 p2 = c + new Vector3(h, 0f, h);
		Vector3 p3 = c + new Vector3(-h, 0f, h);
		Split(p3, p2, p0, 0);
		Split(p1, p0, p2, 0);

		Vector3[] local = new Vector3[vertices.Count];
		Vector2[] uv = new Vector2[vertices.Count];
		int[] triangles = new int[vertices.Count];
		for (int i = 0; i < local.Length; i++) {
			local[i] = transform.InverseTransformPoint(vertices[i]);
			uv[i] = new Vector2((vertices[i].x - p0.x) / size, (vertices[i].z - p0.z) / size);
			triangles[i] = i;
		}

		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.triangles = new int[0];
		mesh.vertices = local;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}

	// The right angle is at apex; left to right is the long edge, wound apex, left, right.
	void Split(Vector3 apex, Vector3 left, Vector3 right, int depth) {
		Vector3 mid = (left + right) * 0.5f;
		float edge = (right - left).magnitude;
		if (depth < maxDepth && edge > minEdge && edge > DistanceToLine(mid) * detail) {
			Split(mid, apex, left, depth + 1);
			Split(mid, right, apex, depth + 1);
		} else {
			vertices.Add(apex);
			vertices.Add(left);
			vertices.Add(right);
		}
	}

	float DistanceToLine(Vector3 p) {
		Vector3 d = lineEnd - lineStart;
		float t = d.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - lineStart, d) / d.sqrMagnitude) : 0f;
		return (p - (lineStart + d * t)).magnitude;
	}
}
