/*
 * A serializable key that pairs an inventory type with a string id and compares by value, so it
 * can key dictionaries and sets.
 */
using UnityEngine;

[System.Serializable]
public class InventoryKey : System.IEquatable<InventoryKey>
{
    [SerializeField]
    private InvType m_invType;
    [SerializeField]
    private string m_id;

    public InventoryKey(InvType _invType, string _id)
    {
        this.m_invType = _invType;
        this.m_id = _id;
    }

    public InvType InvType
    {
        get
        {
            return m_invType;
        }
    }

    public string ID
    {
        get
        {
            return m_id;
        }
    }

    public override int GetHashCode()
    {
        // A null ID hashes as 0, so the result is 0 * 397 XOR the type's hash, which is the type's
        // hash alone. Multiplying by 397 spreads the id hash before the type is mixed in.
        int hashCode = this.ID != null ? this.ID.GetHashCode() : 0;
        hashCode = (hashCode * 397) ^ this.InvType.GetHashCode();
        return hashCode;
    }

    public bool Equals(InventoryKey other)
    {
        if (ReferenceEquals(null, other)) return false;
        if (ReferenceEquals(this, other)) return true;
        // IDs are compared with string.Equals, so two null IDs count as equal.
        return string.Equals(this.ID, other.ID) && this.InvType == other.InvType;
    }

    public override string ToString()
    {
        return InvType.ToString() + "," + ID;
    }
}
