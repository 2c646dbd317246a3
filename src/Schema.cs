namespace vPOSCoreDataAccess.ObjectLayer.Schema
{
    /// <summary>
    /// One row of each local table, named after it (TcItem is a row of cItem); the first property
    /// is the key.
    /// </summary>
    public class TcItem
    {
        public string Item_Id { get; set; } = "";
        public string Cmpy_Id { get; set; } = "";
        public string iName { get; set; } = "";
        public decimal iPrice { get; set; }
        public DateTime updated { get; set; }
    }
    public class TcUnit
    {
        public string Unit_Id { get; set; } = "";
        public string Cmpy_Id { get; set; } = "";
        public string uName { get; set; } = "";
        public DateTime updated { get; set; }
    }
    public class TcUnitMember
    {
        public string Member_Id { get; set; } = "";
        public string Unit_Id { get; set; } = "";
        public string Cmpy_Id { get; set; } = "";
        public string mName { get; set; } = "";
        public DateTime updated { get; set; }
    }
    public class TcOffers
    {
        public string Offer_Id { get; set; } = "";
        public string Cmpy_Id { get; set; } = "";
        public string oName { get; set; } = "";
        public decimal oPrice { get; set; }
        public DateTime updated { get; set; }
    }
}
