namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// The page that a PowerPackRegistration works for: it names its code and its key record, and takes
    /// the registration's progress and answers.
    /// </summary>
    public interface IRegistration
    {
        string PowerPackCode { get; }

        ConfigurationEntity ConfigKey { get; }

        void RegistrationMessage(string message);

        void RegistrationResponse(bool success, string message);
    }
}
