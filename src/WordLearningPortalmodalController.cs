/*
 * Sets up the word-learning start popup. It shows the question count and sets the subtitle, routes
 * OK and Cancel through `DataRepair`, and chooses which of the LPT modes 1–3 to offer from the
 * organization lesson contents that match the current small item. The first mode offered becomes
 * the default in `PlayData`. Toggles then switch the mode, highlight and text colours. OK posts a
 * lesson start and loads the Lightning game on success; a failure or Cancel returns to StudyHome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Project.Common;
using Project.LightningGame;

/// <summary>
/// 単語学習のタイムアタック周りを制御するスクリプト; 
/// </summary>
public class WordLearningPortalmodalController : Envision_PopupController
{
	[SerializeField] private Text m_questionNumText;

	private bool isPush = false;

	/// <summary>
	/// LPTのテキスト格納用の配列
	/// </summary>
	[SerializeField] private Text[] m_explanationText = new Text[3];

	/// <summary>
	/// LPTのトグル格納用の配列
	/// </summary>
	[SerializeField] private Toggle[] m_modeToggle;

	/// <summary>
	/// Toggle格納用の配列
	/// </summary>
	[SerializeField] private Image[] m_toggleHit;
	/// <summary>
	/// Toggle格納用の配列
	/// </summary>
	[SerializeField] private Image[] m_toggleHighLight;

	/// <summary>
	/// Holds the mode numbers offered for this item, in the order the lesson contents list them.
	/// Index 0 becomes the default mode.
	/// </summary>
	private List<int> activeLptModes = new List<int>();

	/// <summary>
	/// アクティブテキスト色
	/// </summary>
	private Color m_activeColor = new Color(27f / 255f, 27f / 255f, 27f / 255f);

	/// <summary>
	/// 非アクティブテキスト色
	/// </summary> 
	private Color m_invalidColor = new Color(110f / 255f, 110f / 255f, 110f / 255f);
	/// <summary>
	/// This value and the next are passed to `AdjustmentUi` only when the silent-mode notice is
	/// left visible.
	/// </summary>
	private float m_panelSizeDeltaY = 1092f;
	private float m_silentUiPosY = -290f;

	// This the Sigle-Way API session between WebAPI and Unity
	private Project.StudyHome.LessonApiData isLessonApiData;
	
	/// <summary>
	/// Panel用のRecttransform
	/// </summary>
	[SerializeField] RectTransform m_panelRectTransform;

	void Start()
	{
		base.Start();
		// 消音モードの注意喚起：非表示にされていなければ、パネルを広げて表示する
		var silentModeHeads = GetComponentInChildren<SilentModeHeadsController>(true);
		// `CheckVisibility` runs first because it can change the notice's active state, which the
		// next line reads.
		silentModeHeads.CheckVisibility();
		if (silentModeHeads.gameObject.activeSelf) silentModeHeads.AdjustmentUi(m_panelRectTransform, m_panelSizeDeltaY, m_silentUiPosY);

		// Setup APIController
		this.isLessonApiData = this.gameObject.AddComponent<Project.StudyHome.LessonApiData>();


		LightningDataManager lightningDataManager = transform.gameObject.AddComponent<LightningDataManager>();
		// The question count is written only when `Init` returns true. Otherwise the text keeps
		// its prefab value.
		bool isCheckDataManager = lightningDataManager.Init();
		if (isCheckDataManager == true)
		{
			int isQuestionNum = lightningDataManager.isQuestions.Count;
			m_questionNumText.text = string.Format("全{0}問", isQuestionNum);
		}

		m_subTitleText.text = PlayData.Instance.PlayGameInfo.smallItem.smallItemName;

		// Of the positional arguments, the fourth callback starts `OKAction` as a coroutine and
		// the fifth calls `CancelAction`.
		DataRepair
			(
			null
			, null
			, null
			, () =>
			{
				StartCoroutine(OKAction());
			}
			, () =>
			{
				CancelAction();
			}
			, null
			, null,
			false,
			false
			);

		//コールバックにリスナー追加
		foreach (Toggle toggle in m_modeToggle)
		{
			// Each toggle reports its new `isOn`. Turning one off also calls `SetLPTMode` with
			// false, which it ignores.
			toggle.onValueChanged.AddListener(SetLPTMode);
		}

		for (int i = 0; i < m_toggleHit.Length; i++)
		{
			// The negative padding enlarges each clickable area beyond its image, by 574 on the
			// right side.
			m_toggleHit[i].raycastPadding = new Vector4(-16f, -48f, -574f, -20f);
		}

		int smid = PlayData.Instance.PlayGameInfo.smallItem.id;
		// Starts as all three modes. The loop below removes every offered mode, leaving only the
		// ones to hide.
		int[] lptModes = { 1, 2, 3 };
		activeLptModes.Clear();

		// For WORDLEARNING courses, only contents with `contentCase` 722 count. Other course types
		// match on `contentID` alone.
		var lessonMode =
			PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING ?
			PlayData.Instance
				.isOrganizationLessonLists
				.contens
				.Where(x => x.contentCase == 722)
				.Where(x => x.contentID == smid)
				.ToArray() :
			PlayData.Instance
				.isOrganizationLessonLists
				.contens
				.Where(x => x.contentID == smid)
				.ToArray();

		foreach (var data in lessonMode)
		{
			// Example: contents with `lpt` 1 and 3 leave `lptModes` = {2} and `activeLptModes` =
			// [1, 3]. A repeated `lpt` is added twice.
			lptModes = lptModes.Where(x => x != data.lpt).ToArray();
			activeLptModes.Add(data.lpt);
		}

		// With one mode, the whole toggle group (the first toggle's grandparent) is hidden and the
		// body text stays. With more than one, the body text is hidden along with each unoffered
		// toggle's parent; with [1, 3], toggle index 1 is hidden.
		if (activeLptModes.Count() == 1)
		{
			m_modeToggle[0].transform.parent.parent.gameObject.SetActive(false);

		}
		else
		{
			m_bodyText.gameObject.SetActive(false);

			foreach (var i in lptModes)
			{
				m_modeToggle[i - 1].transform.parent.gameObject.SetActive(false);
			} ;
		}

		// This needs at least one matching content. With none, indexing [0] throws.
		PlayData.Instance.PlayGameInfo.bkLptMode = activeLptModes[0];
		PlayData.Instance.LPTMode = (PlayData.LPT)activeLptModes[0];
		// The body text is still active only in the single-mode case, so only that case gets a
		// description.
		if (m_bodyText.IsActive()) ChangeDescription();
	}



	private IEnumerator OKAction()
	{
		// One shared flag guards both OK and Cancel, so only the first tap starts a scene change;
		// a failed start clears the flag before taking the cancel path, so that path still
		// changes scene.
		if (isPush) yield break;
		isPush = true;
		// The course ID is the integer value of the `isOrgCase` enum.
		var courseID = (int)PlayData.Instance.PlayGameInfo.isOrgCase;
		var contentID = PlayData.Instance.PlayGameInfo.smallItem.id;

		yield return isLessonApiData.LessonStart(courseID, contentID, true); // post request for API
		// A null response after the request counts as a failed start.
		if (isLessonApiData.isOrganizationStartResponse != null)
		{
			PlayData.Instance.SelectedMiniGameType = PlayData.MiniGameType.Lightning;
			SceneChanger.LoadScene(SceneChanger.Scene.LightningGame, SceneChanger.TransType.Loading);
		}
		else
		{
			isPush = false;
			CancelAction();
		}
	}

	
	private void SetLPTMode(bool isActive)
	{
		// Toggles are checked in order 0, 1, then any other case, which sets mode 3. Each branch
		// highlights its own index and dims the other two, and a highlight is touched only when
		// its state differs.
		if (isActive)
		{
			if (m_modeToggle[0].isOn && activeLptModes.Contains(1))
			{
				PlayData.Instance.PlayGameInfo.bkLptMode = 1;
				PlayData.Instance.LPTMode = PlayData.LPT.Learn;


				if (m_toggleHighLight[0].gameObject.activeInHierarchy != true)
				{
					m_toggleHighLight[0].gameObject.SetActive(true);
					m_explanationText[0].color = m_activeColor;
				}
				if (m_toggleHighLight[1].gameObject.activeInHierarchy == true)
				{
					m_toggleHighLight[1].gameObject.SetActive(false);
					m_explanationText[1].color = m_invalidColor;
				}
				if (m_toggleHighLight[2].gameObject.activeInHierarchy == true)
				{
					m_toggleHighLight[2].gameObject.SetActive(false);
					m_explanationText[2].color = m_invalidColor;
				}
			}
			else if (m_modeToggle[1].isOn && activeLptModes.Contains(2))
			{
				PlayData.Instance.PlayGameInfo.bkLptMode = 2;
				PlayData.Instance.LPTMode = PlayData.LPT.Practice;
				if (m_toggleHighLight[0].gameObject.activeInHierarchy == true)
				{
					m_toggleHighLight[0].gameObject.SetActive(false);
					m_explanationText[0].color = m_invalidColor;
				}
				if (m_toggleHighLight[1].gameObject.activeInHierarchy != true)
				{
					m_toggleHighLight[1].gameObject.SetActive(true);
					m_explanationText[1].color = m_activeColor;
				}
				if (m_toggleHighLight[2].gameObject.activeInHierarchy == true)
				{
					m_toggleHighLight[2].gameObject.SetActive(false);
					m_explanationText[2].color = m_invalidColor;
				}
			}
			else
			{
				PlayData.Instance.PlayGameInfo.bkLptMode = 3;
				PlayData.Instance.LPTMode = PlayData.LPT.Try;
				if (m_toggleHighLight[0].gameObject.activeInHierarchy == true)
				{
					m_toggleHighLight[0].gameObject.SetActive(false);
					m_explanationText[0].color = m_invalidColor;
				}
				if (m_toggleHighLight[1].gameObject.activeInHierarchy == true)
				{
					m_toggleHighLight[1].gameObject.SetActive(false);
					m_explanationText[1].color = m_invalidColor;
				}
				if (m_toggleHighLight[2].gameObject.activeInHierarchy != true)
				{
					m_toggleHighLight[2].gameObject.SetActive(true);
					m_explanationText[2].color = m_activeColor;
				}
			}
		}
	}

	private void CancelAction()
	{
		if (isPush) return;
		isPush = true;

		// These `PlayData` values are set before loading StudyHome, so they are in place when that
		// scene starts.
		PlayData.Instance.isPageTop = PlayData.Category.Non;
		PlayData.Instance.isPageTopORG = true;

		SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
	}

	private void ChangeDescription()
	{
		switch (PlayData.Instance.LPTMode)
		{
			case PlayData.LPT.Learn:
				m_bodyText.text = "単語と意味を見て、知っているか確認しましょう";
				break;
			case PlayData.LPT.Practice:
				m_bodyText.text = "問題の答えを思い出し、答え合わせをしましょう";
				break;
			case PlayData.LPT.Try:
				m_bodyText.text = "出てきた単語から瞬間的に正解を選びましょう";
				break;
			// For any other mode the body text is left unchanged.
			default:
				break;
		}
	}
}
