namespace Artemis.Bussiness.Data
{
    public class LoadUsersArgs
    {
        /// <summary>Only users who may sign in.</summary>
        public bool ShowOnlyActive { get; set; }
        /// <summary>Every user at once rather than one page; the local database has no pages.</summary>
        public bool LoadAllPages { get; set; }
        /// <summary>Also the program's own accounts; the local database holds none.</summary>
        public bool IncludeSystemAccounts { get; set; }
    }
}
