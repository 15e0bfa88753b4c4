// Stand-in for the Live2D model renderer: a loaded character is a blank model object (with an AudioSource for
// its voice) that draws nothing, inside the object that shows its render texture (NAMERender, a RawImage), which
// the screens place; every motion asked for is recorded, and a motion lasts MotionSeconds of simulated time.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Project.Common
{
    public static class ModelManager
    {
        /// <summary>How long one motion plays, in simulated seconds.</summary>
        public const float MotionSeconds = 1.5f;

        /// <summary>Every motion asked for and played, oldest first, as (character, motion); the host and tests read it.</summary>
        public static List<(string charName, string motion)> Motions { get; } = new List<(string, string)>();

        private static readonly Dictionary<string, GameObject> s_models = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, string> s_motions = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> s_previousMotions = new Dictionary<string, string>();
        private static float s_motionEnd;

        /// <summary>Starts the renderer with no model loaded.</summary>
        public static void Init()
        {
            AllUnLoadLive2DModel();
            Motions.Clear();
            s_motionEnd = 0f;
        }

        /// <summary>Loads the character's model (a blank object named after it, with an AudioSource) and returns the
        /// object showing its render texture (NAMERender, a RawImage, holding the model); the loaded one when it is
        /// loaded already. The stand-in draws nothing, so the texture's name and flag are not used.</summary>
        public static GameObject LoadAndCreateTexture(string charName, string textureName = "", bool isRender = true)
        {
            if (string.IsNullOrEmpty(charName)) return null;
            GameObject model = GetLive2DObject(charName);
            if (model != null) return model.transform.parent.gameObject;
            var render = new GameObject(charName + "Render");
            render.AddComponent<UnityEngine.UI.RawImage>();
            model = new GameObject(charName);
            model.AddComponent<AudioSource>();
            model.transform.SetParent(render.transform, false);
            s_models[charName] = model;
            return render;
        }

        /// <summary>The character's model object; null when it is not loaded.</summary>
        public static GameObject GetLive2DObject(string charName)
        {
            Prune();
            return charName != null && s_models.TryGetValue(charName, out GameObject model) ? model : null;
        }

        /// <summary>The AudioSource the character speaks through; null when it is not loaded.</summary>
        public static AudioSource GetAudioSource(string charName)
        {
            GameObject model = GetLive2DObject(charName);
            return model == null ? null : model.GetComponent<AudioSource>();
        }

        /// <summary>The characters loaded, in load order.</summary>
        public static List<string> GetLoadedCharName()
        {
            Prune();
            return s_models.Keys.ToList();
        }

        /// <summary>Plays the motion on the character; false when the character is not loaded or no motion is named.</summary>
        public static bool ChangeAnimation(string charName, string motion = "")
        {
            if (GetLive2DObject(charName) == null || string.IsNullOrEmpty(motion)) return false;
            if (s_motions.TryGetValue(charName, out string current)) s_previousMotions[charName] = current;
            s_motions[charName] = motion;
            Motions.Add((charName, motion));
            s_motionEnd = Time.time + MotionSeconds;
            return true;
        }

        /// <summary>Plays again, on each character, the motion it had before its current one.</summary>
        public static void GetJustBeforeMotionAnime()
        {
            foreach (var previous in s_previousMotions.ToList())
            {
                ChangeAnimation(previous.Key, previous.Value);
            }
        }

        /// <summary>Waits until the last motion asked for has played (at most MotionSeconds).</summary>
        public static IEnumerator WaitAnimEnd()
        {
            float end = Mathf.Min(s_motionEnd, Time.time + MotionSeconds);
            while (Time.time < end) yield return null;
        }

        /// <summary>Destroys every model.</summary>
        public static void AllUnLoadLive2DModel()
        {
            foreach (GameObject model in s_models.Values)
            {
                if (model != null) Object.Destroy(model.transform.parent.gameObject);
            }
            s_models.Clear();
            s_motions.Clear();
            s_previousMotions.Clear();
        }

        /// <summary>Forgets the models whose objects went with their scene.</summary>
        private static void Prune()
        {
            foreach (string name in s_models.Where(m => m.Value == null).Select(m => m.Key).ToList())
            {
                s_models.Remove(name);
                s_motions.Remove(name);
                s_previousMotions.Remove(name);
            }
        }
    }
}
