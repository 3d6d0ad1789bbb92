/*
 * Sets one alpha on every SpriteRenderer found on this object and its children at Awake. It
 * remembers that value for GetOpacity, which returns 0 before the first SetOpacity.
 */
using UnityEngine;

public class MeshFader : MonoBehaviour
{
    private SpriteRenderer[] renderers;

    private float op;

    void Awake()
    {
        renderers = GetComponentsInChildren<SpriteRenderer>();
    }

    public void SetOpacity(float opacity)
    {
        op = opacity;
        foreach (var renderer in renderers)
        {
            var color = renderer.color;
            color.a = opacity;
            renderer.color = color;
        }
    }

    public float GetOpacity()
    {
        return op;
    }
}
