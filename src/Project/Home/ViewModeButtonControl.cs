/*
 * Drives the overlay shown while viewing a shop, either the owner's own (PageType.View) or a
 * friend's (PageType.FriendView). Start wires the back and voice buttons and fills the store
 * number and name from PlayData or the home API controller, depending on the current page. In the
 * friend case it also builds the friend's interior, then plays the entry animation and sets
 * isReady. The back button stops voice, plays the exit animation and runs EndCoroutine, which
 * restores the interior view and navigates away. The voice button reads the English interior name
 * aloud through the AudioSource added in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using ToolSystem.Gfx;
using Project.Common;

namespace Project.Home
{
	/// <summary>
	/// View時のアクションを管理
	/// </summary>
	public class ViewModeButtonControl: PrefabObjectBase
	{
		[SerializeField]
		public LayoutUGUIButton	m_backButton;

		[SerializeField]
		public LayoutUGUIButton m_voiceButton;

		[SerializeField]
		public Text	m_storeName;

		[SerializeField]
		public UguiInfoImageComponent m_storeNo;

		[SerializeField]
		public Text	m_explainText;

		[SerializeField]
		public Text m_interiorName_Jpn;

		[SerializeField]
		public Text m_interiorName_Eng;

		private void Start()
		{
			//UI側からaudiosouceにアクセスするため作成
			this.gameObject.AddComponent<AudioSource>();

			//戻るボタンのイベント追加
			m_backButton.onClick.AddListener(BackButton_OnClick);
			m_voiceButton.onClick.AddListener(VoiceButton_OnClick);

			//音声がなかったら非表示
			if(!PlayData.Instance.isVoiceText && !PlayData.Instance.isVoiceText)
			{
				m_voiceButton.gameObject.GetComponent<UguiInfoComponent>().View.StartAnimGoStop("non");
			}

			//応接室はアイテム名非表示
			SetInteriorName();

			//ショップネームの詳細欄はPC..
			m_explainText.text = "Interior name";

			//ショップの情報(常に自オーナーなので)セット(ゲストも)
			if(HomeManager.Instance().GetNowPage() == HomeManager.PageType.View)
			{
				//オーナーのショップに行った時
				SetStoreInfo(PlayData.Instance.isStoreNo,PlayData.Instance.isStoreName);
			}else if(HomeManager.Instance().GetNowPage() == HomeManager.PageType.FriendView)
			{
				//フレンドのショップに行った時
				SetStoreInfo(HomeManager.Instance().isHomeApiControer.shopNo,HomeManager.Instance().isHomeApiControer.shopName);
				//ここで読み込んで
				ShopEditManager.Instance.isInteriorViewController.Create(HomeManager.Instance().isHomeApiControer.isInteriorData);
			}

			//ここで後ろのモデルがクリックできなくする
			//（基本システムの初期設定で後ろのuiがタッチできなくするが、そこでなんかで後ろが干渉してるからここで）
			this.gameObject.transform.Find("oth_view_detail_base (AbsoluteLayout)/view_win_base00_back (AbsoluteLayout)/c_win_14pxe (ImageView)").GetComponent<RawImageEx>().raycastTarget = true;

			//アニメーション
			ViewModeAnimation(true);

			//終了(HomeControerで監視)
			isReady = true;
		}

		//アニメーション
		private void ViewModeAnimation(bool isEntry)
		{
			AbsoluteLayout root = this.GetComponent<LayoutUGUIRuntime>().Layout.Root;
			// Only direct AbsoluteLayout children of the layout root are animated; other view
			// types are left as they are.
			for (int i = 0; i < root.viewCount; ++i)
			{
				ViewBase child = root[i];
				if (child is AbsoluteLayout)
				{
					if(isEntry)
					{
						child.StartAnimGoStop("st_wait_k01","st_stop");
					}else
					{
						child.StartAnimGoStop("go_out","st_out");
					}
				}
			}
		}

		/// <summary>
		/// ショップの情報セット
		/// </summary>
		/// <param name="storeNo">店舗No</param>
		/// <param name="storeName">店舗名</param>
		public void SetStoreInfo(int storeNo,string storeName)
		{
			// The pattern index is one lower than the store number, so store 1 gives pattern "00"
			// and store 12 gives "11"; the string is passed as the animation state that shows the
			// digits.
			string pattern = string.Format("{0:00}", storeNo - 1);		//表示的に＋１はしている
			//店番
			m_storeNo.View.StartAnimGoStop(pattern);

			//店名
			m_storeName.text = storeName;
		}

		/// <summary>
		/// インテリア名表示（ない＝空文字でボタンを無効部に変更）
		/// </summary>
		/// <param name="jpName"></param>
		/// <param name="enName"></param>
		public void SetInteriorName(string jpName = "",string enName = "")
		{
			//店名
			m_interiorName_Jpn.text = jpName;

			//店名
			m_interiorName_Eng.text = enName;

			//音声有効
			if(enName == "")
			{
				// Start calls SetInteriorName with no arguments, so the voice button begins
				// disabled until a non-empty English name is set.
				m_voiceButton.SetValid(false);
			}else
			{
				m_voiceButton.SetValid(true);
			}
		}

		//　==================================================================
		//　ボタン押した時の処理
		//　==================================================================

		//　バックボタンが押された時の処理
		//　-----------------------------
		private void BackButton_OnClick()
		{
			//音声停止
			VoiceText.EndVoiceTextFile();

			SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);

			//アニメーション
			ViewModeAnimation(false);

			//ゲストのときのみアクション(基本オーナーいきなりゲストの表示から戻られるとモデルが戻らないのでここでしておく)
			if(HomeManager.Instance().GetNowPage() == HomeManager.PageType.FriendView)
			{
				//ページ遷移後実行
				HomeManager.Instance().SetBehindAction(()=> {
					// Deferred through SetBehindAction so that the friend's interior is destroyed
					// after the page transition rather than during the exit animation.
					ShopEditManager.Instance.isInteriorViewController.Destroy();
				});
			}

			//終了
			StartCoroutine(EndCoroutine());
		}
		//ここで表示したアイテム元にもどして
		private System.Collections.IEnumerator EndCoroutine()
		{
			//HomeControllerで監視しているのでそちらに枠を戻す処理を任せる

			//オーナーのショップに行った時
			if(HomeManager.Instance().GetNowPage() == HomeManager.PageType.View)
			{
				//>0.1秒はこれでアイテムの表示位置がズレることがあるので・・・
				yield return new WaitForSeconds(0.1f);//ちゃんと元の位置に戻るまで待つ

				//編集モードにして（Sprite入り直し）
				ShopEditManager.Instance.isInteriorController.isInteriorView.SetView(InteriorView.Edit.EditItem);
				//全移動可
				ShopEditManager.Instance.isInteriorController.isInteriorView.SetFurniture(true);
				//通常モードにする
				ShopEditManager.Instance.isInteriorController.isInteriorView.SetView(InteriorView.Edit.View);

				ShopEditManager.Instance.m_selectedItemIdOnMap = -1;

				HomeManager.Instance().GoToHome();
				yield break;
			}
			//フレンドのショップに行った時
			if(HomeManager.Instance().GetNowPage() == HomeManager.PageType.FriendView)
			{
				//>0.1秒はこれでアイテムの表示位置がズレることがあるので・・・
				yield return new WaitForSeconds(0.1f);//ちゃんと元の位置に戻るまで待つ

				//編集モードにして（Sprite入り直し）
				ShopEditManager.Instance.isInteriorViewController.isInteriorView.SetView(InteriorView.Edit.EditItem);
				//全移動可
				ShopEditManager.Instance.isInteriorViewController.isInteriorView.SetFurniture(true);
				//通常モードにする
				ShopEditManager.Instance.isInteriorViewController.isInteriorView.SetView(InteriorView.Edit.View);

				// These are the same restore steps as the owner branch, but they act on
				// isInteriorViewController, the controller that Start filled with the friend's
				// interior data.
				ShopEditManager.Instance.m_selectedItemIdOnMap = -1;

				if(PlayData.Instance.isGuildMemberView)
				{
					// The flag is cleared before jumping, so a later friend visit returns to the
					// friend list unless the flag is set again.
					PlayData.Instance.isGuildMemberView=false;
					HomeManager.Instance().PageJump(HomeManager.PageType.GuildMember);
					yield break;
				}
				
				HomeManager.Instance().PageJump(HomeManager.PageType.Friend);
				yield break;

			}

			// On any other page, no restore or navigation happens.
			yield break;
		}

		//　ボイスボタンが押された時の処理
		//　------------------------------
		private void VoiceButton_OnClick()
		{
			// Checks the same condition that SetInteriorName uses to disable the button, so a
			// click with an empty English name plays nothing.
			if (m_interiorName_Eng.text != "")
			{
				StartCoroutine(VoiceManager.PlayVoice(
					PlayData.Instance.GetSampleVoiceActor(), 
					m_interiorName_Eng.text, 
					this.GetComponent<AudioSource>()));
			}
		}
	}
}
