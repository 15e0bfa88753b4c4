using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>A unit's row under an opened teaching material.</summary>
    public class Envision_TeachingMaterialUnitContentController : MonoBehaviour
    {
        [SerializeField] private Text _unitTitleText = default;
        [SerializeField] private Button _button = default;
        [SerializeField] private GameObject _separator = default;

        public void SetData(string unitTitle, UnityAction onClick)
        {
            _unitTitleText.text = unitTitle;
            _button.onClick.AddListener(onClick);
        }

        /// <summary>The last row has no separator below it.</summary>
        public void SetEndContent()
        {
            _separator.SetActive(false);
        }
    }
}
