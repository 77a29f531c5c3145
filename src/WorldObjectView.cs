/*
 * Binds a world object model to its transform. InitView subscribes to the model's position and
 * visibility events, may give the object a random uniform scale, parents it under the railroad
 * view's world object root and applies position and visibility at once. OnDestroyView removes the
 * subscriptions. When Game.IsAction is set, Start strips the box collider and rigidbody.
 * CheckCorrect and MakeCube replace a mesh-less object with a textured warning cube.
 */
using System;
using UnityEngine;

public class WorldObjectView : BaseView<WorldObject, WorldObjectContext>
{
    private bool _isCorrect;
    private Transform _transform;
    private bool _useLocalPosition;

    private void Start()
    {
        if (Game.IsAction)
        {
            var boxCollider = gameObject.GetComponent<BoxCollider>();
            if (boxCollider != null)
                Destroy(boxCollider);

			Rigidbody ridigBody = gameObject.GetComponent<Rigidbody>();
			if (ridigBody != null)
				Destroy(ridigBody);
		}
    }

    public override void InitView(WorldObject worldObjectModel, WorldObjectContext context)
    {
        base.InitView(worldObjectModel, context);

        // These handlers are removed again in OnDestroyView.
        Model.OnUpdatePosition += OnUpdatePosition;
        Model.OnChangeVisible += OnChangeVisible;

        _transform = transform;

        _isCorrect = true;
        if (_isCorrect)
        {
            // Scaling applies only when min or max differs from 1. For example, min 0.8 and max
            // 1.2 give a range of 0.4 and a scale between 0.8 and 1.2. If max is below min, the
            // range clamps to 0 and the scale equals min.
            if (MathHelper.AreFloatsNotEqual(worldObjectModel.ScaleRatioMin, 1.0f) || MathHelper.AreFloatsNotEqual(worldObjectModel.ScaleRatioMax, 1.0f))
            {
                var scaleMin = Mathf.Clamp(worldObjectModel.ScaleRatioMin, 0.0f, 2.0f);
                var scaleMax = Mathf.Clamp(worldObjectModel.ScaleRatioMax, 0.0f, 2.0f);
                float divider = Mathf.Clamp(scaleMax - scaleMin, 0.0f, 2.0f);
                float scale = scaleMin + (divider * UnityEngine.Random.value);
                scale = Mathf.Clamp(scale, 0.0f, 2.0f);
                _transform.localScale = new Vector3(scale, scale, scale);
            }
        }

        // worldPositionStays is false here; OnUpdatePosition sets the real placement right after.
        _transform.SetParent(RailroadView.Instance.GetWorldObjectRoot().transform, false);

        OnUpdatePosition();
        OnChangeVisible();
    }

    /// <summary>
    /// Position goes to local or world space depending on SetUseLocalPosition; rotation is always
    /// set in world space.
    /// </summary>
    public void OnUpdatePosition()
    {
        if (_useLocalPosition)
            _transform.localPosition = Model.Position;
        else
            _transform.position = Model.Position;

        _transform.eulerAngles = Model.eulerAngles;
    }

    private void OnChangeVisible()
    {
        _transform.gameObject.SetActive(Model.IsShowing);
    }
    
    /// <summary>
    /// Takes effect only on the next OnUpdatePosition call.
    /// </summary>
    public void SetUseLocalPosition(bool useLocalPosition)
    {
        _useLocalPosition = useLocalPosition;
    }

    /// <summary>
    /// When there is no MeshFilter in the children, or the first has no mesh, it swaps in a 1-unit
    /// cube scaled to 3 with the warning texture. It renames the object INCORRECT-&lt;name&gt;,
    /// hides the other mesh renderers and returns false.
    /// </summary>
    private bool CheckCorrect()
    {
        MeshFilter[] meshFilter = GetComponentsInChildren<MeshFilter>(true);
        if ((meshFilter == null) || (meshFilter.Length == 0) || (meshFilter[0].sharedMesh == null))
        {
            var goMeshFilter = gameObject;
            var mf = goMeshFilter.GetComponent<MeshFilter>();
            if (mf == null)
                mf = goMeshFilter.AddComponent<MeshFilter>();

            mf.sharedMesh = MakeCube(1.0f);

            var mr = goMeshFilter.GetComponent<MeshRenderer>();
            if (mr == null)
                mr = goMeshFilter.AddComponent<MeshRenderer>();

            var rr = goMeshFilter.GetComponent<Renderer>();
            if (rr == null)
                rr = goMeshFilter.AddComponent<Renderer>();

            goMeshFilter.GetComponent<Renderer>().material.mainTexture = Resources.Load("Database/System/LandscapeObj/EventMarkers/Warning") as Texture;
            goMeshFilter.transform.localScale = Vector3.one * 3f;
            goMeshFilter.name = "INCORRECT" + "-" + this.name;

            MeshRenderer[] worldObjectMeshRenderers = GetComponentsInChildren<MeshRenderer>(true);
            for (int i = 0; i < worldObjectMeshRenderers.Length; i++)
            {
                // Renderers are told apart by object name, so children with the same name as the
                // renamed object stay visible.
                if (worldObjectMeshRenderers[i].gameObject.name != goMeshFilter.name)
                {
                    worldObjectMeshRenderers[i].enabled = false;
                }
            }

            return false;
        }

        return true;
    }

    private Mesh MakeCube(float fSize)
    {
        // Half size: fSize 1 puts the corners at plus or minus 0.5.
        float f = fSize * .5f;
        Vector3 pUp = new Vector3(-f, f, -f);
        Vector3 pSide = new Vector3(f, f, -f);
        Vector3 pOnRight = new Vector3(f, f, f);
        Vector3 pOnLeft = new Vector3(-f, f, f);
        Vector3 pDown = new Vector3(-f, -f, -f);
        Vector3 pDownRight = new Vector3(f, -f, -f);
        Vector3 pDownForward = new Vector3(f, -f, f);
        Vector3 pDownLeft = new Vector3(-f, -f, f);

        Mesh m = new Mesh();
        // 24 vertices, four per face, so each face keeps its own normals after RecalculateNormals.
        m.vertices = new Vector3[]
        {
            pUp, pSide, pDownRight, pDown,
            pOnLeft, pOnRight, pSide, pUp,
            pDownLeft, pDownForward, pOnRight, pOnLeft,
            pDown, pDownRight, pDownForward, pDownLeft,
            pOnLeft, pUp, pDown, pDownLeft,
            pSide, pOnRight, pDownForward, pDownRight
        };
       
        // 24 / 4 * 2 * 3 = 36 indices: each quad i..i+3 becomes the triangles (i, i+1, i+2) and
        // (i, i+2, i+3).
        int[] tris = new int[m.vertices.Length / 4 * 2 * 3];
        int index = 0;
        for (int i = 0; i < m.vertices.Length; i += 4)
        {
            tris[index++] = i;
            tris[index++] = (i + 1);
            tris[index++] = (i + 2);
            tris[index++] = i;
            tris[index++] = (i + 2);
            tris[index++] = (i + 3);
        }
        m.triangles = tris;
        m.RecalculateNormals();
        return m;
    }

    protected override void OnDestroyView()
    {
        if (Model != null)
        {
            Model.OnUpdatePosition -= OnUpdatePosition;
            Model.OnChangeVisible -= OnChangeVisible;
        }

        base.OnDestroyView();
    }
}
