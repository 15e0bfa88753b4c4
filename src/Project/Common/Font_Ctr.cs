using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The font settings of each screen's text: a screen (FNSC_*) and a place on it (LOC_*) give the size; the
    /// app's font (FOT-UDKakugo) is used throughout. Boot creates it once; it is kept across scene loads.
    /// </summary>
    public class Font_Ctr : MonoBehaviour
    {
        public static Font_Ctr Instance { get; private set; }

        public enum FontType
        {
            /// <summary>The size the screen and place give.</summary>
            AUTO,
        }

        public const int FNSC_TRANSLATION_WORDS = 1;
        public const int FNSC_TRANSLATION_SENTENS = 2;
        public const int FNSC_READING = 3;
        public const int FNSC_PICTURE = 4;
        public const int FNSC_NUMBER = 5;
        public const int FNSC_PRONUNCIATION = 6;
        public const int FNSC_TOEIC_QUIZ_1 = 7;
        public const int FNSC_TOEIC_QUIZ_2 = 8;
        public const int FNSC_ROLE_PLAYING = 9;
        public const int FNSC_INTERVIEW = 10;
        public const int FNSC_INTRODUCTION = 11;
        public const int FNSC_LIGHTNING_GAME = 12;

        public const int LOC_TITLE = 1;
        public const int LOC_UP_WINDOW_JPN = 2;
        public const int LOC_UP_WINDOW_ENG = 3;
        public const int LOC_UP_WINDOW_NAME = 4;
        public const int LOC_DOWN_MESSAGE = 5;
        public const int LOC_TOUCH_TEXT = 6;
        public const int LOC_TALK_LOG_NAME = 7;
        public const int LOC_TALK_LOG_TEXT_ALL = 8;
        public const int LOC_TALK_LOG_TEXT_EN = 9;
        public const int LOC_TALK_LOG_TEXT_JP = 10;
        public const int LOC_TALK_LOG_PLAYER_TEXT_EN = 11;
        public const int LOC_TALK_LOG_PLAYER_TEXT_JP = 12;
        public const int LOC_TALK_LOG_MONOLOGUE_TEXT = 13;

        /// <summary>The size of each place; the reading screen's long sentences are a step smaller.</summary>
        private static readonly Dictionary<int, int> m_locationSizes = new Dictionary<int, int>
        {
            { LOC_TITLE, 40 }, { LOC_UP_WINDOW_JPN, 32 }, { LOC_UP_WINDOW_ENG, 36 }, { LOC_UP_WINDOW_NAME, 28 },
            { LOC_DOWN_MESSAGE, 28 }, { LOC_TOUCH_TEXT, 44 }, { LOC_TALK_LOG_NAME, 24 }, { LOC_TALK_LOG_TEXT_ALL, 26 },
            { LOC_TALK_LOG_TEXT_EN, 26 }, { LOC_TALK_LOG_TEXT_JP, 24 }, { LOC_TALK_LOG_PLAYER_TEXT_EN, 26 },
            { LOC_TALK_LOG_PLAYER_TEXT_JP, 24 }, { LOC_TALK_LOG_MONOLOGUE_TEXT, 24 },
        };

        private Font m_font;

        private void Awake()
        {
            Instance = this;
            m_font = Resources.Load<Font>("Font/FOT-UDKakugo/FOT-UDKakugo_SmallPr6-R");
        }

        /// <summary>Sets the text's font and its size for that screen and place.</summary>
        public void SetFontParam(Text text, int screenId, int locationId, FontType fontType = FontType.AUTO)
        {
            text.font = m_font;
            int size = m_locationSizes.TryGetValue(locationId, out int s) ? s : 28;
            text.fontSize = screenId == FNSC_READING ? size - 4 : size;
        }
    }
}
