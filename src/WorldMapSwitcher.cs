/*
 * Overlays the world map on a running station scene without unloading it, through a lazily created
 * shared instance. Show deactivates most scene root objects, builds the world map once, switches
 * input visitors and the camera, and makes WorldMapScene the current scene. Hide either loads a
 * different town's level when the player is no longer at the entered town, or reactivates the
 * deactivated objects and restores station input and scene state. Clear destroys the map and drops
 * the shared instance, so the next Instance access starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class WorldMapSwitcher
{
    private static WorldMapSwitcher _instance;

    public static WorldMapSwitcher Instance
    {
        // Created on first access and again after Clear sets the field to null.
        get { return _instance ?? (_instance = new WorldMapSwitcher()); }
    }

    public int LastEnteredTownId { get; set; }

    public bool IsVisible { get; set; }

    public bool updateWorldMapView;
    public bool enableToggle = true;
    public bool enableUpdateCamera = true;
    private readonly List<GameObject> _gameObjectList = new List<GameObject>();

    private GameObject _worldMapGo;
    private WorldMap _worldMap;
    private WorldMapCamera _wmCamera;

    public void Clear()
    {
        Object.Destroy(_worldMapGo);
        _worldMapGo = null;
        _worldMap = null;
        // Dropping the shared instance means later Instance calls get a new switcher. This object
        // is still reset in case a caller holds it.
        _instance = null;
        _wmCamera = null;
        IsVisible = false;
    }

    private void FreezeStationScene(bool freeze)
    {
        if (freeze)
        {
            _gameObjectList.Clear();
            GameObject[] rootGameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (GameObject go in rootGameObjects)
            {
                // These three root objects, matched by name, stay active so that UI, the game root
                // and the scene controller keep running under the map.
                if (go.name == "UIManager" || go.name == "GameRoot" || go.name == "StationSceneController")
                {
                    continue;
                }
                _gameObjectList.Add(go);
                go.SetActive(false);
            }
        }
        else
        {
            foreach (var o in _gameObjectList)
            {
                // Objects may have been destroyed while frozen; Unity's null check skips those.
                if (o != null)
                {
                    o.SetActive(true);
                }
            }
            _gameObjectList.Clear();
        }
    }

    public void LoadWorldMap()
    {
        // Built once per switcher; Show and Hide both call this, and after the first build it
        // returns at once.
        if (_worldMap != null)
            return;

        // Any WorldMapRoot left under the holder, such as one from an earlier switcher, is
        // destroyed before a new one is instantiated.
        Transform wmHolder = Game.Instance.Holder.transform.Find("WorldMapRoot");
        if (wmHolder != null)
        {
            Object.Destroy(wmHolder.gameObject);
        }

        _worldMapGo = Object.Instantiate(SpecialModifiersGUI.Context.PrefWorldMapRoot);
        _worldMapGo.name = "WorldMapRoot";
        _worldMapGo.transform.SetParent(Game.Instance.Holder.transform, false);

        _worldMap = WorldMap.Factory.Instance.CreateMVCFromHolder(WorldMap.Holder);
        Game.wmShipManager.FillShipViewList();
        _wmCamera = _worldMapGo.transform.Find("CameraLocomotion/CameraHolder").GetComponent<WorldMapCamera>();

        var bosks = _worldMapGo.GetComponentsInChildren<Bosk>();
        foreach (Bosk bosk in bosks)
        {
            bosk.Rebuld();
        }
    }

    public void Show()
    {
        IsVisible = true;

        FreezeStationScene(true);
        LoadWorldMap();

        _worldMapGo.SetActive(true);

        Game.wmNodeManager.UpdateAllCaptionState(Game.player.CurrentNodeId);

        ClickVisitorHolder.Init(EClickVisitorState.WorldMapClickVisitor);

        InputManagerHelper.Reset();

        SelectionVisitorHolder.SetDefaultSelectionVisitor(SelectionVisitorProvider.GetGetDefaultSelectionVisitor());
        ActionVisitorHolder.SetDefaultActionVisitor(ActionVisitorProvider.GetDefaultActionVisitor());

        BaseGameScene<StationSceneController>.instance.UpdateDayTime();
        WorldMapNode currentNode = Game.wmNodeManager.CurrentNode;
        if (currentNode != null && !currentNode.IsRealTown)
        {
            _worldMap.ContinueMoving(true);
        }

        UIManager.instance.OnEnterWorldMap();

        if (_wmCamera != null)
        {
            _wmCamera.SetTargetPosition(Game.wmNodeManager.GetNode(Game.player.CurrentNodeId).Position, true, true);
        }

        Game.SceneType = ESceneType.WorldMap;
        Game.Instance.currentScene = WorldMapScene.instance;
    }

    public void Hide(bool setCurrentScene = true)
    {
        IsVisible = false;

        if (_worldMapGo == null)
        {
            return;
        }

        // Counts as leaving when no town was entered (-1) or the current node differs. For
        // example, entered 5 and now at 7 loads town 7's level if 7 is a town; otherwise the
        // normal hide below runs.
        bool leftEnteredTown = LastEnteredTownId == -1 || !(Game.wmNodeManager.CurrentNodeId == LastEnteredTownId);
        if (leftEnteredTown)
        {
            WorldMapTown town = Game.wmNodeManager.GetTown(Game.wmNodeManager.CurrentNodeId);
            if (town != null)
            {
                Game.wmNodeManager.LastVisitedStationSceneName = town.Name;
                WorldMap.LoadLevel(town.ParentId);
                // Returns without reactivating the frozen station objects or restoring station
                // input.
                return;
            }
        }

        FreezeStationScene(false);
        LoadWorldMap();

        if (_worldMapGo != null)
        {
            _worldMapGo.SetActive(false);
        }

        InputManagerHelper.Reset();

        ClickVisitorHolder.Init(EClickVisitorState.StationClickVisitor);

        SelectionVisitorHolder.SetDefaultSelectionVisitor(SelectionVisitorProvider.GetGetDefaultSelectionVisitor());
        ActionVisitorHolder.SetDefaultActionVisitor(ActionVisitorProvider.GetDefaultActionVisitor());
        if (BaseGameScene<StationSceneController>.instance)
        {
            BaseGameScene<StationSceneController>.instance.UpdateDayTime();
        }

        UIManager.instance.OnLeaveWorldMap();

        // Station UI is shown again only when Game.IsAction is false.
        if (!Game.IsAction)
        {
            UIManager.instance.OnEnterStation();
        }

        // Passing false leaves the scene type and current scene as they were.
        if (setCurrentScene)
        {
            Game.SceneType = ESceneType.Station;
            Game.Instance.currentScene = BaseGameScene<StationSceneController>.instance;
        }
    }

    public void Update()
    {
        if (_worldMap != null)
        {
            // Steps the map with the frame's delta time; OnUpdateScene calls this while the map is
            // visible.
            _worldMap.Update(Time.deltaTime);
        }
    }

    public void HideWorldMapGo()
    {
        if (_worldMapGo != null)
        {
            _worldMapGo.SetActive(false);
        }
    }
}
