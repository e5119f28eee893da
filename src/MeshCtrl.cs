/*
 * Assigns the meshType mesh to the MeshFilter on Start, in the editor too, and removes itself
 * during play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshCtrl : MonoBehaviour {
	public WarMeshType meshType;

	void Start() {
		gameObject.GetComponent<MeshFilter>().sharedMesh = MeshManager.Instance.GetMeshByType(meshType, true);
	}

	void Update() {
		if (Application.isPlaying) {
			Destroy(this);
		}
	}
}
