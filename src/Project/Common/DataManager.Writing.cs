using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Project.Common
{
    /// <summary>The sample strokes of the letter-writing game.</summary>
    public partial class DataManager
    {
        private readonly Dictionary<char, GameObject> m_writeWordsSamples = new Dictionary<char, GameObject>();

        /// <summary>
        /// The sample of a letter (data/WriteWords/&lt;letter&gt;.txt): an object whose children are its strokes, each
        /// stroke's children its points in drawing order; null when the letter has none.
        /// </summary>
        public GameObject GetWriteWordsSampleAnimation(char word)
        {
            if (m_writeWordsSamples.TryGetValue(word, out GameObject sample))
            {
                return sample;
            }
            string path = Path.Combine(Application.dataPath, "WriteWords", word + ".txt");
            if (!File.Exists(path))
            {
                return null;
            }
            sample = new GameObject("WriteWordsSample_" + word);
            sample.transform.SetParent(transform, false);
            sample.SetActive(false);
            foreach (string line in File.ReadAllLines(path).Where(x => x.Trim().Length > 0 && !x.StartsWith("#")))
            {
                GameObject stroke = new GameObject("Stroke");
                stroke.transform.SetParent(sample.transform, false);
                foreach (string point in line.Split(' '))
                {
                    string[] xy = point.Split(',');
                    GameObject dot = new GameObject("Point");
                    dot.transform.SetParent(stroke.transform, false);
                    dot.transform.localPosition = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0f);
                }
            }
            m_writeWordsSamples[word] = sample;
            return sample;
        }
    }
}
