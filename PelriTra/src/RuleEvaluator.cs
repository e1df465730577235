/*
 * Collects conditions through chained And calls; Evalue then reports whether none is false and
 * empties the list for the next use.
 */
using System.Collections.Generic;
using System.Linq;

namespace PelriTra
{
    public class RuleEvaluator
    {

        readonly List<bool> items = new List<bool>();
        public RuleEvaluator And(bool expretion)
        {
            items.Add(expretion);
            return this;
        }

        public bool Evalue()
        {
            // With no conditions added, the result is true.
            bool result =  !items.Contains(false);
            items.Clear();
            return result;
        }

        public void Reset()
        {
            items.Clear();
        }
    }
}
