
/*
 * Owns the root of the level's mission tree and reports its outcome. InitMainMission builds the
 * tree from a LevelMissionContext, and LoadAdditionalMissions and the Add methods attach more
 * missions to it. Update polls the root each call and raises the failure or completion callback.
 * Every mission attached through this class is passed to OnCreateMission first, so subscribers
 * should be set before the tree is built. DestroyInstance drops the root and all callbacks.
 */
namespace GameLogic
{
    public class MissionManager : Singleton<MissionManager>
    {
        public delegate void OnAllMissionCompleteDelegate(bool force);
        public delegate void OnCriticalMissionFailedDelegate(bool force);

        public OnAllMissionCompleteDelegate OnAllMissionComplete { get; set; }
        public OnCriticalMissionFailedDelegate OnCriticalMissionFailed { get; set; }
        public OnCreateMissionDelegate OnCreateMission { get; set; }
        public OnDestroyMissionDelegate OnDestroyMission { get; set; }

        /// <summary>
        /// Both flags are only ever set, never cleared, so each outcome callback fires at most once
        /// for the life of this instance.
        /// </summary>
        private bool _isFailProceed;
        private bool _isCompleteProceed;

        /// <summary>
        /// Replaces any previous root. OnCreateMission is read at this moment, so a handler set
        /// later misses these missions.
        /// </summary>
        public void InitMainMission(LevelMissionContext context, bool createView = true)
        {
            MainMission = context.Load(createView, OnCreateMission);
        }

        // дополнительные миссии движка которые нужно инициализировать. не из конфигурации.
        public void LoadAdditionalMissions()
        {
            // MainMission must already be set, because AddDirectMission attaches to it. Only when
            // a hero exists is a critical, hidden SaveCharacter mission added to the root with AND
            // logic.
            var hero = CharacterManager.instance.HeroCharacter();
            if (hero != null)
            {
                MissionContext missionContext = new MissionContext();
                missionContext.isCritical = true;
                missionContext.missionType = EMissionType.SaveCharacter;
                missionContext.showInUI = false;

                SaveCharacterMission saveCharacterMission = SaveCharacterMission.Create();
                saveCharacterMission.InitWithContext(missionContext);
                saveCharacterMission.Init(hero);
                AddDirectMission(saveCharacterMission, ECompositeMissionLogic.AND);
            }
        }

        public MainMission MainMission { get; set; }

        public void Update(float dTime)
        {
            if (MainMission == null)
            {
                return;
            }

            // Failure is checked first and returns early, so completion is never examined while
            // the root reports failure.
            if (MainMission.IsFailed(false))
            {
                if (!_isFailProceed)
                {
                    if (OnCriticalMissionFailed != null)
                    {
                        OnCriticalMissionFailed(false);
                    }
                    _isFailProceed = true;
                }
                return;
            }

            if (MainMission.IsComplete(false) && !_isCompleteProceed)
            {
                if (OnAllMissionComplete != null)
                {
                    OnAllMissionComplete(false);
                }
                _isCompleteProceed = true;
            }
        }

        private void AddDirectMission(BaseMission mission, ECompositeMissionLogic logic)
        {
            if (OnCreateMission != null)
            {
                OnCreateMission(mission);
            }
            MainMission.AddCompositeMission(mission, logic);
        }

        public void AddChildMission(BaseMission mission, ECompositeMissionLogic logic, int parentId, OnMissionComplete onComplete = null, OnMissionFailed onFailed = null)
        {
            if (OnCreateMission != null)
            {
                OnCreateMission(mission);
            }
            // An id found nowhere in the tree falls back to the root instead of failing.
            BaseMission parent = GetParentPission(MainMission, parentId);
            if (parent == null)
            {
                parent = MainMission;
            }
            parent.AddCompositeMission(mission, logic, onComplete, onFailed);
        }

        /// <summary>
        /// Uses parent id 0, which resolves to the first mission with ID 0 found by the search, or
        /// else to the root.
        /// </summary>
        public void AddMission(BaseMission mission, ECompositeMissionLogic logic, OnMissionComplete onComplete = null, OnMissionFailed onFailed = null)
        {
            AddChildMission(mission, logic, 0, onComplete, onFailed);
        }

        /// <summary>
        /// Pre-order depth-first search: checks a mission before its children and returns the first
        /// match, or null.
        /// </summary>
        private static BaseMission GetParentPission(BaseMission mainMission, int parentId)
        {
            if (mainMission.ID == parentId)
            {
                return mainMission;
            }
            foreach (BaseMission m in mainMission.compositeMissions)
            {
                BaseMission found = GetParentPission(m, parentId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static BaseMission RunForEachMission(BaseMission mainMission, System.Func<BaseMission, bool> forEachMissionFunc)
        {
            foreach (BaseMission m in mainMission.compositeMissions)
            {
                forEachMissionFunc(m);
                return RunForEachMission(m, forEachMissionFunc);
            }
            forEachMissionFunc(mainMission);
            return null;
        }

        private bool ClearMission(BaseMission mission)
        {
            if (OnDestroyMission != null)
            {
                OnDestroyMission(mission);
            }
            mission.OnComplete = null;

            return true;
        }

        /// <summary>
        /// Clears the root and the callbacks before base teardown, so this instance no longer
        /// references the old tree or its subscribers.
        /// </summary>
        protected override void DestroyInstance()
        {
            MainMission = null;
            OnCreateMission = null;
            OnDestroyMission = null;
            OnAllMissionComplete = null;
            OnCriticalMissionFailed = null;
            base.DestroyInstance();
        }
    }
}
