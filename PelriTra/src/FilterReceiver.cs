/*
 * Data contract holding three lists of Filter description and code pairs: departments, jobs and
 * positions.
 */
using PelriTra;
using System.Collections.Generic;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class FilterReceiver
    {
        public FilterReceiver()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<Filter> departments { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<Filter> jobs { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<Filter> positions { get; set; }
    }
}
