/*
 * Colours a medal from a tier triple. main picks the medal colour and the particle effect (1
 * silver, 2 gold, 3 platinum, none for 0) and must be 0 to 3. sub picks the ribbon colour and must
 * be 0 to 2. subsub shows exactly one of three stripes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MedalView : MonoBehaviour
{
    public Color[] mainTierColors = new Color[4];
    public Color[] subTierColors = new Color[3];
    public GameObject stripe1;
    public GameObject stripe2;
    public GameObject stripe3;
    public GameObject platinumParticles;
    public GameObject goldParticles;
    public GameObject silverParticles;
    public Image medal;
    public Image ribbon;

    public void SetTier(int main, int sub, int subsub)
    {
        medal.color = mainTierColors[main];
        ribbon.color = subTierColors[sub];

        stripe1.SetActive(subsub == 0);
        stripe2.SetActive(subsub == 1);
        stripe3.SetActive(subsub == 2);

        platinumParticles.SetActive(main == 3);
        goldParticles.SetActive(main == 2);
        silverParticles.SetActive(main == 1);
    }
}
