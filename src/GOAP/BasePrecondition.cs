/*
 * Shared base for the preconditions: each subclass computes a candidate action in
 * NextActionInternal, and the public NextAction filters that candidate before handing it out.
 */
namespace GOAP {
    public abstract class BasePrecondition<T> : SmartObject<T>, IPrecondition where T : SmartObject<T>, new() {
        private EPreconditionKind _kind;
        protected abstract IAction NextActionInternal { get; }
        
        protected Character ne;

        protected BasePrecondition() {
        }

        public EPreconditionKind Kind {
            get { return _kind; }
            protected set { _kind = value; }
        }

        /// <summary>
        /// A null candidate and one that reports IsCancelled(true) both come back as null, so
        /// callers get either null or an action that did not report cancellation.
        /// </summary>
        public IAction NextAction {
            get {
                var action = NextActionInternal;
                if (action == null) {
                    return null;
                }
                if (action.IsCancelled(true)) {
                    return null;
                }
                return action;
            }
        }

        public string DebugName { get; set; }
    }
}
