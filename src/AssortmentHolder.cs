/*
 * Component that carries an AssortmentContext; Store fetches it from an item's referenced object.
 */
using UnityEngine;

public class AssortmentHolder : MonoBehaviour
{
	public AssortmentContext context;
}
