using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>A camera's button in the camera picker: its picture, its number, and whether it is the one in use.</summary>
    public class CameraChangeButton : MonoBehaviour
    {
        [SerializeField] private Image _image = default;
        [SerializeField] private Text _nameText = default;
        [SerializeField] private Text _numberText = default;

        private Sprite _sprite;
        private Sprite _selectSprite;

        public void SetSprite(Sprite sprite, Sprite selectSprite, string deviceName)
        {
            _sprite = sprite;
            _selectSprite = selectSprite;
            _nameText.text = deviceName;
        }

        public void ChangeSelect(bool isSelect)
        {
            _image.sprite = isSelect ? _selectSprite : _sprite;
        }

        /// <summary>Numbers the camera from 1.</summary>
        public void SetText(int index)
        {
            _numberText.text = (index + 1).ToString();
        }
    }
}
