using System;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>One setup value of a power pack: its record's id and name, the value shown and the value last saved.</summary>
    public class PropertyItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string OValue { get; set; }
    }
}
