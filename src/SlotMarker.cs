/*
 * Shows a skill icon on a slot marker: Awake caches the SpriteRenderer of the child named
 * skillSprite, and SetSkillKind replaces its sprite with the one for the given skill kind.
 */
using UnityEngine;

public class SlotMarker: MonoBehaviour
{
    private SpriteRenderer _spriteRenderer;

    public void Awake()
    {
        _spriteRenderer = transform.GetTransformInChildren("skillSprite").GetComponent<SpriteRenderer>();
    }

    public void SetSkillKind(ESkillKind skillKind)
    {
        // Does nothing if that child had no SpriteRenderer.
        if (_spriteRenderer != null)
        {
            var skillSprite = SpecialModifiersSkills.Context.GetSkillSpriteByType(skillKind);
            _spriteRenderer.sprite = skillSprite.skillSprite;
        }
    }
}
