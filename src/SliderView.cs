/*
 * Shows a 0-to-1 slider value as rounded percentage text, so 0.456 shows as 46%.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderView : MonoBehaviour
{
    public Text valueText;
    public Slider slider;
   
    public void OnValueChanged(float s)
    {
        valueText.text = string.Format("{0:N0}%", s * 100);
    }
}
