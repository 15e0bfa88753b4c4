/*
 * Debug result window for a mini game: on Start it reads every Statistics entry in PlayData and
 * adds one text block per question, with its miss count, its time, its time plus 10 per miss, and
 * its score, then a summary block. Each block is a new Text under the scroll list's content.
 * Afterwards every child Text, inactive ones included, gets an Outline in its own colour. Retry
 * reloads the Result scene and Close destroys this object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Project.Common;

public class DebugMiniGameResult : MonoBehaviour
{
	[SerializeField]
    Button m_retryButton;

    [SerializeField]
    Button m_closeButton;

    [SerializeField]
    ScrollRect m_statisticsList;

    // Start is called before the first frame update
    void Start()
    {
        m_retryButton.onClick.AddListener(RetryButton_OnClick);
        m_closeButton.onClick.AddListener(CloseButton_OnClick);

        // The whole report is skipped when the list is empty, which also keeps the averages below
        // from dividing by zero.
        if(PlayData.Instance.statisticsList.Count > 0)
		{
			int no = 1;
			int missTotalCount = 0;
			float answerTotalTime = 0f;
			float totalScore = 0f;

            string str;
            float bonus = 10f;

			foreach (Statistics statistics in PlayData.Instance.statisticsList)
			{
                str = "";

				str += "-------------- " + no.ToString() + "問目 --------------\n";

				str += "問題文: " + statistics.question + "\n";

				str += "不正解数: " + statistics.missCount.ToString() + "\n";

				// The bracketed value adds the penalty: 12 seconds with 2 misses shows 12 (32).
				str += "掛かった時間: " + statistics.answerTime.ToString() + "  (" + ((float)statistics.answerTime + ((float)statistics.missCount * bonus)) .ToString() + ")\n";

				str += "スコア:" + statistics.score.ToString();
				// A score of 0 is labelled as a timeout.
				if(statistics.score == 0)
				{
					str += " (時間切れ)";
				}
				str += "\n";

                no++;
				missTotalCount += statistics.missCount;
				answerTotalTime += (float)statistics.answerTime;
				// totalScore sums the penalised times, not the score field.
				totalScore += (float)statistics.answerTime + ((float)statistics.missCount * bonus);

                AddText(str);
			}

			str = "--------------------------------------\n";

			// The correct count shown is the entry count minus one.
			str += "正解数: " + (PlayData.Instance.statisticsList.Count - 1).ToString() + "\n";

			str += "不正解合計: " + missTotalCount.ToString() + "\n";

			// Both averages divide by the full entry count; times totalling 30 (50) over 5 entries
			// show 6 (10).
			str += "1問当たりの平均時間: " + (answerTotalTime / PlayData.Instance.statisticsList.Count).ToString() + "  (" + (totalScore / PlayData.Instance.statisticsList.Count).ToString() + ")\n";

			str += "※()内は不正解数 x " + bonus.ToString() + "を加算して計算した値\n";

            AddText(str);

			Debug.Log(answerTotalTime);
			Debug.Log(totalScore);
		}
    
        Text[] texts = transform.GetComponentsInChildren<Text>(true);
        foreach (Text text in texts)
        {
            Outline outline = text.gameObject.AddComponent<Outline>();
            outline.effectColor = text.color;
            outline.effectDistance = new Vector2(0.5f,-0.5f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }



    public void RetryButton_OnClick()
	{
        SceneChanger.LoadScene(SceneChanger.Scene.Result, SceneChanger.TransType.Base);
    }

    public void CloseButton_OnClick()
	{
        Destroy(this.gameObject);
    }

    void AddText(string message)
	{
        GameObject go = new GameObject();
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(663, 260f);

        Text text = go.AddComponent<Text>();
        text.transform.SetParent(m_statisticsList.content, false);
        text.color = new Color(255f, 255f, 255f, 1f);
        text.font = Resources.Load<Font>("Font/FOT-UDKakugo/FOT-UDKakugo_SmallPr6-R");
        text.fontSize = 25;
        text.lineSpacing = 0.90f;
        text.text = message;
    }
}
