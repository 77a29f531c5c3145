/*
 * Records a timeline of GOAP action events for one character. Start clears earlier records and
 * subscribes this instance's handlers to the static delegate properties, and Stop removes them.
 * Because the delegates are static, every started logger receives every event until it is stopped.
 * Creation events are filtered by character id and add a GOAPLoggerItem to an ordered list and to
 * a table keyed by action Id. The other handlers update an item only when its action Id is already
 * in that table, so other actions are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using UnityEngine;
namespace GOAP
{
    public class GOAPLogger
    {
        /// <summary>
        /// Set once from the character's Id; OnActionCreated compares against it to keep other
        /// characters' actions out of the log.
        /// </summary>
        private readonly int _characterId;
        private int _level;
        /// <summary>
        /// Index in _loggedItems of the item that headed the last processed action list; CreateItem
        /// offsets positional inserts from it.
        /// </summary>
        private int _lastHeadIndex;
        private BindingList<IAction> _currentList;
        private readonly List<GOAPLoggerItem> _loggedItems = new List<GOAPLoggerItem>();
        private readonly Dictionary<int, GOAPLoggerItem> _loggedItemsTable = new Dictionary<int, GOAPLoggerItem>();
        private static readonly char[] delimiterChars = { '\n'};
        public List<GOAPLoggerItem> LoggedItems
        {
            get { return _loggedItems; }
        }

        public int CharacterId
        {
            get { return _characterId; }
            private set { }
        }

        public Character Character { get; set; }

        public static OnActionCommonDebugDelegate OnActionCreatedDebug { get; set; }
        public static OnActionCancelDebugDelegate OnActionCancelledDebug { get; set; }
        public static OnActionCommonDebugDelegate OnActionCompletedDebug { get; set; }
        public static OnActionDtDebugDelegate OnActionPreProcessedDebug { get; set; }
        public static OnActionDtDebugDelegate OnActionPostProcessedDebug { get; set; }
        public static OnActionPrecondtionDebugDelegate OnActionPreconditionDebug { get; set; }

        public GOAPLogger(Character character)
        {
            Character = character;
            _characterId = character.Id;
        }

        public void Start()
        {
            _loggedItemsTable.Clear();
            _loggedItems.Clear();
            _level = 0;
            _lastHeadIndex = 0;
            OnActionCreatedDebug += OnActionCreated;
            OnActionCancelledDebug += OnActionCancelled;
            OnActionCompletedDebug += OnActionCompleted;
            OnActionPreProcessedDebug += OnActionPreProcessed;
            OnActionPostProcessedDebug += OnActionPostProcessed;
            OnActionPreconditionDebug += OnActionPrecontidion;
        }

        public void Stop()
        {
            OnActionCreatedDebug -= OnActionCreated;
            OnActionCancelledDebug -= OnActionCancelled;
            OnActionCompletedDebug -= OnActionCompleted;
            OnActionPreProcessedDebug -= OnActionPreProcessed;
            OnActionPostProcessedDebug -= OnActionPostProcessed;
            OnActionPreconditionDebug -= OnActionPrecontidion;
            if(_currentList != null)
                _currentList.ListChanged -= OnListChanged;
        }

        /// <summary>
        /// Captures Unity's stack trace text split into lines on '\n', plus System.Diagnostics
        /// frames with file information. A negative index appends; otherwise the item goes at
        /// isertIndex + _lastHeadIndex, so position 2 with a head index of 4 inserts at 6. A
        /// repeated action Id replaces the table entry, while the earlier list entry stays.
        /// </summary>
        private GOAPLoggerItem CreateItem(IAction action, int isertIndex = -1)
        {
            var loggedItem = new GOAPLoggerItem
            {
                action = action,              
                level = 0,
                id = 0,
                tracesStrings = StackTraceUtility.ExtractStackTrace().Split(delimiterChars),
                traces = new StackTrace(true).GetFrames()
            };
            if (isertIndex < 0)
            {
                _loggedItems.Add(loggedItem);
            }
            else
            {
                _loggedItems.Insert(isertIndex + _lastHeadIndex, loggedItem);
            }
            _loggedItemsTable[action.Id] = loggedItem;
            return loggedItem;
        }
		
        private void OnActionCreated(Character character, IAction action)
        {
            if (character.Id != _characterId) return;
		    CreateItem(action);
        }

        /// <summary>
        /// Walks _currentList in order and logs any action not yet in the table. Each item's level
        /// becomes its list position, and the head item updates _lastHeadIndex. Each id is set to
        /// the list size at that moment, so it rises only when an insertion happened earlier in the
        /// pass.
        /// </summary>
        private void FillActionsList()
        {
            var count = _currentList.Count;
		    for(var i = 0; i < count; ++i)
            {
                var iAction = _currentList[i];
                GOAPLoggerItem loggedItem;
                if(!_loggedItemsTable.TryGetValue(iAction.Id, out loggedItem))
                {
                    loggedItem = CreateItem(iAction, i);
                }
                loggedItem.level = i;
                if(i == 0)
                {
                    _lastHeadIndex = _loggedItems.IndexOf(loggedItem);
                }
                loggedItem.id = _loggedItems.Count;
            }
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if(e.ListChangedType == ListChangedType.ItemAdded)
            {
                FillActionsList();
            }
        }

        private void OnActionCompleted(Character character, IAction action)
        {
            SetItemState(action, false, 0, "Status: Success");
        }

        /// <summary>
        /// The message names the cancelling condition's runtime type, or says "outer logic" when no
        /// condition is given.
        /// </summary>
        private void OnActionCancelled(Character character, ICondition condition, IAction action)
        {
            var failMessage = "Status: Cancelled by ";
            if(condition != null)
            {
                failMessage += "condition " + condition.GetType().Name;
            }
            else
            {
                failMessage += "outer logic";
            }
            
            SetItemState(action, false, 0, failMessage);
        }

        
        private void OnActionPreProcessed(float dt, Character character, IAction action)
        {
            SetItemState(action, true, dt);
        }

        /// <summary>
        /// Appends the action's debug context and passes dt to OutTime; actions whose Id is not in
        /// the table are skipped.
        /// </summary>
        private void OnActionPostProcessed(float dt, Character character, IAction action)
        {
            GOAPLoggerItem loggedItem;
            if (_loggedItemsTable.TryGetValue(action.Id, out loggedItem))
            {
                loggedItem.AddContextMessage(action.DebugContextInformation());
                loggedItem.OutTime(dt);
            }
        }

        private void OnActionPrecontidion(IPrecondition precondition, Character character, IAction action)
        {
            GOAPLoggerItem loggedItem;
            if (_loggedItemsTable.TryGetValue(action.Id, out loggedItem))
            {
                loggedItem.precondition = precondition;
              
            }
           
        }
     
        /// <summary>
        /// With selectItem false (completion or cancellation), it decrements _level and stores the
        /// final message. With true (pre-processing), it adds the context with the extra true flag
        /// and records the real time since startup together with dt. In both cases current ends as
        /// selectItem, so it stays true from pre-processing until completion or cancellation.
        /// </summary>
        private void SetItemState(IAction action, bool selectItem, float dt = 0.0f, String message = "")
        {
            GOAPLoggerItem loggedItem;
            if (_loggedItemsTable.TryGetValue(action.Id, out loggedItem))
            {
                if (!selectItem)
                {
                     _level--;
                    loggedItem.completionMessage = message;
                }
                else
                {
                    loggedItem.AddContextMessage(action.DebugContextInformation(), true);
                    loggedItem.InTimes(Time.realtimeSinceStartup, dt);
                }
                loggedItem.current = selectItem;
            }
        }
    }
}
