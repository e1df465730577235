/*
 * Data contract for one filter option: a display description paired with its code.
 */
namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class Filter
    {
        public Filter()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Description { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Code { get; set; }
    }
}
