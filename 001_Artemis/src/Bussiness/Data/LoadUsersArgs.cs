namespace Artemis.Bussiness.Data
{
    public class LoadUsersArgs
    {
        /// <summary>Only users who may sign in.</summary>
        public bool ShowOnlyActive { get; set; }
    }
}
