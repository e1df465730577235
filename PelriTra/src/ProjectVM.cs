/*
 * Data contract naming a project by its integer id and description; ProjectCacheVM derives from
 * it.
 */
using PelriTra;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class ProjectVM
    {

        public ProjectVM()
        {
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        public int ProjectId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Description { get; set; }
    }
}
