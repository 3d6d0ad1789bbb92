/*
 * Fits the orthographic camera to the screen shape and switches bloom on or off with the
 * high_quality setting every frame.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraView : MonoBehaviour
{
    private BloomOptimized bloom;

	void Start ()
    {
        // シーンの幅を決めて横幅のカメラの倍率を決める
        float ratio = (float)Screen.width / Screen.height;
        // At 16:9 landscape, 5.2/1.78 ≈ 2.9, so 3.2 is used.
        Camera.main.orthographicSize = Mathf.Max(3.2f, 5.2f / ratio);

        bloom = GetComponent<BloomOptimized>();
	}

    void Update()
    {
        bloom.enabled = PlayerPrefs.GetInt("high_quality") > 0;
    }
}
