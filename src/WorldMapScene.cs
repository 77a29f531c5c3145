/*
 * Runs the world map scene through the base scene's lifecycle hooks. Awake prepares a debug GUI
 * style, the scene type, optional alternate materials and the component loader. Start wires input
 * visitors and managers and builds the WorldMap model from its holder. Update passes the frame
 * delta to the ship manager, the model and the carriage view manager, and finish tears most of
 * this down again. The _model field exists only between OnStartScene and OnFiniScene, so the UI
 * and update hooks reach it through null-conditional calls. With the world-map test flag on, start
 * does nothing, finish only resets the cursor, and update only runs the ship manager and
 * WorldMapSwitcher.
 */
using JetBrains.Annotations;

using UnityEngine;


public class WorldMapScene : BaseGameScene<WorldMapScene>
{
    /// <summary>
    /// Built lazily by SetGuiStyle and read only by OnGuiGameScene to draw node labels.
    /// </summary>
    private GUIStyle _guiStyleNodeEmpty;


    [Header("Common")]
    public GameObject mapArrowMarker;
    public GameObject mapQuestMark;
    public GameObject clouds;
    public GameObject stationCarriageViewManager;
    public Transform wmProjectorNodeTr;
    public Transform sceneObjectRootTr;
    public Transform waterObjectRootTr;
    public Transform audioObjectRootTr;
    public Transform wayObjectRootTr;
    public Transform townObjectRootTr;
    public Transform routePartsRootTr;
    public WorldMapCamera wmCamera;
    public DayTime dayTime;
    public GameObject cameraHolder;

    public LevelComponentLoader componentLoader;
    
    [Header("DLC_1")]
    public MeshRenderer US_Center_Up;
    public Material US_Center_Up_Material_DLC1;
    public MeshRenderer US_Right_Up;
    public Material US_Right_Up_Material_DLC1;
    public MeshRenderer CloudsPlane;
    public Material Clouds_Material_DLC1;

    /// <summary>
    /// Null before OnStartScene and again after OnFiniScene, and never set in test mode, hence the
    /// ?. calls elsewhere.
    /// </summary>
    private WorldMap _model;

    [Header("World Map markers")]
    public float arrowRotationSpeed = 45f;
    public float arrowOffsetSpeed = 1.1f;
    public float arrowMinY = 0.7f;
    public float arrowOffset = 0.4f;

    public bool CanInteractWithNPC
    {
        get;
        set;
    }


    /**
     * START SCENE CYCLE.
     */
    protected override void OnAwakeScene()
    {
        // Guarded so a repeated awake does not allocate another style and texture.
        if (_guiStyleNodeEmpty == null)
        {
            SetGuiStyle();
        }

        if (!SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            Game.SceneType = ESceneType.WorldMap;
        }
        if (clouds != null)
        {
            clouds.SetActive(true);
        }

        // The DLC1 materials apply either in a sandbox game with the DLC1 modifier enabled or once
        // the player's DLC1 adventure feature is set; all three renderers must be assigned when
        // this branch runs.
        if((Game.Instance.IsSandBox
            && SpecialModifiers.Context.enableDLC1)
        || Game.featureManager.FeatureValue(Game.player.DLC_1_AdventureStarted))
        {
            US_Center_Up.material = US_Center_Up_Material_DLC1;
            US_Right_Up.material = US_Right_Up_Material_DLC1;
            CloudsPlane.material = Clouds_Material_DLC1;

        }

        // Reset on every awake, so interaction starts enabled whatever the previous scene left.
        CanInteractWithNPC = true;
        componentLoader.Init();
    }

    /**
     * UI INIT.
     */
    protected override void OnAwakeUI()
    {
    }

    [UsedImplicitly]
    private void OnEnable(){}

    /**
     * INIT SCENE OBJECTS.
     */
    protected override void OnStartScene()
    {
        // In test mode all start work is skipped, so _model stays null and the later hooks take
        // their test or null paths.
        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            return;
        }

        // Click, input, action and selection visitors are set up before the model is created, so
        // the model starts with them already in place.
        ClickVisitorHolder.Init(EClickVisitorState.WorldMapClickVisitor);
        
        InputManagerHelper.Reset();
        ActionVisitorHolder.SetDefaultActionVisitor(ActionVisitorProvider.GetDefaultActionVisitor());
        SelectionVisitorHolder.SetDefaultSelectionVisitor(SelectionVisitorProvider.GetGetDefaultSelectionVisitor());

        Game.soundManager.Init();

        Singleton<CharacterManager>.Init();
        
        ItemHelper.Init();

        /**
         * INIT MODEL HERE. 
         */
        _model = WorldMap.Factory.Instance.CreateMVCFromHolder(WorldMap.Holder);

        // Runs after the model exists. It refreshes node captions for the player's current node,
        // then NPC, quest and person state.
        Game.wmNodeManager.UpdateAllCaptionState(Game.player.CurrentNodeId);
        Game.wmNpcManager.Update();
        Game.questManager.Update();
        Game.personPool.Update();

        Game.wmShipManager.FillShipViewList();
        Game.historyEventManager.UpdateTownIcons();

