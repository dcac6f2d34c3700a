using System.ComponentModel;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// A power pack's registration with the licence and registration server. Each request reports its
    /// progress through the owner's RegistrationMessage and its answer through RegistrationResponse, on
    /// the UI thread.
    /// </summary>
    public class PowerPackRegistration : INotifyPropertyChanged
    {
        private readonly IRegistration _owner;

        public PowerPackRegistration(IRegistration owner)
        {
            _owner = owner;
            CrmLoginRequired = true;
        }

        /// <summary>When set, each request carries the key read from the owner's key record in CRM.</summary>
        public bool CrmLoginRequired { get; set; }

        public RegistrationStatus Status { get; private set; }

        public bool Trial { get; private set; }

        public bool ActionIsBuy { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Retrieve()
        {
            Send("Retrieve", "Retrieving the registration...");
        }

        public void Submit()
        {
            Send("Submit", "Submitting the registration...");
        }

        public void Unsubscribe()
        {
            Send("Unsubscribe", "Unsubscribing...");
        }

        public void CheckIn()
        {
            Send("CheckIn", "Checking in the registration...");
        }

        private void Send(string request, string progress)
        {
            _owner.RegistrationMessage(progress);
            PowerPackLoader.Ask(_owner.PowerPackCode, _owner.ConfigKey, CrmLoginRequired, request, (success, message) =>
            {
                // An empty name: any of the registration's properties may have changed with the answer.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(""));
                _owner.RegistrationResponse(success, message);
            });
        }
    }
}
