using System;
using System.Collections.Generic;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The AI conversation's settings, from the app's data (Resources AITalk/…): the prompt that keeps the
    /// transcription in English, the words not to be said (English and Japanese), the lines said instead of a
    /// filtered reply, the key data the models' API keys are decrypted with, the models' parameters and the
    /// regions and models of the provider the CLAUDE type is served by; and the characters' ids.
    /// </summary>
    public partial class DataManager
    {
        private const string AITALK = "AITalk/";

        /// <summary>{"prompt": the transcription's prompt, "user_speech": [lines said instead when the prompt comes back]}.</summary>
        public TextAsset GetTranscriptionPrompt()
        {
            return Resources.Load<TextAsset>(AITALK + "TranscriptionPrompt");
        }

        /// <summary>{"forbidden_word": [English words not to be said]}.</summary>
        public TextAsset GetNGWord()
        {
            return Resources.Load<TextAsset>(AITALK + "NGWord");
        }

        /// <summary>{"prohibited_words": [Japanese words not to be said]}.</summary>
        public TextAsset GetJapaneseNGWord()
        {
            return Resources.Load<TextAsset>(AITALK + "JapaneseNGWord");
        }

        /// <summary>{"error_messages": [the partner's lines when a reply was filtered]}.</summary>
        public TextAsset GeAzureContentsFilter()
        {
            return Resources.Load<TextAsset>(AITALK + "ContentsFilter");
        }

        /// <summary>
        /// The key data the conversation model's API key is decrypted with: {"key", "iv"}, and for the CLAUDE type
        /// {"access_key": {"key", "iv"}, "secret_access_key": {"key", "iv"}}.
        /// </summary>
        public TextAsset GetChatGPTAESKey()
        {
            return Resources.Load<TextAsset>(AITALK + "AESKey");
        }

        /// <summary>The key data the feedback model's API key is decrypted with, in the same shape; the same data as the conversation's.</summary>
        public TextAsset GetTalkFeedbackAESKey()
        {
            return Resources.Load<TextAsset>(AITALK + "AESKey");
        }

        /// <summary>Lines "model,temperature,logit_bias" (1 uses the parameter, 0 leaves it out); a line with # is a comment.</summary>
        public TextAsset GetOpenAIParam()
        {
            return Resources.Load<TextAsset>(AITALK + "ModelParams");
        }

        /// <summary>{"anthropic_version", "max_tokens", "guardrail_id", "guardrail_version"} of the CLAUDE type's requests.</summary>
        public TextAsset GetClaudeSettings()
        {
            return Resources.Load<TextAsset>(AITALK + "ProviderSettings");
        }

        /// <summary>{"amazon_bedrock_claude": [{"region", "models": [{"prefix", "model_id"}]}]}: the CLAUDE type's regions and their models.</summary>
        public TextAsset GetBedrockClaude()
        {
            return Resources.Load<TextAsset>(AITALK + "ProviderRegions");
        }

        /// <summary>The characters' model names and their ids (PlayData.PlayCharName), the id as text.</summary>
        public Dictionary<string, string> GetLive2DDatas()
        {
            var datas = new Dictionary<string, string>();
            foreach (PlayData.PlayCharName chara in Enum.GetValues(typeof(PlayData.PlayCharName)))
            {
                datas[chara.ToString()] = ((int)chara).ToString();
            }
            return datas;
        }
    }
}
