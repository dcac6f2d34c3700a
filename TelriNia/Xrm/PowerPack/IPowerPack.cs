namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// A power pack that PowerPackLoader starts: it names its code and its key record, and takes the
    /// licence verdict.
    /// </summary>
    public interface IPowerPack
    {
        string PowerPackCode { get; }

        ConfigurationEntity ConfigKey { get; }

        PowerPackConfig PowerPackConfig { get; set; }

        void PowerPackLoaded(bool success, string message);
    }
}
