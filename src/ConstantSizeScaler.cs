/*
 * Rescales the object every frame so it keeps a steady apparent size as seen from the game camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ConstantSizeScaler : MonoBehaviour {

	//
	float scaleForConstantSize;
	Vector3 originalScale;

	//
	public float IconConstantSize = 0.1f;

	//
	void Awake()
	{
		// Captured once, so each frame scales from the authored size instead of compounding the
		// previous frame's scale.
		originalScale = transform.localScale;
	}
	void LateUpdate () {// more up todate with camera transform

		//
		scaleForConstantSize = Helpers.GetCameraConstantScaleSize(Main.Instance.CameraManager.GameCamera.CameraObj, this.transform) * IconConstantSize;

		//
		transform.localScale = originalScale * scaleForConstantSize;
	}
}
