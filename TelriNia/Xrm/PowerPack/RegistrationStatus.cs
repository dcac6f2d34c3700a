/*
 * The registration states that PowerPackRegistration's Status reports; Unknown, first, is the
 * default.
 */
namespace TelriNia.Xrm.PowerPack
{
    public enum RegistrationStatus
    {
        Unknown,
        InactiveService
    }
}
