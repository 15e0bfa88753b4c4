using Project.VocabularyPictureGame;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// A card of the picture game: a button showing a word's picture. A tap on an enabled card tells the game
    /// which card it is (its place in the game's cards); the right and wrong marks show the answer.
    /// </summary>
    public class VocabularyPictureCarutaData : MonoBehaviour
    {
        /// <summary>The card's picture.</summary>
        public RawImage answerImage;
        /// <summary>The mark shown on the right card after an answer.</summary>
        [SerializeField] private GameObject _successMark;
        /// <summary>The mark shown on a tapped wrong card.</summary>
        [SerializeField] private GameObject _failedMark;

        public VocabularyPictureGameButtonController context;
        /// <summary>The word of the card, recorded as the answer given when it is tapped.</summary>
        public string questionText = "";
        /// <summary>The word's id.</summary>
        public int id;
        /// <summary>Whether a tap counts.</summary>
        public bool isEnable;

        /// <summary>Names the card by its place among its parent's cards (Card1, Card2, …) and listens to its taps.</summary>
        public void Init()
        {
            gameObject.name = "Card" + (transform.GetSiblingIndex() + 1);
            GetComponent<Button>().onClick.AddListener(TapEvent);
            Reset();
        }

        public void SetPosition(Vector2 position)
        {
            ((RectTransform)transform).anchoredPosition = position;
        }

        public void Success()
        {
            _successMark.SetActive(true);
        }

        public void Failed()
        {
            _failedMark.SetActive(true);
        }

        /// <summary>Takes the marks off.</summary>
        public void Reset()
        {
            _successMark.SetActive(false);
            _failedMark.SetActive(false);
        }

        private void TapEvent()
        {
            if (isEnable)
            {
                context.carutaTap(context.isCarutas.IndexOf(this));
            }
        }
    }
}
