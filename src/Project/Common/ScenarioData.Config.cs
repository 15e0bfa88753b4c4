using System;
using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>What the conversation screens read of a scenario besides its lines: its versions, the player's character, its config, and the commands its rows give.</summary>
    public partial class ScenarioData
    {
        /// <summary>The commands of a scenario's rows.</summary>
        public enum Command
        {
            Start,
            BackGround,
            Image,
            Intro,
            Char,
            Sentence,
            RandomSentence,
            Label,
            Switch,
            GoTo,
            Effect,
            Help,
            HelpSentence,
            End,
        }

        public int Version;
        public int ScenarioVersion;
        /// <summary>Whether the scenario's lines show their phonetic symbols.</summary>
        public bool IPA;
        public string Player = "";
        public ScenarioConfig Config = new ScenarioConfig();

        /// <summary>A named file of the scenario (a background's or an image's picture, a sound).</summary>
        [Serializable]
        public class NamedFile
        {
            public string Name = "";
            public string FileName = "";
        }

        /// <summary>The scenario's backgrounds, characters, particles, effects, positions, sounds and images.</summary>
        [Serializable]
        public class ScenarioConfig
        {
            public List<NamedFile> BackGrounds = new List<NamedFile>();
            public List<string> Characters = new List<string>();
            public List<string> Particles = new List<string>();
            public List<string> Effects = new List<string>();
            public List<Position> Positions = new List<Position>();
            public List<NamedFile> Sounds = new List<NamedFile>();
            public List<NamedFile> Images = new List<NamedFile>();
        }
    }
}
