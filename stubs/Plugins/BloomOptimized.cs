// Stand-in for the standard-assets bloom image effect: a component that is only switched on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
    }
}
