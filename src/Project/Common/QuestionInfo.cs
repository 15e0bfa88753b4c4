using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>The questions of a content, in the order they are asked.</summary>
    public class QuestionInfo
    {
        public List<Question> questionList = new List<Question>();
    }
}
