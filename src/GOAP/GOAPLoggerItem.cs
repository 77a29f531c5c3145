/*
 * Records, for one logged planner entry, each call's timing and its before/after context text, and
 * renders them as a report. Callers are expected to pair InTimes with a "Before" context message,
 * then OutTime with an "After" message, so that both lists stay index-aligned for ToString.
 */
namespace GOAP
{
    using System.Diagnostics;
    using System.Text;
    using System.Collections.Generic;

    public class GOAPLoggerItem
    {
        public int id;
        public int level;
        public bool current;
        public IAction action;
        public IPrecondition precondition;
        public bool expanded;
        public string[] tracesStrings;
        public StackFrame[] traces;
        public string completionMessage;

        private readonly List<GOAPLoggerTimeItem> times = new List<GOAPLoggerTimeItem>();
        private readonly List<string> contextStrings = new List<string>();

        /// <summary>
        /// A pre-process message starts a new entry; otherwise the text is appended to the latest
        /// entry, which must already exist or the index throws.
        /// </summary>
        public void AddContextMessage(string message, bool preProcessMessage = false)
        {
            if (preProcessMessage)
            {
                this.contextStrings.Add(string.Format("Before: {0}\n", message) );
            }
            else
            {
                this.contextStrings[this.contextStrings.Count - 1] += string.Format("After: {0}\n", message);
            }
        }

        public void InTimes(float inTime, float inDt)
        {
            this.times.Add(new GOAPLoggerTimeItem() {inDt = inDt, inTime = inTime});
        }

        /// <summary>
        /// The item is a class, so setting outDt on the fetched reference updates the stored entry;
        /// calling this before any InTimes throws.
        /// </summary>
        public void OutTime(float outDt)
        {
            GOAPLoggerTimeItem item = this.times[this.times.Count - 1];
            item.outDt = outDt;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Calls: {0}\n", this.times.Count);
            builder.AppendFormat("{0}\n\n", this.completionMessage);

            for (int i = 0, countI = this.times.Count; i < countI; i++)
            {
                GOAPLoggerTimeItem item = this.times[i];

                builder.Append(this.contextStrings[i] );
                // Dt used is inDt minus outDt, e.g. 0.500 in and 0.200 out gives 0.300.
                builder.AppendFormat("Call time: {0:F3}, In dt: {1:F3}, Out dt: {2:F3}, Dt used {3:F3}\n\n",
                    item.inTime, item.inDt, item.outDt, item.inDt - item.outDt);
            }

            return builder.ToString();
        }

        private class  GOAPLoggerTimeItem
        {
            public float inDt;
            public float outDt;
            public float inTime;
        }
    }
}
