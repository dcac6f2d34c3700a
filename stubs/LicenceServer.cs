// Stand-in for the maker's licence and registration server, which cannot be had here: it refuses every
// request, naming the power pack and the request. No key, date or setting gets past it.
namespace TelriNia.Licensing
{
    public static class LicenceServer
    {
        /// <summary>Asks the server for a verdict on the request; the message is the server's answer.</summary>
        public static bool Ask(string powerPackCode, string request, string key, out string message)
        {
            message = string.Format("The licence and registration server refused the request '{0}' for power pack '{1}'.", request, powerPackCode);
            return false;
        }
    }
}
