using UnityEngine;

public class AndroidVersion
{
    public static int GetVersionCode()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        // AndroidJNIからバージョン情報を取得
        using (AndroidJavaClass unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject currentActivity = unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager"))
        using (AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", Application.identifier, 0))
        {
            return packageInfo.Get<int>("versionCode");
        }
#else
        return 0;
#endif

    }
}
