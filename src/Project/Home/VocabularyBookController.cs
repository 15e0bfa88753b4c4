/*
 * Shows the vocabulary book by pouring every word list held by VocabularyManager into a recycling
 * scroll view in batches of at most 5000 entries, one batch per frame. Update switches on the
 * Status value to run each batch. isStatusCount indexes the current list (0 to 26, A to Z then
 * Otherwise) and isCount the position in it. UpdateLoad, AlphabetVocabulary and SerachVocabulary
 * set both cursors and add the first batch, and Update continues from there. Init walks all 27
 * lists and then sets isReady, One finishes a single chosen letter, and StartsWith keeps adding
 * prefix matches for a search. The exit handler, registered as the page's fade-out action, plays
 * the out animation and closes any open reading rows.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ToolSystem.Gfx;
using Project.Common;
using Project.StudyHome;

namespace Project.Home
{
	/// <summary>
	/// Vocabularyの処理管理
	/// </summary>
	public class VocabularyBookController : PrefabObjectBase
	{
		[SerializeField]
		public LayoutUGUIButton							m_jumpButton;				//ジャンプボタン
		[SerializeField]
		public InputField								m_serachInputField;			//サーチ
		[SerializeField]
		public GameObject								m_nodePrefab;				//リード時のプレハブ
		[SerializeField]
		public UguiInfoComponent						m_scrollArea;				//全体スクロールレイヤー
		[SerializeField]
		public ScrollRectEx								m_scrollRect;				//スクロールレイヤー
		[SerializeField]
		public GameObject[]								m_inputMasks;				//InputMask

		public ReuseScrollRect							isReuseScrollRect;			//リード時
		private LayoutUGUIRuntime						m_runtime;					//部品一覧
		private HomeManager								m_homeManager;				//ホーム管理者
		private VocabularyData.AlphabetData				m_choiceAlphabet;			//選ばれているやつ
		private Status									isStatus;
		private int										isStatusCount;
		private int										isCount;
		private string									isSearchWord;				//アルファベットのターン中のサーチワード

		private void Start()
		{
			// In organization mode HomeManager is not looked up, so m_homeManager stays null and
			// is only used in the non-organization branch below.
			if(!PlayData.Instance.isOrganization)
			{
				//ホーム管理者
				m_homeManager = HomeManager.Instance();
			}

			//部品一覧
			m_runtime = GetComponent<LayoutUGUIRuntime>();

			//UI側からaudiosouceにアクセスするため作成
			this.gameObject.AddComponent<AudioSource>();
			
			//右上ジャンプボタン
			m_jumpButton.onClick.AddListener(JumpButton_OnClick);

			//WORD入力したら
			m_serachInputField.onEndEdit.AddListener(SerachInputField_OnEndEdit);


			//keyboard問題・
			m_serachInputField.gameObject.AddComponent<InputFieldSurrogate>();

			if(PlayData.Instance.isOrganization)
			{
				StudyHomeController.Instance().SetFadeOutAction(ExitVocabularyBook);
			}else
			{
				//このページが終わる際のアクションを差し替え
				m_homeManager.SetFadeOutAction(ExitVocabularyBook);
			}

			//入場アクション
			EntryVocabularyBook();

			//中がスクロールするように
			m_scrollArea.View.StartAnimGoStop("st_wait_k01");

			//横は要らない
			m_scrollRect.horizontal = false;

			//縦も要らない
			m_scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;


			RectTransform contentsRect = m_scrollRect.content.gameObject.GetComponent<RectTransform>();
			contentsRect.anchoredPosition = new Vector2(-10.0f,contentsRect.anchoredPosition.y);

			// Rows are built from m_nodePrefab; every loader below queues entries with
			// AddItemDataOnly and then calls AddItemUpData once per batch.
			isReuseScrollRect = this.gameObject.AddComponent<ReuseScrollRect>();
			isReuseScrollRect.SetScrollRect(m_scrollRect, m_nodePrefab, ReuseScrollRect.Direction.Vertical);

			//重い・・・
			isReuseScrollRect.isScrollRectEx.SetManualInertia();

			StartCoroutine(UpdateLoad());
		}

		/// <summary>
		/// 入場
		/// </summary>
		private void EntryVocabularyBook()
		{
			AbsoluteLayout root = m_runtime.Layout.Root;
			for (int i = 0; i < root.viewCount; ++i)
			{
				ViewBase child = root[i];
				//アブソーー
				if (child is AbsoluteLayout)
				{
					child.StartAnimGoStop("st_wait_k01","st_stop");
				}
			}
		}

		/// <summary>
		/// 退場
		/// </summary>
		private void ExitVocabularyBook()
		{
			//音声停止
			VoiceText.EndVoiceTextFile();

			//読みリストが残ってたら閉じる
			for (int i = 0; i <= (int)VocabularyData.AlphabetData.Otherwise; i++)
			{
				// Reads the static isDatas directly, so resetting NormalOn rows to NormalOff
				// changes the data shared by every user of VocabularyManager.
				var node = VocabularyManager.isDatas[(VocabularyData.AlphabetData)i];
				for (int a = 0; a < node.Count; a++)
				{
					if(node[a].isStatus == VocabularyNodeNodeData.Status.NormalOn)
					{
						node[a].isStatus = VocabularyNodeNodeData.Status.NormalOff;
					}
				}
			}

			AbsoluteLayout root = m_runtime.Layout.Root;
			for (int i = 0; i < root.viewCount; ++i)
			{
				ViewBase child = root[i];
				//アブソーー
				if (child is AbsoluteLayout)
				{
					child.StartAnimGoStop("go_out","st_out");
				}
			}
		}

		private IEnumerator UpdateLoad()
		{
			while (!m_runtime.IsReady)
			{
				yield return null;
			}

			var datas = VocabularyManager.Instance.GetData()[VocabularyData.AlphabetData.A];
			isCount = 0;
			isStatusCount = 0;
			for (int i = 0; i < datas.Count; i++)
			{
				isReuseScrollRect.AddItemDataOnly(datas[i]);

				isCount++;
				if(isCount >= 5000)
				{
					break;
				}
			}
			// If list A held more than 5000 entries, the cursor stays on A at 5000 and Init
			// resumes from there; otherwise it moves on to B at position 0.
			if( isCount >= datas.Count)
			{
				isStatusCount++;
				isCount = 0;
			}
			isReuseScrollRect.AddItemUpData();
			System.GC.Collect();

			//表示
			m_scrollArea.View.StartAnimGoStop("go_in","st_in");
			//順次表示処理
			isStatus = Status.Init;
		}

		void Update()
		{
			switch (isStatus)
			{
			case Status.Init:
				// The bound of 27 covers indexes 0 to 26, which are the letters A to Z and
				// Otherwise, so the Non value is never read.
				if(isStatusCount < 27)
				{
					var datas = VocabularyManager.Instance.GetData()[(VocabularyData.AlphabetData)isStatusCount];
					// Each frame adds at most 5000 entries; for example, a list of 12000 takes
					// three frames, ending at 5000, 10000 and 12000, before moving to the next
					// list.
					int limit = isCount + 5000;
					
					for (int i = isCount; i < datas.Count; i++)
					{
						// Every list starts with its letter label, so a count of 1 means the
						// letter has no words and its label is not shown; the cursor still
						// advances past it.
						if(datas.Count > 1)
						{
							isReuseScrollRect.AddItemDataOnly(datas[i]);
						}

						isCount++;
						if(isCount >= limit)
						{
							break;
						}
					}

					isReuseScrollRect.AddItemUpData();
					if( isCount >= datas.Count)
					{
						isStatusCount++;
						isCount = 0;
					}
					System.GC.Collect();
				}else
				{
					isStatus = Status.Non;
					isReady = true;
				}
				break;
			case Status.One:
				// Search input is locked while a large letter is still filling and is unlocked
				// when that letter completes.
				m_serachInputField.interactable = false;
				if(isStatusCount < 27)
				{
					//物を集める
					var datas = VocabularyManager.Instance.GetData()[(VocabularyData.AlphabetData)isStatusCount];
					//当初の上限
					int limit = isCount + 5000;
					for (int i = isCount; i < datas.Count; i++)
					{
						isReuseScrollRect.AddItemDataOnly(datas[i]);

						isCount++;
						if(isCount >= limit)
						{
							break;
						}
					}
					isReuseScrollRect.AddItemUpData();
					// Unlike Init, One never moves on to the next list; finishing the chosen
					// letter returns to Non.
					if( isCount >= datas.Count)
					{
						isStatus = Status.Non;
						m_serachInputField.interactable = true;
					}
					System.GC.Collect();
				}else
				{
					isStatus = Status.Non;
					m_serachInputField.interactable = true;
				}
				break;
			case Status.StartsWith:
				m_serachInputField.interactable = false;
				if(isStatusCount < 27)
				{
					//物を集める
					var datas = VocabularyManager.Instance.GetData()[(VocabularyData.AlphabetData)isStatusCount];
					//当初の上限
					int limit = isCount + 5000;
					//すべてに対して
					for (int i = isCount; i < datas.Count; i++)
					{
						// Index 0 is the letter label, which SerachVocabulary already inserted on
						// the first hit, so it is skipped here; matching ignores case, so "AP"
						// matches "apple".
						if(i != 0 && datas[i].isEn.StartsWith(  isSearchWord, System.StringComparison.OrdinalIgnoreCase))
						{
							isReuseScrollRect.AddItemDataOnly(datas[i]);
						}

						isCount++;
						if(isCount >= limit)
						{
							break;
						}
					}
					isReuseScrollRect.AddItemUpData();
					if( isCount >= datas.Count)
					{
						// After the searched letter's list is finished, the scan moves through the
						// remaining lists up to Otherwise before search input is unlocked.
						isStatusCount++;
						isCount = 0;
					}
					System.GC.Collect();
				}else
				{
					isStatus = Status.Non;
					m_serachInputField.interactable = true;
				}
				break;
			case Status.Non:
				break;
			default:
				isStatus = Status.Non;
				m_serachInputField.interactable = true;
				break;
			}
		}


		/// <summary>
		/// そのアルファベット選択時
		/// </summary>
		private IEnumerator AlphabetVocabulary(VocabularyData.AlphabetData alphabet)
		{
			//スクロールエリアスライドアウト
			m_scrollArea.View.StartAnimGoStop("go_out","st_out");

			//終わるまで待つ
			while(m_scrollArea.View.IsPlaying())
			{
				yield return null;
			}

			//機能を有効に・・・
			isReuseScrollRect.ClearItemData();

			// The chosen letter's enum value is its list index, so D gives 3.
			isStatusCount = (int)alphabet;

			var datas = VocabularyManager.Instance.GetData()[(VocabularyData.AlphabetData)isStatusCount];
			isCount = 0;
			for (int i = 0; i < datas.Count; i++)
			{
				isReuseScrollRect.AddItemDataOnly(datas[i]);

				isCount++;
				if(isCount >= 5000)
				{
					break;
				}
			}
			// Only a letter with more than 5000 entries switches to One, so that Update adds the
			// rest.
			if( isCount < datas.Count)
			{
				isStatus = Status.One;
			}
			isReuseScrollRect.AddItemUpData();

			// In a vertical ScrollRect, 1 is the top, so the new list is shown from its first row.
			m_scrollRect.verticalNormalizedPosition = 1.0f;

			//終わったら再度開始
			m_scrollArea.View.StartAnimGoStop("go_in","st_in");
		}

   		//検索したやつがヒットして必要な情報だけ詰めたリストを作成する。
		private IEnumerator SerachVocabulary(string searchWord)
		{
			isSearchWord = searchWord;
			//スクロールエリアスライドアウト
			m_scrollArea.View.StartAnimGoStop("go_out","st_out");

			//終わるまで待つ
			while(m_scrollArea.View.IsPlaying())
			{
				yield return null;
			}

			isReuseScrollRect.ClearItemData();

			// The list searched is chosen by the word's first character, so "ap" searches A and
			// "3d" searches Otherwise.
			isStatusCount = (int)VocabularyData.GetInitials(isSearchWord);

			var datas = VocabularyManager.Instance.GetData()[(VocabularyData.AlphabetData)isStatusCount];

			//HITしてるか？
			bool isHit = false;

			isCount = 0;
			for (int i = 0; i < datas.Count; i++)
			{
				//スペルが一部一致しているとき
				if(datas[i].isEn.StartsWith(  isSearchWord , System.StringComparison.OrdinalIgnoreCase))
				{
					//部品
					if(isHit == false && datas[0] != null)
					{
						isHit = true;
						// The label row datas[0] is added once, just before the first match, so a
						// search with no hits shows no header.
						isReuseScrollRect.AddItemDataOnly(datas[0]);
					}
					isReuseScrollRect.AddItemDataOnly(datas[i]);
				}
				
				isCount++;
				if(isCount >= 5000)
				{
					break;
				}
			}
			if( isCount >= datas.Count)
			{
				isStatusCount++;
				isCount = 0;
			}

			//みじけーリスト
			isStatus = Status.StartsWith;

			//終わったら再度開始
			isReuseScrollRect.AddItemUpData();

			m_scrollRect.verticalNormalizedPosition = 1.0f;

			m_scrollArea.View.StartAnimGoStop("go_in","st_in");
		}

		private void JumpButton_OnClick()
		{
			SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);

			// Clicks are ignored while the scroll area is animating, which keeps a letter change
			// from starting while a previous list is sliding.
			if (m_scrollArea.View.IsPlaying())
			{
				return;
			}
			CreateChoicePopup();
		}

		/// <summary>
		/// 選択ポップアップ生成
		/// </summary>
		private void CreateChoicePopup()
		{
			// 生成
			GameObject popup = PopupManager.GetPopupSmall();
			//文字を選択するポップアップ
			popup.GetComponent<PopupS_Controller>().WordSelectPopup(
				()=>
				{
					//OKを押した時の処理
					int size = popup.GetComponent<WordPopupController>().GetCurrentAlphabet();
					m_choiceAlphabet = (VocabularyData.AlphabetData)size;
					
					StartCoroutine(AlphabetVocabulary((VocabularyData.AlphabetData)size));
					
					PopupManager.ReleasePopupS();
				},
				()=>
				{
					//戻るを押した時の処理
					PopupManager.ReleasePopupS();
				}
			);
			popup.GetComponent<WordPopupController>().SetupInfo(m_choiceAlphabet);
		}

		/// <summary>
		/// 入力されたら
		/// </summary>
		/// <param name="str"></param>
		private void SerachInputField_OnEndEdit(string str)
		{
			// Empty input, and input ended during a scroll animation, start no search.
			if(!string.IsNullOrEmpty(str))
			{
				//スクロールエリアの動きがII時に切り替える感じ
				if (m_scrollArea.View.IsPlaying())
				{
					return;
				}
				StartCoroutine(SerachVocabulary(str));
			}
		}

		/// <summary>
		/// ボタンを押せるように（編集できないように）
		/// </summary>
		/// <param name="isActive"></param>
		public void ChangeVoiceButton(bool isActive)
		{
			//キーボードがしまわれないように
			for (int i = 0; i < m_inputMasks.Length; i++)
			{
				// The masks are shown while node buttons are disabled during playback, and hidden
				// again afterwards.
				m_inputMasks[i].SetActive(!isActive);
			}

			foreach (var component in m_scrollRect.content.GetComponentsInChildren<VocabularyNodeManager>(true))
			{
				component.ChangeTouchButton(isActive);
			}
		}

		/// <summary>
		/// 再生
		/// </summary>
		/// <param name="moji"></param>
		/// <param name="fileName"></param>
		public void PlayVocabularyVoice(string moji,string fileName)
		{
			StartCoroutine(CoPlayVocabularyVoice(moji,fileName));
		}

		
		/// <summary>
		/// 再生中
		/// </summary>
		/// <param name="moji"></param>
		/// <param name="fileName"></param>
		private IEnumerator CoPlayVocabularyVoice(string moji,string fileName)
		{

			//ボーカブラリ番号AudioClip
			AudioSource audioSource = this.gameObject.GetComponent<AudioSource>();
			AudioClip audioClip = DataManager.Instance.GetVocabularyAudioClip(moji,fileName);

			VoiceManager.SetDebugValue(fileName,audioClip != null);
			if(audioClip != null)
			{
				audioSource.clip = audioClip;
				audioSource.Play();

				// Node buttons are disabled only when a clip was found; either way they are
				// re-enabled once the source stops playing.
				this.ChangeVoiceButton(false);
			}

			while(audioSource.isPlaying)
			{
				yield return null;
			}

			this.ChangeVoiceButton(true);
			// Clearing the clip leaves the shared AudioSource empty for the next playback.
			audioSource.clip = null;
		}

		/// <summary>
		/// Non is idle, Init loads every list, One finishes one chosen letter and StartsWith
		/// continues a search; Update resets any other value to Non.
		/// </summary>
		private enum Status
		{
			Non,
			Init,
			One,
			StartsWith,
		}
	}
}
