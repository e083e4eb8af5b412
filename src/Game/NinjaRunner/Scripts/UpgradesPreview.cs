/*
 * Lets a store item report ownership and equipped state for a profile, and equip itself on it.
 */
using UnityEngine;

public interface IEquipableStoreItem
{
    bool Owned(PlayerProfile profile);
    bool Equipped(PlayerProfile profile);
    void Equip(PlayerProfile profile);
}
