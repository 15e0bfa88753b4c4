using System;
using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>
    /// A scenario as its JSON holds it: versions, name, whether it shows phonetic symbols ("1"), the player's
    /// character, the scenario's config (backgrounds, characters, positions, effects, sounds, images) and its rows,
    /// each a command with its fields separated by semicolons ("Char;EmmyTeacher;F01W01;In;Fade;Center;1").
    /// </summary>
    [Serializable]
    public class ScenarioDataForJson
    {
        public int Ver;
        public int SVer;
        public string Name = "";
        public string IPA = "0";
        public string Player = "";
        public ScenarioData.ScenarioConfig Config = new ScenarioData.ScenarioConfig();
        public List<string> ScenarioList = new List<string>();
    }
}
