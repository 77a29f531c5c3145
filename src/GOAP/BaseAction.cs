/*
 * Common machinery for the GOAP actions: each subclass supplies Process, and Run calls it once per
 * tick, treating a positive return value as time left over after the action finished and firing
 * the completion callback. Cancel conditions are polled before every step, and the first satisfied
 * one cancels the action. Preconditions are kept in enqueue order, and PreconditionAction hands
 * out the first action any of them still needs. Instances come from SmartObject<T>.Allocate, so
 * Init checks that Release emptied both lists, and Release releases every condition and
 * precondition and drops all references.
 */
using UnityEngine;

namespace GOAP
{
    public abstract class BaseAction<T> : SmartObject<T>, IAction where T : SmartObject<T>, new()
    {
        private OnActionCompleteDelegate _onActionComplete;
        private OnActionCompleteDelegate _onActionCancel;
        private OnActionCompleteDelegate _onParentActionCancel;
        protected Character _character;
        /// <summary>
        /// Fixed capacity of 16 each; AddCondition and EnqueuePrecondition do not check it, so a
        /// seventeenth entry throws IndexOutOfRangeException.
        /// </summary>
        private readonly ICondition[] _conditions = new ICondition[16];
        protected readonly IPrecondition[] _preconditions = new IPrecondition[16];
        
        private int _conditionsCount;
        private int _preconditionsCount;
        private EPreconditionKind _spawnedBy;

        public ICondition[] Conditions
        {
            get { return _conditions; }
        }

        public IPrecondition[] Preconditions
        {
            get { return _preconditions; }
        }

        public Character Character
        {
            get { return _character; }
        }

        public int Id { get; protected set; }

        public EPreconditionKind SpawnedBy
        {
            get { return _spawnedBy; }
            set { _spawnedBy = value; }
        }

        public int PreconditionsCount
        {
            get { return _preconditionsCount; }
        }

        public OnActionCompleteDelegate OnActionCancel
        {
            get { return _onActionCancel; }
        }

        public OnActionCompleteDelegate OnParentActionCancel
        {
            get { return _onParentActionCancel; }
            set { _onParentActionCancel = value; }
        }

        public IAction PreconditionAction
        {
            get
            {
                // Actions shouldn't spawn any preconditions if they already have reached conditions to be cancelled. 
                if (IsCancelled(true))
                {
                    // Reaching here has already run Cancel, because IsCancelled cancels as soon as
                    // it finds a satisfied condition.
                    return null;
                }
                // Preconditions are scanned in enqueue order; the first with a non-null NextAction
                // wins, and that action is tagged with the precondition's Kind so it can be traced
                // back.
                for (int i = 0, l = _preconditionsCount; i < l; i++)
                {
                    IPrecondition p = _preconditions[i];
                    IAction action = p.NextAction;
                    if (action != null)
                    {
                        action.SpawnedBy = p.Kind;
                        return action;
                    }
                }
                return null;
            }
        }

        protected void Init(Character character, OnActionCompleteDelegate onComplete = null,
            OnActionCompleteDelegate onCancel = null)
        {
            // Counts above zero mean Release did not run since this instance was last used; the
            // leftover entries are only logged, not cleared.
            if (_preconditionsCount > 0 || _conditionsCount > 0)
            {
                Debug.Log("Not cleared condition: " + _preconditionsCount + " / " + _conditionsCount);
            }
            _onActionComplete = onComplete;
            _onActionCancel = onCancel;
            _character = character;
            // Ids come from one shared counter, so each Init gets a new Id, even on an instance
            // that was used before.
            Id = DefaultConstants.nextActionId++;
        }

        protected virtual void OnComplete()
        {
            if (_onActionComplete != null)
            {
                _onActionComplete(_character);
                // Clearing the delegate makes the callback fire at most once per Init.
                _onActionComplete = null;
            }
        }

        protected virtual void OnCancel()
        {
            if (_onActionCancel != null)
            {
                _onActionCancel(_character);
                _onActionCancel = null;
            }
        }

        protected abstract float Process(float dt);

