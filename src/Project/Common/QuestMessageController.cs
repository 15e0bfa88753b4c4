namespace Project.Common
{
    /// <summary>The state of the quest message the practice screen shows; the speaking lessons keep one and show none.</summary>
    public class QuestMessageController
    {
    }
}
