namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// Names a power pack's key record in CRM: the entity and its primary key, and the record whose
    /// POName attribute holds PONameValue, with its POValue attribute (POValueValue when there is none).
    /// </summary>
    public class ConfigurationEntity
    {
        public string EntityName { get; set; }

        public string PrimaryKey { get; set; }

        public string POName { get; set; }

        public string PONameValue { get; set; }

        public string POValue { get; set; }

        public string POValueValue { get; set; }
    }
}
