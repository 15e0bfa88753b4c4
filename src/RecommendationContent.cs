/*
 * Fills a recommendation entry's icon, title and subtitle and adds a button listener that runs the
 * optional click action; repeated calls stack listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecommendationContent : MonoBehaviour
{
    [SerializeField] Image _icon;
    [SerializeField] Text _title;
    [SerializeField] Text _subTitle;
    [SerializeField] Button _btn;

    public void SetInfo(Sprite iconImg, string title, string subTitle, Action click)
    {
        _icon.sprite = iconImg;
        _title.text = title;
        _subTitle.text = subTitle;
        _btn.onClick.AddListener(() => click?.Invoke());
    }
}
