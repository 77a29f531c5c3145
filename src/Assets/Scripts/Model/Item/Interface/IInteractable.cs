/*
 * Empty internal class whose only member is a parameterless constructor.
 */
namespace Assets.Scripts.Model.Item.Interface
{
    internal class IInteractable
    {
        public IInteractable()
        {
        }
    }
}
