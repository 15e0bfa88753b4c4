using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>The chosen unit, its lessons and the content to play; the AI conversations left unfinished.</summary>
    public partial class PlayData
    {
        public int unitID;
        public string unitName = "";
        public int continuationTeachingMaterialsId;
        public int continuationUnitId;
        public int continuationContentsId;
        /// <summary>Back on the study home from a lesson: the lesson's list opens again.</summary>
        public bool isPageTopORG;
        public int isOrganizationID;
        public OrganizationLessonListResponse.LessonList isOrganizationLessonLists;
        public OrganizationLessonListResponse.ContentList ContentList;
        public bool IsAITalkIntermediateReturnStart;
        public List<OrganizationLessonListResponse.CharacterList> charaIdList = new List<OrganizationLessonListResponse.CharacterList>();
        public string m_playCharacterNameEn = "";

        /// <summary>Makes a lesson's content the one to play.</summary>
        public void SetPlayGameInfoEnvision(OrganizationLessonListResponse.ContentList content)
        {
            ContentList = content;
            PlayGameId = content.contentID;
            PlayGameInfo.isOrgCase = (OrganizationLessonListResponse.ContentCase)content.contentCase;
            PlayGameInfo.smallItem.id = content.contentID;
            PlayGameInfo.smallItem.smallItemName = content.title;
            // How the content is played: its mode and its stage (lpt).
            PlayGameInfo.trainingInfo.sayItMode = (SayItMode)content.mode;
            SelectedSayItMode = PlayGameInfo.trainingInfo.sayItMode;
            LPTMode = (LPT)content.lpt;
        }

        /// <summary>Makes a variation of a content the one to play.</summary>
        public void SetPlayGameInfoEnvisionVariation(OrganizationLessonListResponse.VariationContentList variation)
        {
            PlayGameId = variation.contentID;
            PlayGameInfo.isOrgCase = (OrganizationLessonListResponse.ContentCase)variation.contentCase;
            PlayGameInfo.smallItem.id = variation.contentID;
            PlayGameInfo.smallItem.smallItemName = variation.title;
        }

        /// <summary>The folder of the backups of unfinished AI conversations.</summary>
        private static string BackUpFolder
        {
            get
            {
                string path = Path.Combine(FileUtil.GetCachePath(), "AITalkBackUp");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The backup of a conversation: its name carries the affiliation, material and content ids, in that order.</summary>
        private static string BackUpFile(int affiliationId, int teachingMaterialsId, int contentsId)
        {
            return Path.Combine(BackUpFolder, string.Format("AITalk_{0}_{1}_{2}.json", affiliationId, teachingMaterialsId, contentsId));
        }

        /// <summary>The backups of the unfinished conversations, the latest first.</summary>
        public string[] GetBackUpDataFils()
        {
            return Directory.GetFiles(BackUpFolder, "AITalk_*.json").OrderByDescending(File.GetLastWriteTimeUtc).ToArray();
        }

        /// <summary>Records in a conversation's backup the character it is held with.</summary>
        public void WriteBackUpCharaData(int affiliationId, int teachingMaterialsId, int contentsId, string charaName)
        {
            string path = BackUpFile(affiliationId, teachingMaterialsId, contentsId);
            JObject backUp = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            backUp["CharaName"] = charaName;
            File.WriteAllText(path, backUp.ToString());
        }
    }
}
