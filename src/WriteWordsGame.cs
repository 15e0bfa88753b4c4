using System.IO;
using System.Linq;
using Project.Common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Root of the WriteWordsGame scene: a button for each letter that has sample strokes; a tap draws the letter's
/// strokes (DrawLine), in place of a letter still drawing. Back leads to the study home.
/// </summary>
public class WriteWordsGame : MonoBehaviour
{
    [SerializeField] private DrawLine _drawLine = default;
    [SerializeField] private Transform _letterListContent = default;
    [SerializeField] private Button _letterButtonPrefab = default;
    [SerializeField] private Button _backButton = default;
    private Coroutine _drawing;

    private void Start()
    {
        foreach (char letter in Directory.GetFiles(Path.Combine(Application.dataPath, "WriteWords"), "*.txt").Select(x => Path.GetFileNameWithoutExtension(x)[0]).OrderBy(x => x))
        {
            Button button = Instantiate(_letterButtonPrefab, _letterListContent);
            button.gameObject.SetActive(true);
            button.name = letter.ToString();
            button.GetComponentInChildren<Text>().text = letter.ToString();
            button.onClick.AddListener(() =>
            {
                if (_drawing != null) StopCoroutine(_drawing);
                _drawing = StartCoroutine(_drawLine.OnClickButton(letter));
            });
        }
        _backButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading));
    }
}
