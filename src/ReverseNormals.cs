/*
 * Turns the mesh inside out at startup by negating every normal and swapping the first two indices
 * of each triangle in every submesh, which reverses winding, then hands the flipped mesh to the
 * MeshCollider.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class ReverseNormals : MonoBehaviour
{
	private void Start()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshFilter != null)
		{
			Mesh mesh = meshFilter.mesh;
			Vector3[] normals = mesh.normals;
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = -normals[i];
			}
			mesh.normals = normals;
			for (int j = 0; j < mesh.subMeshCount; j++)
			{
				int[] triangles = mesh.GetTriangles(j);
				for (int k = 0; k < triangles.Length; k += 3)
				{
					int first = triangles[k];
					triangles[k] = triangles[k + 1];
					triangles[k + 1] = first;
				}
				mesh.SetTriangles(triangles, j);
			}
		}
		GetComponent<MeshCollider>().sharedMesh = meshFilter.mesh;
	}
}