        // The remembered station scene name is cleared once the map starts; an empty name is left
        // as it is.
        if (!string.IsNullOrEmpty(Game.wmNodeManager.LastVisitedStationSceneName))
        {
            Game.wmNodeManager.LastVisitedStationSceneName = string.Empty;
        }
        
        // force unpause if game paused by NUDimmer and not dialog
        if (!NUDimmer.Activated())
        {
            Game.Resume(false);
        }

        if (!SpecialModifiersDebugFlags.Context.worldMapTest)
        { 
            // GetNode's result is used directly, so the player's current node id must resolve to a
            // node at this point.
            wmCamera.SetTargetPosition(Game.wmNodeManager.GetNode(Game.player.CurrentNodeId).Position, true);
        }
        
        WorldMap.IsEnterToTown = false;
    }

    /**
     * INIT UI.
     */
    protected override void OnStartUI()
    {
        UIManager.instance.OnEnterWorldMap();
        // In test mode _model is null, so UpdateLogic is skipped.
        _model?.UpdateLogic();
    }

    /**
     * LIVE CYCLE.
     */
    protected override void OnUpdateScene(float dt)
    {
        // The ship manager updates every frame, before the test-mode early return, so it runs in
        // both modes.
        Game.wmShipManager.Update();

        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            WorldMapSwitcher.Instance.Update();

            return;
        }

        _model?.Update(dt);

        // The carriage view manager runs only when time advances; with a zero delta the model
        // still receives Update(0) but this call is skipped.
        if (dt > 0)
        {
            StationCarriageViewManager.Instance.UpdateManager();
        }
    }

    /**
     * FINISH SCENE OBJECTS.
     */
    protected override void OnFiniScene()
    {
        // The cursor reset sits before the test check, so it happens in both modes.
        if (CursorManager.instance != null)
        {
            CursorManager.instance.SetCursor(ECursorType.Default, false);
        }

        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            return;
        }

        // ItemHelper and CharacterManager are finished in the reverse of their init order, and the
        // model is destroyed last and nulled so later hooks skip it.
        Game.soundManager.FiniInScene();
        
        Game.personPool.RemoveCharacters();
        Game.wmShipManager.ClearShipViewList();
        SelectionVisitorHolder.CurrentSelectionVisitor.Reset();

        ItemHelper.Fini();
        Singleton<CharacterManager>.Fini();
        
        ClickVisitorHolder.Fini();
        
        _model?.Destroy();
        _model = null;
    }

    /**
     * FINISH UI.
     */
    protected override void OnFiniUI()
    {
        UIManager.instance.OnLeaveWorldMap();
    }

    protected override void UnityDestroyInternal()
    {
    }

    
    /***
     * DEBUG -------------------------------------------------------------------------------------------------------------------
     */
    private void SetGuiStyle()
    {
        // Builds a bold 12-point label style in light gray over a 100x50 dark blue texture, filled
        // by SetTextureColor.
        _guiStyleNodeEmpty = new GUIStyle();
        var style = _guiStyleNodeEmpty;
        style.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
        style.fontSize = 12;
        style.fontStyle = FontStyle.Bold;
        
        style.normal.background = new Texture2D(100, 50);
        Color fillColor = new Color(0.0f, 0.0f, 0.3f, 1.0f);
        SetTextureColor(style.normal.background, fillColor);
        style.border = new RectOffset(-2, -2, -2, -2);
    }
    
    private void SetTextureColor(Texture2D texture, Color color)
    {
        // Alpha is forced to 0.7 whatever the caller passes; Color is a struct, so the caller's
        // value is unchanged.
        color.a = 0.7f;
        var width = texture.width;
        var height = texture.height;
        for(var i = 0; i < width; i++)
        {
            for(var j = 0; j < height; j++)
            {
                texture.SetPixel(i, j, color);
            }
        }
        // Apply uploads the SetPixel changes to the GPU; without it the texture would not show the
        // new pixels.
        texture.Apply();
    }

    protected override void OnGuiGameScene()
    {
        UIDebugPanel.DrawStationSceneDebugUI();

        if (Game.showNodeHint)
        {
            Event e = UnityEngine.Event.current;
            // Labels are drawn only on Repaint, because OnGUI also runs for layout and input
            // events in the same frame.
            if (e.type == EventType.Repaint)
            {
                foreach (var value in Game.wmNodeManager.NodeMap)
                {
                    string text = "Node: " + value.Value.Id;

                    var onScreenPos = Camera.main.WorldToScreenPoint(value.Value.Position);
                    // Only the right and top screen edges are tested here.
                    if (onScreenPos.x < Screen.width &&
                        onScreenPos.y < Screen.height)
                    {
                        float a = onScreenPos.x;
                        // GUI y grows downward while screen-point y grows upward, so y is flipped:
                        // on a 1080-high screen, y=1000 becomes 80.
                        float b = Screen.height - onScreenPos.y;
                        var r = new Rect(a, b, 80, 15);
                        GUI.Label(r, text.SetBold().SetColor(Color.yellow), _guiStyleNodeEmpty);
                    }
                }
            }
        }
    }
}
