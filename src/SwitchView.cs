/*
 * Animates a slider toward 1 or 0 to show an on/off state that OnClick flips.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchView : MonoBehaviour
{
    private const float lerpSpeed = 15;
    
    public Slider slider;
    public bool switchOn;

    void Start()
    {
        slider.value = switchOn ? 1 : 0;
    }

    // Update is called once per frame
    void Update()
    {
        int target = switchOn ? 1 : 0;
        // Uses unscaled time, so the switch still moves while time is paused; each frame closes a
        // fixed fraction of the remaining gap.
        float speed = Time.unscaledDeltaTime * lerpSpeed;
        
        slider.value = Mathf.Lerp(slider.value, target, speed);
    }

    public void OnClick()
    {
        switchOn = !switchOn;
    }
}
