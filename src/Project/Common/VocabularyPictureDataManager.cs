using Project.LightningGame;

namespace Project.Common
{
    /// <summary>
    /// The data of the picture game: the vocabulary content's data, in which every question is answered by cards
    /// and every word on a card has a picture (isWordInfos[id].isId, the picture's name in the content's bundle).
    /// </summary>
    public class VocabularyPictureDataManager : LightningDataManager
    {
        public override bool Init()
        {
            if (!base.Init())
            {
                return false;
            }
            foreach (Question question in isQuestions)
            {
                if (question.isSelect == 0)
                {
                    errorMessage = "問題" + question.IsNo + "に選択肢がありません。";
                    return false;
                }
            }
            foreach (WordInfo word in isWordInfos.Values)
            {
                if (string.IsNullOrEmpty(word.isId))
                {
                    errorMessage = "単語" + word.isNo + "に絵がありません。";
                    return false;
                }
            }
            return true;
        }
    }
}
