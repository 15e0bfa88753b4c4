/*
 * Builds a news popup: one row per notice, cloned from a template under a list container, while
 * the close button destroys the whole popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>The news popup: a row for each notice (title, date, text); closing removes the popup.</summary>
    public class Envision_NewsController : MonoBehaviour
    {
        [SerializeField] private Transform _newsListContent = default;
        [SerializeField] private GameObject _newsPrefab = default;
        [SerializeField] private Button _closeButton = default;

        private void Start()
        {
            _closeButton.onClick.AddListener(() => Destroy(gameObject));
        }

        /// <summary>
        /// Each call appends rows and keeps earlier ones. Each cloned row is set active, so the
        /// template may stay hidden. The template needs children named Title, Date and Body, each
        /// with a Text.
        /// </summary>
        public void SetInfo(List<News> newsList)
        {
            foreach (News news in newsList)
            {
                GameObject row = Instantiate(_newsPrefab, _newsListContent);
                row.SetActive(true);
                row.transform.Find("Title").GetComponent<Text>().text = news.newsTitle;
                row.transform.Find("Date").GetComponent<Text>().text = news.updateDate;
                row.transform.Find("Body").GetComponent<Text>().text = news.newsText;
            }
        }
    }
}
