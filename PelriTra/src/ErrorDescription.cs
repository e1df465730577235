/*
 * Carries one error message string as a settable property.
 */
namespace PelriTra
{
    [Preserve(AllMembers = true)]
    public class ErrorDescription
    {
        public string Message { get; set; }
    }
}
