/*
 * Unregistered is zero, so default(RegistrationState) is Unregistered.
 */
namespace Normero.ConnectionHandling
{
    public enum RegistrationState
    {
        Unregistered = 0,
        Procid_Initiated
    }
}
