/*
 * Turns a mesh inside out at Start. It negates every normal and swaps the first two indices of
 * each triangle, which reverses the winding so the back faces become front faces.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter))]
public class ReverseNormals : MonoBehaviour{
	void Start() {
		GetComponent<Renderer>().enabled = true;
		MeshFilter filter = GetComponent(typeof (MeshFilter)) as MeshFilter;
		if(filter != null) {
			// Reading filter.mesh gives this object its own mesh instance, so a shared mesh asset
			// is not changed.
			Mesh mesh = filter.mesh;
			Vector3[] normals = mesh.normals;
			for(int i=0;i<normals.Length;i++)
				normals[i] = -normals[i];
			mesh.normals = normals;
   
			for(int m=0;m<mesh.subMeshCount;m++) {
				int[] triangles = mesh.GetTriangles(m);
				for(int i=0;i<triangles.Length;i+=3) {
					int temp = triangles[i];
					triangles[i] = triangles[i + 1];
					triangles[i + 1] = temp;
				}
				mesh.SetTriangles(triangles, m);
			}
		}       
	}
}
