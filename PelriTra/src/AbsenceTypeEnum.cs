/*
 * Absence kinds numbered from 1, so 0 matches no named kind.
 */
using System.Runtime.Serialization;

namespace PelriTra
{
    [DataContract]
    public enum AbsenceTypeEnum
    {
        Sick = 1,
        Holiday = 2,
        Vacation =  3,
        Other = 4,
        Absence = 5,
        Personal = 6
    }
}
