using UnityEngine;
using UnityEngine.UI;

public class FadeInView : MonoBehaviour {
	
	public float duration = .2f;

	Image image;
	Color c;


	// Use this for initialization
	void Start () {
		image = GetComponent<Image>();
		image.enabled = true;
		c = image.color;
	}
	
	// Update is called once per frame
	void Update () {
        c.a -= Time.unscaledDeltaTime / duration;
		image.color = c;
		if(c.a <= 0) {
			Destroy(gameObject);
		}
	}
}
