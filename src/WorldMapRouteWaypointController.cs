/*
 * Drives one waypoint marker on a world map route. It shows the distance to the node and a
 * semaphore button that toggles whether the route stops there. The route's last node hides the
 * semaphore. Awake finds the image and the button in a child named SemaforButton, so Init and
 * OnClick depend on Awake having run.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldMapRouteWaypointController : MonoBehaviour
{
    WorldMapRoute _route;
    int _nodeId;

    Image _semaforImage;
    public Sprite greenSemafor;
    public Sprite redSemafor;

    public Text distanceValue;

    Button _button;

    void Awake()
    {
        _semaforImage = gameObject.transform.GetTransformInChildren("SemaforButton").GetComponent<Image>();
        _button = gameObject.transform.GetTransformInChildren("SemaforButton").GetComponent<Button>();
    }

    public void Init(WorldMapRoute route, int nodeID, float distance)
    {
        _route = route;
        _nodeId = nodeID;
        // The distance is converted from map units to metres before formatting.
        distanceValue.text = UIHelper.ExtendedDistanceToString(distance*MathHelper.CnvWorldMapLenghtToMeter);
        // Each Init call adds a listener, and OnDestroy removes all of them.
        _button.onClick.AddListener(OnClick);
        if (_route.RouteNodes[route.RouteNodes.Count-1] == nodeID)
        {
            _semaforImage.gameObject.SetActive(false);
        } else
        {
            _semaforImage.sprite = route.NeedStopInNode(nodeID) ? redSemafor : greenSemafor;
        }
    }

    public void OnClick()
    {
        var stopBefore = _route.NeedStopInNode(_nodeId);
        _route.StopInNode(_nodeId, !stopBefore);
        // The sprite follows the new state: a node that had no stop becomes red.
        _semaforImage.sprite = !stopBefore ? redSemafor : greenSemafor;
    }

    public void OnDestroy()
    {
        _button.onClick.RemoveAllListeners();
    }
}
