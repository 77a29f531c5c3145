/*
 * Places a marker view at its model's position every frame. When the shared debug flag
 * eventMarkierIsVisible is on, it also enables the marker's mesh and draws an on-screen panel
 * listing the marker's obstacle, mini-game, offset, distance, mission and spawn settings. In the
 * editor outside play mode it draws a yellow wireframe box for the marker's bounds: CalcPositons
 * computes the eight corners from the holder's context into the corner fields, and
 * DrawDebugBoundingBox then reads them.
 */
using UnityEngine;

public class EventMarkerView : BaseView<EventMarker, EventMarkerContext>
{
    #region Fields

    /// <summary>
    /// Supplies the bound sizes and offsets for the editor box; it is read only in CalcPositons.
    /// </summary>
    public EventMarkerHolder EventMarkerHolder;

    #endregion

    #region Local Fields

    Vector3 v3FrontTopLeft;
    Vector3 v3FrontTopRight;
    Vector3 v3FrontBottomLeft;
    Vector3 v3FrontBottomRight;
    Vector3 v3BackTopLeft;
    Vector3 v3BackTopRight;
    Vector3 v3BackBottomLeft;
    Vector3 v3BackBottomRight;

    #endregion

    #region Mono
    protected void Update()
    {
        if (Model == null)
            return;

        transform.position = Model.Position;
    }
    #endregion