        public float Run(float dt)
        {
            // A cancelled action returns the whole dt untouched and never calls Process or
            // OnComplete.
            if (IsCancelled())
            {
                return dt;
            }
            dt = Process(dt);
            
            // Any positive leftover means Process finished. With dt 0.1 and Process returning
            // 0.04, OnComplete runs and 0.04 is returned to the caller; a return of 0 keeps the
            // action running.
            if (dt > 0f)
            {
              OnComplete();
            }

            return dt;
        }

        public bool IsCancelled(bool onlyCritical = false)
        {
            for (int i = 0, l = _conditionsCount; i < l; i++)
            {
                ICondition c = _conditions[i];
                // With onlyCritical set, conditions whose IsCritical is false are skipped, as
                // PreconditionAction requires.
                if (onlyCritical && !c.IsCritical)
                {
                    continue;
                }
                bool isCancelled = c.IsSatisfied;
                if (isCancelled)
                {
                    // Checking has a side effect: every call that finds a satisfied condition
                    // calls Cancel again, though the base cancel callback runs only once.
                    Cancel();
                    return true;
                }
            }
            return false;
        }

        public void AddCondition(ICondition condition)
        {
            if (condition != null)
            {
                _conditions[_conditionsCount++] = condition;
            }
        }

        public void EnqueuePrecondition(IPrecondition precondition)
        {
            if (precondition != null)
            {
                _preconditions[_preconditionsCount++] = precondition;
            }
        }

        /**
         * Returns i-th precondition of current action, or null if there are less then (i + 1) conditions.
         */
        public IPrecondition GetPrecondition(int i)
        {
            if (_preconditions != null && i < _preconditionsCount)
            {
                return _preconditions[i];
            }
            else
            {
                return null;
            }
        }

        public bool IsPrecondtionOfKindPresent(EPreconditionKind kind, out int index)
        {
            index = -1;
            if (_preconditions != null)
            {
                // Returns the first match; index stays -1 when nothing matches.
                for (int i = 0; i < _preconditionsCount; i++)
                {
                    if (_preconditions[i].Kind == kind)
                    {
                        index = i;
                        return true;
                    }
                }
            }
            return false;
        }

        public void Cancel()
        {
            OnCancel();
        }

        public void CancelParent()
        {
            if (OnParentActionCancel != null)
            {
                OnParentActionCancel(_character);
                // Cleared after the call so the parent's cancel fires only once.
                OnParentActionCancel = null;
            }
        }

        public virtual string DebugContextInformation()
        {
            Vector2 relPos = Vector2.zero;
            Vector3 localCharPos = _character.Position;
            // Cell column and row are filled in only when the character has a parent carriage;
            // otherwise they print as 0,0.
            if (_character.ParentId >= 0)
            {
                Carriage parentCarriage = CarriageManager.instance.GetById(_character.ParentId);
                Cell relCell = parentCarriage.GetCellForPos(localCharPos);
                relPos.Set(relCell.column, relCell.row);
            }
            Vector3 gPos = _character.Position;
            return string.Format("{0} ID({1}) PID({2}) CR({3},{4}) XZ_local({5:F2}, {6:F2}) XZ({7:F2}, {8:F2}) " +
                                 "Primary state: {9}, Secondary state: {10}",
                _character.Name, _character.Id, _character.ParentId, (int)relPos.x, (int)relPos.y, localCharPos.x,
                localCharPos.z, gPos.x, gPos.z, _character.PrimaryState, _character.SecondaryState);
        }

        public virtual bool UpdatePath()
        {
            // Subclasses return true after setting the character's path target and color; this
            // default sets nothing.
            return false;
        }

        public override void Release()
        {
            base.Release();
            _character = null;
            _onActionCancel = null;
            _onActionComplete = null;
            _onParentActionCancel = null;
            // Each registered condition and precondition is released and its slot nulled, then the
            // counts are reset so the next Init finds empty lists.
            for (int i = 0; i < _conditionsCount; i++)
            {
                _conditions[i].Release();
                _conditions[i] = null;
            }
            _conditionsCount = 0;
            for (int i = 0; i < _preconditionsCount; i++)
            {
                _preconditions[i].Release();
                _preconditions[i] = null;
            }
            _preconditionsCount = 0;
        }
    }
}
