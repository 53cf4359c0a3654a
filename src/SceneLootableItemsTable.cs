/*
 * Serializable lootable scene item: name, prefab and map icon, loot ID, big and small luck IDs
 * with their counts, and three boss IDs.
 */
using UnityEngine;

[System.Serializable]
public class SceneLootableItemsTable : BaseTable
{
    public string m_Name = null;
    public string m_PrefabID = null;
    public string m_MapIcon;
    public int m_LootID = 0;
    public int m_BigLuckID = 0;
    public int m_BigLuckNum = 0;
    public int m_SmallLuckID = 0;
    public int m_SmallLuckNum = 0;
    public int[] m_BossArray = new int[3];
}
