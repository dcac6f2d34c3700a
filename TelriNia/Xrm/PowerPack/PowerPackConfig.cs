namespace TelriNia.Xrm.PowerPack
{
    /// <summary>A power pack's licence state, as the licence server answered it.</summary>
    public class PowerPackConfig
    {
        public bool Expired { get; set; }
    }
}
