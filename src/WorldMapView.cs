/*
 * Shows the train marker and a tweened arrow over the current node on the world map, following a
 * WorldMap model. Awake reads the arrow settings from the WorldMapScene instance, spawns the
 * locomotive marker view and adds a clickable ground collider. InitView subscribes to the model's
 * primary state changes, which toggle the arrow and the train sound. Update copies the model's
 * marker rotation and position onto the train view on each unpaused frame. OnDestroyUIInternal
 * removes the subscription that InitView added.
 */
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;


public class WorldMapView : BaseView<WorldMap, WorldMapContext>
{
    /// <summary>
    /// Fallback view path, used when there is no locomotive or it has fewer than two view URIs.
    /// </summary>
    private const string trainMarkDefaultPrefName = "Database/System/Carriages/WorldMapTrainMarkers/WMTM_Locomotive_default_View";

    /// <summary>
    /// Tween height range: the max is the min plus the scene's arrowOffset, so the scene defaults
    /// give 0.7 + 0.4 = 1.1.
    /// </summary>
    private float _arrowYmin;
    private float _arrowYmax;

    private StationCarriageView _train;
    private GameObject _arrow;
    /// <summary>
    /// The last position written to the train transform, so Update writes it only when the model
    /// position changes.
    /// </summary>
    private Vector3 _trainLastPosition;
    private SimpleTweener _arrowPosTween;

    public float trainRollAnimationCoeff = 10;

    public void Awake()
    {
        // Needs the WorldMapScene instance to exist when this Awake runs.
        _arrow = BaseGameScene<WorldMapScene>.instance.mapArrowMarker;
        _arrowPosTween = _arrow.GetComponent<SimpleTweener>();

        _arrowYmin = BaseGameScene<WorldMapScene>.instance.arrowMinY;
        _arrowYmax = BaseGameScene<WorldMapScene>.instance.arrowOffset + _arrowYmin;

        var uri = trainMarkDefaultPrefName;

        if (Train.userTrain.Locomotive != null)
        {
            var locomotives = Train.userTrain.Locomotive;

            // The second view URI is used; a locomotive with zero or one URIs keeps the default
            // path.
            if (locomotives.ViewUris.Length >= 2)
            {
                uri = locomotives.ViewUris[1];
            }
        }

        var go = Preloader.LoadGameObject(uri);
        var obj = Object.Instantiate(go);
        _train = obj.GetComponent<StationCarriageView>();
        // Needs an object named TrainMarker in the scene; false keeps the instance's local
        // transform values under the new parent.
        _train.transform.SetParent(GameObject.Find("TrainMarker").transform, false);

        // Adds a wide box collider two units below this view on the Clickable layer, with one
        // Ground object as its visit, select and interact target.
        var data = new Ground();
        var ground = new GameObject("ground");
        ground.transform.parent = transform;
        ground.transform.localPosition = new Vector3(0, -2, 0); 
        var collider = ground.AddComponent<BoxCollider>();
        ground.layer = LayerMask.NameToLayer("Clickable");

        collider.size = new Vector3(500, 0.5f, 250);
        collider.center = new Vector3(50, 0.28f, 0);

        var tappable = ground.AddComponent<TappableHolder>();
        tappable.visitableItem = data;
        tappable.selectableItem = data;
        tappable.interactableItem = data;
    }
    
    // Use this for initialization
    public void Start ()
    {
        SetMarkerPosition();
    }

    public override void InitView(WorldMap worldMap, WorldMapContext context)
    {
        base.InitView(worldMap, context);


        Model.OnPrimaryStateChanged += OnModelStateChanged;
        // Called once right away, so the arrow and the sound match the current state before any
        // change event arrives.
        OnModelStateChanged(Model.PrimaryState, null);
    }

    
    private void OnModelStateChanged(BaseState newState, BaseState previousState)
    {
        if (newState == BaseState.Factory.WorldMapMarkerMove)
        {
            Game.soundManager.TrainSoundObj.IsEnable = true;
            _arrow.SetActive(false);
        }
        else
        {
            Game.soundManager.TrainSoundObj.IsEnable = false;
            _arrow.SetActive(true);
            SetMarkerPosition();
        }
    }

    public void Update()
    {
        if (WorldMapSwitcher.Instance.updateWorldMapView)
        {
            WorldMapSwitcher.Instance.updateWorldMapView = false;
            SetMarkerPosition();
        }

        // Keeps the arrow tween running only while the game is unpaused; comparing first avoids
        // writing enabled on every frame.
        if (_arrowPosTween.enabled == Game.IsPaused)
        {
            _arrowPosTween.enabled = !Game.IsPaused;
        }
        //не сработает на первом кадре, нельзя ставить в старте т.к. мы не знаем когда Старт вызовется  
        if (BaseGameScene<WorldMapScene>.instance == null ||
            Game.IsPaused)
        {
            return;
        }

        _train.transform.rotation = Model.TrainMarkerDirection;
        // Speed is set only when time advances. While the train moves it is token speed times the
        // coefficient (for example 2 × 10 = 20); otherwise it is 0.
        if (Time.deltaTime > 0)
        {
            _train.PowerCoeff = 0.1f;
            _train.TrainSpeed = WorldMap.instance.IsTrainMoving ? 
                WorldMap.instance.TrainTokenSpeed * trainRollAnimationCoeff :
                0;
        }

        // Any nonzero squared distance counts as movement, so the transform is written only when
        // the model position actually changes.
        if (Vector3.SqrMagnitude(_trainLastPosition - Model.TrainMarkerPosition) > 0)
        {
            _train.transform.position = _trainLastPosition = Model.TrainMarkerPosition;
        }
    }

    private void SetMarkerPosition()
    {
        // Does nothing if the current node id has no node, and hides the arrow at nodes that are
        // not real towns.
        var node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
        if (node == null)
        {
            return;
        }

        _arrow.SetActive(node.IsRealTown);
        if (!node.IsRealTown)
        {
            return;
        }

        // The arrow is placed at the top height, and the tween runs between the same x and z at
        // _arrowYmin (from) and _arrowYmax (to).
        var target = node.Town.ArrowPos;

        target.y = _arrowYmax;
        _arrow.transform.position = target;
        _arrowPosTween.to = target;

        target.y = _arrowYmin;
        _arrowPosTween.from = target;
    }
    
    

    protected override void OnDestroyUIInternal()
    {
        // Unsubscribes before the base teardown so the handler no longer fires on this destroyed
        // view.
        Model.OnPrimaryStateChanged -= OnModelStateChanged;
        base.OnDestroyUIInternal();
    }
}
