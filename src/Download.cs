using Project.Common;
using UnityEngine;

/// <summary>
/// Root of the Download scene, between choosing a unit and its study home: the unit's data ships with the app
/// (data/AssetBundles), so there is nothing to fetch and it goes on to the study home.
/// </summary>
public class Download : MonoBehaviour
{
    private void Start()
    {
        SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
    }
}
