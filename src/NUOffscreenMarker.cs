/*
 * Sets up an off-screen marker for a character: the background colour shows enemy or teammate, the
 * icon shows the primary skill, and SetRotation turns the arrow toward a screen direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUOffscreenMarker : MonoBehaviour
{
	public GameObject arrowHolder;
	public Image background;
	public Image icon;

	public Color enemyColor;
	public Color teammateColor;

	public void Init(Character model)
	{
		background.color = model.IsEnemy ? enemyColor : teammateColor;
		icon.sprite = SpecialModifiersSkills.Context.GetSkillSpriteByType(model.PrimarySkillKind).skillSprite;
	}

	/// <summary>
	/// Vector2.Angle gives an unsigned 0 to 180 degree angle from straight down, and the sign comes
	/// from the x component. For example, (1,0) gives z = 90 and (-1,0) gives z = -90.
	/// </summary>
	public void SetRotation(Vector2 direction)
	{
		float angle = Vector2.Angle(Vector2.down, direction);
		int sign = Vector2.Dot(Vector2.right, direction) > 0 ? 1 : -1;
		arrowHolder.transform.eulerAngles = new Vector3(0, 0, angle*sign);
	}
}
