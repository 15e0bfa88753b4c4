using Project.Common;

namespace Project.VocabularyPictureGame
{
    /// <summary>
    /// The picture game's mark of a right answer (the prefab Textures/Envsion/Vocabulary/Play/Anim/correct/correct);
    /// its animation plays by itself from the moment it is made.
    /// </summary>
    public class VocabularyPictureGameEvalmarkController : PrefabObjectBase
    {
    }
}
