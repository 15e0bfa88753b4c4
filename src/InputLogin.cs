/*
 * Builds a full-screen letterbox overlay under the canvas named "uGuiCanvas" and then shows
 * exactly one of two login input objects. `PlayData.Instance.isCreateGeneral` decides which: when
 * it is true the general input is shown, otherwise the plain login input.
 */
using UnityEngine;
using Project.Common;

public class InputLogin : MonoBehaviour
{
    [SerializeField] private GameObject _inputLogin = default;
    [SerializeField] private GameObject _inputLoginGeneral = default;


    void Start()
    {
        //座布団を生成
        CreateLetterBox();

        // Both calls read the same flag with opposite values, so one object is always shown and
        // the other hidden.
        _inputLogin.SetActive(!PlayData.Instance.isCreateGeneral);
        _inputLoginGeneral.SetActive(PlayData.Instance.isCreateGeneral);
    }

    //座布団を生成
    private void CreateLetterBox()
    {
        //Canvasを取得
        GameObject canvas = GameObject.Find("uGuiCanvas");

        //UIを作成
        GameObject letterbox = new GameObject();
        // Passing false keeps the zero local position and scale relative to the canvas rather than
        // keeping a world placement.
        letterbox.transform.SetParent(canvas.transform, false);
        letterbox.transform.localPosition = Vector3.zero;
        letterbox.name = "Filter";
        // The overlay's size comes from the CanvasScaler's reference resolution, so the canvas
        // must carry a CanvasScaler.
        letterbox.AddComponent<RectTransform>().sizeDelta = canvas.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution;

        //画像を作成
        GameObject letterboxImage = GameObject.Instantiate(DataManager.Instance.GetLeterBoxEnvision());
        letterboxImage.transform.SetParent(letterbox.transform, false);
        // Zero offsets put the image's edges exactly on its anchors.
        letterboxImage.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        letterboxImage.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        letterboxImage.name = "LetterBox";
    }
}
