namespace Artemis.Services
{
    /// <summary>
    /// What the local-tenant wizard asks for: the venue, its company and address, the first
    /// (admin) user and which sample data to create.
    /// </summary>
    public class LocalTenantCreateOptions
    {
        public string DisplayName { get; set; }
        public string CompanyName { get; set; }
        public string Ico { get; set; }
        public string Dic { get; set; }
        public string IcDph { get; set; }
        public bool IsVatPayer { get; set; }
        /// <summary>1 is Czech, 0 Slovak.</summary>
        public int Legislative { get; set; }
        public string AdminLogin { get; set; }
        public string AdminPassword { get; set; }
        /// <summary>Null when the admin gets no PIN.</summary>
        public string AdminPin { get; set; }
        public TenantVenueKind VenueKind { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Psc { get; set; }
        public string State { get; set; }
        public bool CreateSampleCategories { get; set; }
        public bool CreateSampleGoods { get; set; }
        public bool CreateSampleRooms { get; set; }
    }
}
