using System.Collections.Generic;
using UnityEngine;

public class FireManager : EntityManager<Fire, FireManager, FireContext>
{
    public FireManager()
    {
        // Model ids for fires start again from 0 whenever a manager is constructed.
        TypedModel<FireContext, Fire>.InitId(0);
    }

    private bool _updating;

    public void AddFire(Fire fire)
    {
        // A fire spread while the manager walks its fires goes into the pending list, taken in
        // once the walk is over (it burns from the next update on); any other fire is in the live
        // set at once.
        if (_updating)
            _toAdd.Add(fire);
        else
            Add(fire);
    }

    public override void Update(float dt = 0, bool checkOutOfWorld = true)
    {
        _updating = true;
        base.Update(dt, checkOutOfWorld);
        _updating = false;
        foreach (var fire in _toAdd)
        {
            Add(fire);
        }
        _toAdd.Clear();
    }

    /// <summary>
    /// Considers only fires whose parent is a carriage of the user train; returns null and a null
    /// carriage when there are none.
    /// </summary>
    public Fire GetNearestForPosition(Vector3 position, out Carriage carriage)
    {
        carriage = null;
        List<Fire> list = new List<Fire>();
        // Assumes Train.userTrain is set; unlike the marker manager, there is no null check here.
        for (int i = 0; i < Train.userTrain.CarriagesCount; i++)
        {
            int parentId = Train.userTrain.GetCarriage(i).Id;
            if(GetCountForParent(parentId) > 0)
            {
                foreach (Fire fire in Entities())
                {
                    if (fire.ParentId == parentId)
                        list.Add(fire);
                }
            }
        }
        
        if (list.Count > 0)
        {
            Fire fire = list[0];
            // Squared distances are compared, which gives the same order as real distances without
            // a square root.
            float sqrDist = Vector3.SqrMagnitude(position - fire.Position);

            for (int i = 1; i < list.Count; i++)
            {
                float dist = Vector3.SqrMagnitude(list[i].Position - position);
                if (dist < sqrDist)
                {
                    fire = list[i];
                    sqrDist = dist;
                }
            }

            carriage = Singleton<CarriageManager>.instance.GetById(fire.ParentId);
            return fire;
        }
        return null;
    }
}
