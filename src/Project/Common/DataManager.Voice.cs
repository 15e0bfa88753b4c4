namespace Project.Common
{
    public partial class DataManager
    {
        /// <summary>The kinds of scenario; a scenario's bundles are named after its kind.</summary>
        public enum ScenarioType
        {
            ORG,
            Quest,
            Story,
            RolePlay,
            Training,
            Special,
        }
    }
}
