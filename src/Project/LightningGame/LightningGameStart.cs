using Project.Common;
using UnityEngine;

namespace Project.LightningGame
{
    /// <summary>
    /// Root of the LightningGame scene: opens the game of the content chosen, the word cards (WORDLEARNING) or
    /// the vocabulary game (LIGHTNING). Each content case has its game prefab, Prefabs/UI/LightningGame/&lt;content case&gt;.
    /// </summary>
    public class LightningGameStart : MonoBehaviour
    {
        private void Start()
        {
            ResourceAccessor.GetPrefab("LightningGame/" + PlayData.Instance.PlayGameInfo.isOrgCase, transform);
        }
    }
}
