namespace Project.Envision
{
    /// <summary>The Envision dialogs.</summary>
    public class Dialog
    {
        /// <summary>A dialog's answer.</summary>
        public class DialogResponse
        {
        }
    }
}
