/*
 * The base for every minimap element. The constructor creates the prefab under a parent and adds
 * the new part to the minimap singleton's parts list. NUMiniMap then calls Update each frame and
 * calls Destroy when Update returns true.
 */
using UnityEngine;

namespace MiniMap
{
    public abstract class Part
    {
        protected readonly MinimapPartContext _context;
        public readonly Transform body;
        protected readonly NUMiniMap _minimap;
          
        //return true to destroy
        public abstract bool Update();

        public Part(MinimapPartContext inContext, Transform inParent)
        {
            _context = inContext;
            GameObject go = Object.Instantiate(inContext.prefab);
            body = go.transform;
            body.SetParent(inParent, false);
            // The local scale is reset to one so the prefab's own scale does not carry over under
            // the new parent.
            body.localScale = Vector3.one;
            // The minimap is read from UIManager, so parts can only be built once that instance
            // exists.
            _minimap = UIManager.instance.MiniMap;
            _minimap.parts.Add(this);
        }

        public virtual void Destroy()
        {
            Object.Destroy(body.gameObject);
        }
    }
}
