/*
 * Plain record for one item, holding its identifiers, buy type and price, required level, sprite
 * and count.
 */
using UnityEngine;

public class ItemInfo
{
    public int m_ID;
    public string m_Name;
    public string m_Description;
    public int m_BuyType;
    public int m_BuyPrice;
    public string m_SpriteName;
    public int m_NeedLevel;
    public int m_BodyID;
    public int m_Number;
    public ItemInfo()
    {
    }
}
