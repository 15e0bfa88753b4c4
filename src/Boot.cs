using Project.Common;
using UnityEngine;

/// <summary>
/// Root of the Boot scene, the app's first scene: creates the app's singletons once, kept across scene loads,
/// then goes on to the title screen.
/// </summary>
public class Boot : MonoBehaviour
{
    private void Start()
    {
        if (PlayData.Instance == null)
        {
            GameObject singletons = new GameObject("AppSingletons");
            DontDestroyOnLoad(singletons);
            singletons.AddComponent<PlayData>();
            singletons.AddComponent<DataManager>();
            singletons.AddComponent<SoundManager>();
            singletons.AddComponent<WebApiManager>();
            singletons.AddComponent<Font_Ctr>();
        }

        // A logout ends back here: the next login is a login again, not a logout's re-login.
        PlayData.Instance.isLogOut = false;
        SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
    }
}
