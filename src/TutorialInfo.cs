/*
 * Defines an asset, creatable from the Unity Create menu, that holds a list of tutorial entries,
 * each with a title, slide contents and page sprites.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "tutorialAsset", menuName = "ScriptableObjects/CreateTutorialImageAsset")]
public class CreateTutorialImageAsset : ScriptableObject
{
    public List<TutorialInfo> TutorialInfoList = new List<TutorialInfo>();
}

[System.Serializable]
public class TutorialInfo
{
    public string title = "ログインに関するガイド";
    public Envision_TutorialPopup.SlideContents slideContents;
    public Sprite[] pageSprites;
}
