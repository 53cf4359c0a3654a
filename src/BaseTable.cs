/*
 * Abstract base for every serializable table row, giving each row an unsigned ID that defaults to
 * zero.
 */
using UnityEngine;

[System.Serializable]
public abstract class BaseTable
{
    public uint m_ID = 0;
}
