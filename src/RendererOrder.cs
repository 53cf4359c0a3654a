/*
 * On Start, copies one sorting order to this object's MeshRenderer and SpriteRenderer, where
 * present, and to the Renderer of every ParticleSystem on it or its children, so they all share
 * one draw-order position.
 */
using UnityEngine;

public class RendererOrder : MonoBehaviour {

    /// <summary>
    /// The default of -1 applies unless another value is set on the component.
    /// </summary>
    public int m_OrderNum = -1;

    void Start()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            renderer.sortingOrder = m_OrderNum;
        }

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = m_OrderNum;
        }

        // Includes particle systems on this object itself as well as on its children.
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        if (particleSystems != null)
        {
            foreach(ParticleSystem p in particleSystems)
            {
                p.GetComponent<Renderer>().sortingOrder = m_OrderNum;
            }
        }
    }
}
