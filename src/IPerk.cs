/*
 * Perk with name, description, icon and type, which reports if it is active and applies itself to
 * a Character.
 */
using UnityEngine;

public interface IPerk
{
    string Name { get; }
    string Description { get; }
    Sprite Icon    { get; }

    EPerkType PerkType { get; }

    bool IsActive { get; }

    void ApplyPerk(Character character);
}
