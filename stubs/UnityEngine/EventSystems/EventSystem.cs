// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem (raycasts over the UI graphics that exist).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable()
        {
            if (current == null)
                current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        // Fills raycastResults with the raycast-target graphics under eventData.position, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var graphic in Graphic.HitAll(eventData.position))
                raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
        }
    }
}
