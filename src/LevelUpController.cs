/*
 * Animates a level-up badge in screen space. Awake hides it, Init fills in the skill icon and
 * group color and shows it, and each UpdateController call moves it from 2 to 4 units above a
 * world position over two seconds, projected through the main camera. IsComplete reports when the
 * rise is done.
 */
using UnityEngine;

public class LevelUpController : MonoBehaviour
{
    private const float MaxTTL = 2;
    
    private bool _isInited = false;

    public Vector3 offset;
    private Vector3 _destinationOffset = new Vector3(0, 4, 0);

    private float _timer;

    private Transform _cachedTransform;

    private void Awake()
    {
        _cachedTransform = transform;
        // The object stays hidden until Init.
        gameObject.SetActive(false);
    }

    public void Init(int skillLevel, ESkillKind skillKind)
    {
        Transform iconTransform = transform.GetTransformInChildren("SkillImage");
        if(iconTransform != null)
        {
            
            SpecialModifiersSkillsContext.SkillSprite skillSprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetSkillSpriteByType(skillKind);
            iconTransform.GetComponent<UnityEngine.UI.Image>().sprite = skillSprite.skillSprite;
        }

        Transform backgroundTransform = transform.GetTransformInChildren("SkillBackground");
        if (backgroundTransform != null)
        {
            ESkillGroup skillGroup = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetGroupBySkillType(skillKind);
            backgroundTransform.GetComponent<UnityEngine.UI.Image>().color = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetColorBySkillGroup(skillGroup, true);
        }
        
        // Start offset; Lerp carries it to _destinationOffset.
        offset = new Vector3(0, 2, 0);
        
        gameObject.SetActive(true);
        _isInited = true;
    }

    public void UpdateController(Vector3 position, float dt)
    {
        // Calls made before Init do nothing.
        if (_isInited)
        {
            // The timer stops growing once it reaches MaxTTL, and nothing resets it, so each
            // instance plays its rise once. The last step can overshoot 2 by one dt, and Lerp
            // clamps that.
            if(_timer < MaxTTL)
            {
                _timer += dt;
            }

            // For example, at _timer 1 the factor is 0.5 and the offset is (0,3,0).
            _cachedTransform.position = Camera.main.WorldToScreenPoint(position + Vector3.Lerp(offset, _destinationOffset, _timer / MaxTTL));
        }
    }

    public bool IsComplete
    {
        get
        {
            return (_timer >= MaxTTL);
        }
    }
}
