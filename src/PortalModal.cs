using Project.Common;
using UnityEngine;

/// <summary>
/// Root of the PortalModal scene: opens the start popup of the lesson content chosen on the study home or the
/// result screen. Each content case has its popup prefab, Prefabs/UI/PortalModal/&lt;content case&gt;.
/// </summary>
public class PortalModal : MonoBehaviour
{
    private void Start()
    {
        ResourceAccessor.GetPrefab("PortalModal/" + PlayData.Instance.PlayGameInfo.isOrgCase, transform);
    }
}
