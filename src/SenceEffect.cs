/*
 * On Start, writes the fog color, end distance and density set on this component into the global
 * RenderSettings, replacing the fog values that were active before.
 */
using UnityEngine;

public class SenceEffect : MonoBehaviour {

    public Color m_MapFogColor;
    public int m_MapFogEndDistance;
    public float m_MapFogDensity;

    void Start()
    {
        _SceneFogSetup();
    }


    void _SceneFogSetup()
    {
        RenderSettings.fogColor = m_MapFogColor;
        RenderSettings.fogEndDistance = m_MapFogEndDistance;
        RenderSettings.fogDensity = m_MapFogDensity;
    }

}
