using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Project.Common.Interface;

/// <summary>
/// 問題文を読み上げるボタン機能
/// </summary>
public class SoundButtonScript : MonoBehaviour
{
    [SerializeField]
    private List<Texture> Textures;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// UnityActionの設定
    /// </summary>
    /// <param name="call"></param>
    public void AddClickEvent(UnityEngine.Events.UnityAction call)
    {
        transform.GetComponent<Button>().onClick.AddListener(call);
    }

    public void SetEnable(bool enable)
    {
        transform.GetComponent<Button>().enabled = enable;
        RawImage image = transform.GetComponent<RawImage>();
        // Textures are indexed by SoundButtonState, so the list order must match its Enabled and
        // Disabled values.
        image.texture = enable ? Textures[(int)SoundButtonState.Enabled] : Textures[(int)SoundButtonState.Disabled];
    }
}
