/*
 * Holds one story's state as plain public fields, with no behaviour of its own.
 */
namespace Project.Common
{
    /// <summary>One story of the story list, with its locks, clears and rewards.</summary>
    public class SceneInfo
    {
        public int storyNo;
        public bool isPremiumLock;
        public int storyId;
        public string storyName;
        public int battery;
        public int level;
        public bool isUnLock;
        public string sceneName;
        public string comment;
        public bool isClear;
        public bool isLearnClear;
        public bool isPracticeClear;
        public bool isTryClear;
        /// <summary>
        /// Each reward starts as a new Reward, so a story whose rewards are never filled still
        /// gives non-null objects to read.
        /// </summary>
        public Reward FirstReward = new Reward();
        public Reward LearnReward = new Reward();
        public Reward PracticeReward = new Reward();
        public Reward TryReward = new Reward();
    }
}
