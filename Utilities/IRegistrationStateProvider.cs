using Normero.ConnectionHandling;

namespace Normero.Utilities
{
    /// <summary>
    /// Persists and retrieves the registration state.
    /// </summary>
    public interface IRegistrationStateProvider
    {
        RegistrationState Retrieve();
        void Save(RegistrationState registrationState);
    }
}
