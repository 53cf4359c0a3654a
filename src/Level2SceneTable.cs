/*
 * Serializable row holding a fixed array of ten scene IDs for one level entry.
 */
using UnityEngine;

[System.Serializable]
public class Level2SceneTable : BaseTable
{
    public int[] m_SceneArray = new int[10];
}