    #region Debug boudaries
    public void OnGUI()
    {
        if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.eventMarkierIsVisible)
        {
            // Needs both Camera.main and Model to be present whenever the flag is on.
            Vector3 cameraPos = Camera.main.WorldToScreenPoint(Model.Position);

            // Only the right and top screen edges are tested; points past the left or bottom edge
            // still pass.
            if (cameraPos.x < Screen.width && cameraPos.y < Screen.height)
            {
                float x = cameraPos.x;
                // GUI rects measure y from the top of the screen and screen points from the
                // bottom, so y is flipped here.
                float y = Screen.height - cameraPos.y;

                Rect pos = new Rect(x, y, 240, 140);
                GUI.Box(pos, "Event Marker");

                x += 5;
                y += 20;

                // Rows are 20 pixels high and start 20 below the top of the box and 5 in from its
                // left edge.
                pos = new Rect(x, y, 240, 20);

                DrawLabel(pos, "Obstacle", Model.ObstacleName);

                pos.y += 20;
                DrawLabel(pos, "MiniGame", Model.MiniGameName);
                pos.y += 20;
                DrawLabel(pos, "MiniGameOffset", Model.boundHorOffsetName);
                pos.y += 20;
                DrawLabel(pos, "Obst. dist", Model.ObstacleDistanceName);
                pos.y += 20;
                DrawLabel(pos, "Mission", Model.MissionName);
                pos.y += 20;
                DrawLabel(pos, "Spawn enable", Model.SpawnEnable.ToString());
                pos.y += 20;
            }
        }
    }

    public void DrawLabel(Rect pos, string s1, string s2)
    {
        // The row background starts 5 pixels left of the text to cover the panel's inset. The name
        // is drawn at the row start and the value 100 pixels to the right. Rect is a struct, so
        // these changes touch only the local copy.
        pos.x -= 5;
        GUI.Box(pos, string.Empty);
        pos.x += 5;

        GUI.Label(pos, s1 + ":");
        pos.x += 100;
        GUI.Label(pos, s2);

        pos.x -= 100;
    }
    #endregion

    #region inheritance
    public override void InitView(EventMarker model, EventMarkerContext context)
    {
        base.InitView(model, context);

        transform.position = model.Position;

        var renderer = GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            // Mesh visibility is read from the flag only here, while OnGUI checks the flag every
            // frame.
            renderer.enabled = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.eventMarkierIsVisible;
        }
    }

    protected override void OnDestroyView()
    {
        OnDestroyUIInternal();
    }
    #endregion

    #region Old Boundaries Debug
    public void OnDrawGizmos() {
        // Nothing is drawn in play mode; the box appears only while editing.
        if (Application.isPlaying)
        {
            return;
        }
        Gizmos.color = Color.yellow;
        CalcPositons();
        DrawDebugBoundingBox();
    }

    void CalcPositons() {
        //info : get parameters
        float verOffset = this.EventMarkerHolder.Context.boundVerOffset;
        float horOffset = this.EventMarkerHolder.Context.boundHorOffset;
        float height = this.EventMarkerHolder.Context.boundWidth;
        float depth = this.EventMarkerHolder.Context.boundLength;

        Vector3 boundPos = Vector3.zero;
        // Local half-extents: x is half of boundLength, z is half of boundWidth, and y is 1, which
        // the temporary scale below stretches to 5.
        Vector3 boundSize = new Vector3(depth / 2f, 1f, height / 2f);

        v3FrontTopLeft = new Vector3(boundPos.x - boundSize.x, boundPos.y + boundSize.y, boundPos.z - boundSize.z);
        v3FrontTopRight = new Vector3(boundPos.x + boundSize.x, boundPos.y + boundSize.y, boundPos.z - boundSize.z);
        v3FrontBottomLeft = new Vector3(boundPos.x - boundSize.x, boundPos.y - boundSize.y, boundPos.z - boundSize.z);
        v3FrontBottomRight = new Vector3(boundPos.x + boundSize.x, boundPos.y - boundSize.y, boundPos.z - boundSize.z);
        v3BackTopLeft = new Vector3(boundPos.x - boundSize.x, boundPos.y + boundSize.y, boundPos.z + boundSize.z);
        v3BackTopRight = new Vector3(boundPos.x + boundSize.x, boundPos.y + boundSize.y, boundPos.z + boundSize.z);
        v3BackBottomLeft = new Vector3(boundPos.x - boundSize.x, boundPos.y - boundSize.y, boundPos.z + boundSize.z);
        v3BackBottomRight = new Vector3(boundPos.x + boundSize.x, boundPos.y - boundSize.y, boundPos.z + boundSize.z);

        Vector3 oldScale = transform.localScale;
        Vector3 oldPos = transform.position;

        //info : bound offset calc
        float rotY = transform.eulerAngles.y * Mathf.Deg2Rad;

        // Offset from the marker to the box centre in world x and z: half the length along the
        // facing, horOffset along the same axis and verOffset across it. For example, at rotation
        // 0 with length 4, verOffset 1 and horOffset 0, dx is 2 and dy is 1.
        float dx = depth * Mathf.Cos(rotY) / 2f;
        float dy = depth * Mathf.Sin(rotY) / 2f;

        dx -= verOffset * Mathf.Sin(rotY);
        dy += verOffset * Mathf.Cos(rotY);

        dx += horOffset * Mathf.Cos(rotY);
        dy += horOffset * Mathf.Sin(rotY);

        // The y part is applied to z with its sign flipped, so the example above moves the centre
        // by -2 in x and +1 in z.
        transform.position -= new Vector3(dx, 0, -dy);//append offset
        // The transform is moved and rescaled only so TransformPoint, which also applies the
        // rotation, maps the local corners to world space; both values are restored right after.
        transform.localScale = new Vector3(1, 5, 1);//extend height

        v3FrontTopLeft = transform.TransformPoint(v3FrontTopLeft);
        v3FrontTopRight = transform.TransformPoint(v3FrontTopRight);
        v3FrontBottomLeft = transform.TransformPoint(v3FrontBottomLeft);
        v3FrontBottomRight = transform.TransformPoint(v3FrontBottomRight);
        v3BackTopLeft = transform.TransformPoint(v3BackTopLeft);
        v3BackTopRight = transform.TransformPoint(v3BackTopRight);
        v3BackBottomLeft = transform.TransformPoint(v3BackBottomLeft);
        v3BackBottomRight = transform.TransformPoint(v3BackBottomRight);

        transform.localScale = oldScale;
        transform.position = oldPos;
    }

    void DrawDebugBoundingBox() {
        // Four front edges, four back edges and four edges joining front to back make up the
        // twelve lines of the box.
        Gizmos.DrawLine(v3FrontTopLeft, v3FrontTopRight);
        Gizmos.DrawLine(v3FrontTopRight, v3FrontBottomRight);
        Gizmos.DrawLine(v3FrontBottomRight, v3FrontBottomLeft);
        Gizmos.DrawLine(v3FrontBottomLeft, v3FrontTopLeft);

        Gizmos.DrawLine(v3BackTopLeft, v3BackTopRight);
        Gizmos.DrawLine(v3BackTopRight, v3BackBottomRight);
        Gizmos.DrawLine(v3BackBottomRight, v3BackBottomLeft);
        Gizmos.DrawLine(v3BackBottomLeft, v3BackTopLeft);

        Gizmos.DrawLine(v3FrontTopLeft, v3BackTopLeft);
        Gizmos.DrawLine(v3FrontTopRight, v3BackTopRight);
        Gizmos.DrawLine(v3FrontBottomRight, v3BackBottomRight);
        Gizmos.DrawLine(v3FrontBottomLeft, v3BackBottomLeft);
    }
#endregion
}
