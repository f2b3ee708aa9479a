/*
 * Forces one-off renders around a given object or position, using a hidden orthographic camera
 * that draws into a 32x32 render texture. initialize creates the camera once, and every public
 * entry point calls it first. Start waits three frames and then calls Cleanup, which destroys the
 * camera, its texture and the loader's own game object, so a loader lasts only a few frames.
 */
using System.Collections;
using UnityEngine;

public class AssetGPULoader : MonoBehaviour {
	
	bool isInitialized = false;
	Camera activeCamera = null;
	
	public static AssetGPULoader Loader {
		get {
			// FindObjectOfType returns the first active loader in the scene, or null when there is
			// none.
			return (AssetGPULoader)GameObject.FindObjectOfType(typeof(AssetGPULoader));
		}
	}
	
	private void initialize() {
		if (isInitialized)
			return;
		GameObject obj = new GameObject("Preload Camera");
		activeCamera = obj.AddComponent<Camera>();
		activeCamera.isOrthoGraphic = true;
		// orthographicSize is half the view height, so 1536 gives a view 3072 units tall.
		activeCamera.orthographicSize = 1024.0f * 1.5f;
		RenderTexture rt = new RenderTexture(32, 32, 24, RenderTextureFormat.ARGB32);
		activeCamera.targetTexture = rt;
		// A disabled camera draws only when Render is called explicitly.
		activeCamera.enabled = false;
		isInitialized = true;
	}
	
	void Awake() {
		this.initialize();
	}

	IEnumerator Start() {
		yield return null;
		yield return null;
		yield return null;
		this.Cleanup();
	}
	
	public void PreLoadObject(string objName) {
		GameObject obj = GameObject.Find(objName);
		this.PreLoadObject(obj);
	}
	
	public void PreLoadObject(GameObject obj) {
		this.initialize();
		
		if (obj == null)
			return;
		
		// An inactive object is switched on just for the render and then switched off again, so
		// its activeSelf is left as it was.
		bool objActive = obj.activeSelf;
		if (!objActive)
			obj.SetActive(true);
		
		this.snapshotObject(obj);
		
		if (!objActive)
			obj.SetActive(false);
	}
	
	public void PreLoadPosition(Vector3 position) {
		this.initialize();
		this.snapshotPosition(position);
	}
	
	private void snapshotPosition(Vector3 position) {
		// The camera starts with identity rotation and looks along +z, so moving it back 500 units
		// puts the target in front of it.
		position.z -= 500.0f;
 		activeCamera.transform.position = position;
		activeCamera.Render();
	}
	
	private void snapshotObject(GameObject obj) {
		Vector3 position = obj.transform.position;
		this.snapshotPosition(position);
	}
	
	public void Cleanup() {
		this.initialize();
		// The texture is taken before the camera is destroyed, so it can be destroyed as well.
		RenderTexture rt = activeCamera.targetTexture;
		Destroy(activeCamera.gameObject);
		this.activeCamera = null;
		Destroy(rt);
		Destroy(this.gameObject);
	}
}
