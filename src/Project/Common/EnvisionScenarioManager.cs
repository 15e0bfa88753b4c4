using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// A role-play scenario's characters: loading a scenario (ScenarioData as JSON, the text NAME of the bundle
    /// scenario/roleplay/NAME) loads the models of the characters that speak in it. IsSecondTrain marks a training
    /// asked a second time.
    /// </summary>
    public class EnvisionScenarioManager
    {
        public bool IsSecondTrain;

        public void LoadScenario(string scenarioName)
        {
            string bundleName = "scenario/" + DataManager.ScenarioType.RolePlay.ToString().ToLowerInvariant() + "/" + scenarioName;
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(bundleName);
            TextAsset text = bundle != null ? bundle.LoadAsset<TextAsset>(scenarioName) : null;
            if (text == null)
            {
                Debug.Log("シナリオが取得できませんでした：" + scenarioName);
                return;
            }
            ScenarioData scenario = JsonUtility.FromJson<ScenarioData>(text.text);
            foreach (ScenarioData.ScenarioDetails details in scenario.ScenarioList)
            {
                if (!string.IsNullOrEmpty(details.Name))
                {
                    ModelManager.LoadAndCreateTexture(details.Name);
                }
            }
        }
    }
}
