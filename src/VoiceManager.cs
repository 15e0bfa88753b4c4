/*
 * Plays a character's voice line by trying a pre-recorded MP3 first, either from an asset bundle
 * or through a caller-supplied one-shot action, and falling back to Azure text-to-speech. Each
 * public PlayVoice coroutine picks a route from PlayData flags and runs it. It then calls
 * ShowDebugLog and only after that invokes the result callback. The routes share static state:
 * _audio, used by StopVoice, and _voiceKind, _voiceFileName and _isSuccess, which record the last
 * attempt for the on-screen debug panel and are reset after that panel is drawn. Helpers also
 * supply the playback length and cut text down to an allowed character set.
 */
using BestHTTP;
using Cysharp.Threading.Tasks;
using Project.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class VoiceManager : MonoBehaviour
{
	/// <summary>
	/// Route recorded for the debug panel; VoiceText is set only by PlayVoiceText.
	/// </summary>
	enum VoiceKind
	{
		None,
		MP3,
		AzureTTS,
		VoiceText
	}
	/// <summary>
	/// Last AudioSource handed to either PlayVoice overload. Every call overwrites it, including
	/// with null, so StopVoice only reaches the most recent one.
	/// </summary>
	static AudioSource _audio;
	static VoiceKind _voiceKind = VoiceKind.None;
	/// <summary>
	/// Empty means no file is known; the debug panel then prints " -".
	/// </summary>
	static string _voiceFileName = "";
	/// <summary>
	/// Outcome of the most recent playback step. The one-shot overload of PlayVoice sets it before
	/// invoking its action and reads it right after, so a bare action counts as played and an action
	/// may report a failure synchronously through SetDebugValue.
	/// </summary>
	static bool _isSuccess = false;

	/// <summary>
	/// mp3
	/// </summary>
	/// <param name="charaName"></param>
	/// <param name="voiceText"></param>
	/// <param name="audio"></param>
	/// <param name="resultCallback"></param>
	/// <returns></returns>
	public static IEnumerator PlayVoice(string mp3ScenarioName , string mp3VoicFile, DataManager.ScenarioType mp3ScenarioType , string charaName, string voiceText, AudioSource audio, Action<bool> resultCallback = null , bool isRevertiOSSetting = false)
	{
		bool result = false;
		VoiceText.VoiceFileList.Clear();
		_audio = audio;
		// MP3 is tried only when a file name is given, and in debug builds only if IsDebugUseMp3
		// is on. Otherwise only paid accounts get TTS, and others end with result false.
		if (!string.IsNullOrEmpty(mp3VoicFile) && (!Project.Common.PlayData.Instance.isDebugBuild || Project.Common.PlayData.Instance.IsDebugUseMp3))
		{
			Debug.Log("PlayVoiceChecking: Windows: mp3");
			// PlayAssetBundle is synchronous, so the lambda has already set result when the next
			// line checks it.
			PlayAssetBundle(mp3ScenarioName,mp3VoicFile, mp3ScenarioType, audio, (bool res) => result = res);
			if (!result) Debug.Log("PlayVoiceChecking: Windows: AzureTTS");
			if (!result) yield return PlayAzureTTS(charaName, voiceText, audio, (bool res) => result = res);
		}
		else if(Project.Common.PlayData.Instance.IsPaidAccount)
        {
			Debug.Log("PlayVoiceChecking: Windows: AzureTTS");
			yield return PlayAzureTTS(charaName, voiceText, audio, (bool res) => result = res);
        }
		// The debug panel is updated before the caller hears the result, so it shows this
		// attempt's kind and outcome.
		ShowDebugLog();
		resultCallback?.Invoke(result);
	}

	/// <summary>
	/// その他の音声
	/// </summary>
	/// <param name="charaName"></param>
	/// <param name="audio"></param>
	/// <param name="resultCallback"></param>
	/// <returns></returns>
	public static IEnumerator PlayVoice(string charaName, string voiceText, AudioSource audio = null, Action<bool> resultCallback = null, Action PlayOneShotAction = null, bool isRevertiOSSetting = false)
	{
		bool result = false;
		VoiceText.VoiceFileList.Clear();
		_audio = audio;
		// Same routing as the MP3 overload, but the caller's action takes the place of the
		// asset-bundle lookup.
		if (PlayOneShotAction != null && (!Project.Common.PlayData.Instance.isDebugBuild || Project.Common.PlayData.Instance.IsDebugUseMp3))
		{
			Debug.Log("PlayVoiceChecking: Windows: otherPlayVoiceAction: MP3");
			_isSuccess = true;
			PlayOneShotAction();
			// Still true unless PlayOneShotAction reported a failure through SetDebugValue.
			if (_isSuccess)
			{
				result = true;
			}
			else Debug.Log("PlayVoiceChecking: Windows: AzureTTS");
			if (!result) yield return PlayAzureTTS(charaName, voiceText, audio, (bool res) => result = res);

		}
		else if (Project.Common.PlayData.Instance.IsPaidAccount)
		{
			Debug.Log("PlayVoiceChecking: Windows: AzureTTS");
			yield return PlayAzureTTS(charaName, voiceText, audio, (bool res) => result = res);
		}
		ShowDebugLog();
		resultCallback?.Invoke(result);
	}

	/// <summary>
	/// 音声をAssetBundleから再生
	/// </summary>
	/// <returns></returns>
	static void PlayAssetBundle(string mp3ScenarioName , string mp3VoicFile, DataManager.ScenarioType mp3ScenarioType , AudioSource audio , Action<bool> resultCallback = null)
	{
		_voiceKind = VoiceKind.MP3;
		_voiceFileName = mp3VoicFile;
		bool result = false;
		if (!string.IsNullOrEmpty(mp3VoicFile))
		{
			result = AzureSpeechServiceManager.PlayVoiceFromAssetBundle(mp3ScenarioName, mp3VoicFile, mp3ScenarioType, audio);
			if (result)
			{
				Debug.Log("PlayVoiceChecking: MP3 を再生。MP3 is playing.");
			}
			else
			{
				Debug.Log("PlayVoiceChecking: MP3 音声を再生できませんでした。I can't play MP3.");
			}
		}
		else
		{
			Debug.Log("PlayVoiceChecking: MP3 発話する文章が設定されていません。 I don't have a sentence.");
		}
		// Reports the result first, then records it for the debug panel.
		resultCallback(result);
		_isSuccess = result;
	}

    #region 音声再生

	/// <summary>
	/// 再生しない
	/// </summary>
	static void PlayNone()
	{
		_voiceKind = VoiceKind.None;
	}

	/// <summary>
	/// Azure Text to Spech
	/// </summary>
	/// <param name="charaName"></param>
	/// <param name="voiceText"></param>
	/// <param name="audio"></param>
	/// <param name="resultCallback"></param>
	/// <returns></returns>
	static IEnumerator PlayAzureTTS(string charaName, string voiceText, AudioSource audio, Action<bool> resultCallback = null)
	{
		_voiceKind = VoiceKind.AzureTTS;
		bool result = false;
		if (!string.IsNullOrEmpty(voiceText))
		{
			// The success and failure callbacks only set result, and result is read after the
			// yield, so the outcome counts once AzureSpeechServiceManager.PlayVoice has finished.
			yield return AzureSpeechServiceManager.PlayVoice(charaName, voiceText, audio, 
				() => { 
					result = true; 
				}, 
				() => {
					result = false;
				});
			if (result)
			{
				Debug.Log("PlayVoiceChecking: AzureTTS を再生");
				// SetVoicePlayTime runs only after a successful playback, keyed by character and
				// text.
				yield return AzureSpeechServiceManager.SetVoicePlayTime(charaName, voiceText);
			}
			else
			{
				Debug.Log("PlayVoiceChecking: AzureTTS 音声を再生できませんでした。");
			}
			
		}
		else
		{
			Debug.Log("PlayVoiceChecking: AzureTTS 発話する文章が設定されていません。");
		}
		resultCallback(result);
		_isSuccess = result;
	}

	/// <summary>
	/// 再生する
	/// </summary>
	/// <param name="charaName"></param>
	/// <param name="voiceText"></param>
	/// <param name="audio"></param>
	/// <param name="resultCallback"></param>
	/// <returns></returns>
	static IEnumerator PlayVoiceText(string charaName, string voiceText, AudioSource audio, Action<bool> resultCallback = null)
	{
		_voiceKind = VoiceKind.VoiceText;
		bool result = false;
		if (!string.IsNullOrEmpty(voiceText))
		{
			// Unlike PlayAzureTTS, the outcome is reported from inside VoiceText's callbacks, so
			// resultCallback fires when VoiceText invokes them rather than after the yield.
			yield return VoiceText.PlayVoice(charaName, voiceText, audio, 
				() => {
					Debug.Log("PlayVoiceChecking: VoiceText を再生 : Voice Text is playing.");
					result = true;
					resultCallback(result);
					_isSuccess = result;
				}, 
				()=> {
					Debug.Log("PlayVoiceChecking: VoiceText 音声を再生できませんでした。: I can't play VoiceText.");
					result = false;
					resultCallback(result);
					_isSuccess = result;
				});
		}
		else
		{
			Debug.Log("PlayVoiceChecking: VoiceText 発話する文章が設定されていません。: I don't have TTS text.");
			resultCallback(result);
			_isSuccess = result;
		}
	}

	#endregion


	#region その他

	/// <summary>
	/// PlayVoiceTextの最終の音声ファイル分の再生時間を返す
	/// </summary>
	/// <returns>最後の音声ファイル分の再生時間</returns>
	public static float GetPlayTime()
	{
		// VoiceText's time wins unless it is exactly 0, in which case the latest Azure play time
		// is used. For example, 0 and 2.5 give 2.5, while 1.2 and 2.5 give 1.2.
		if(VoiceText.GetPlayTime() == 0)
		{
			return AzureSpeechServiceManager.LatestVoicePlayTime;
		}
		return VoiceText.GetPlayTime();
	}

	/// <summary>
	/// 音声を停止
	/// </summary>
	public static void StopVoice()
	{
		// Does nothing if no AudioSource was given, or if the one-shot overload was last called
		// with its null default.
		if (_audio != null)
		{
			_audio.Stop();
		}
	}

	/// <summary>
	/// 再生できない文字を切り取る
	/// </summary>
	/// <param name="message"></param>
	/// <returns></returns>
	public static string RemoveDisallowedText(string message)
	{
		// 正規表現パターン
		// おおよそ分かると思いますが、[]の中に許可する文字を入れて、+で複数指定可能にしています。
		string pattern = @"[^a-zA-Z0-9\u3041-\u309F\u30A1-\u30FF\u4E00-\u9FFF！？、。 !?" + "\"" + @"#$%&',\-.:;@_\(\)\[\]<>/=]";
		// The class is negated and has no quantifier, so every character outside the list is
		// removed one at a time. Kept are ASCII letters and digits, hiragana, katakana (the long
		// mark ー included), CJK ideographs, ！？、。, ASCII space and the listed ASCII punctuation.
		// For example, "こんにちは😀\n" becomes "こんにちは", and a full-width space is dropped too.
		Regex regex = new Regex(pattern);
		string afterStr = regex.Replace(message, "");
		return afterStr;
	}

	#endregion

	#region デバックログ

	/// <summary>
	/// デバッグログを設定する
	/// </summary>
	static string SetDebugValue()
	{
		string debugLogText = "";
		// Builds two lines, each ending in \r\n: the route (with the file name for MP3) and the
		// outcome.
		switch (_voiceKind)
		{
			case VoiceKind.None:
				debugLogText += "種類：None　(MP3無し,無料アカウント,Chrome環境)\r\n";
				break;
			case VoiceKind.MP3:
				debugLogText += "種類：MP3   ファイル名：" + (_voiceFileName != "" ? _voiceFileName : " -") + "\r\n";
				break;
			case VoiceKind.AzureTTS:
				debugLogText += "種類：AzureTTS\r\n";
				break;
			case VoiceKind.VoiceText:
				debugLogText += "種類：VoiceText\r\n";
				break;
		}
		// Shows "-" for None whatever _isSuccess holds, and success or failure otherwise.
		debugLogText += "再生：" + (_voiceKind == VoiceKind.None ? "-" : _isSuccess ? "成功" : "失敗") + "\r\n";

		return debugLogText;
	}

	/// <summary>
	/// Resets the shared debug state; only ShowDebugLog calls it, after drawing.
	/// </summary>
	static void DebugValueClear()
    {
		_voiceKind = VoiceKind.None;
		_voiceFileName = "";
		_isSuccess = false;
    }

	/// <summary>
	/// デバッグのMP3再生時：ファイル名と成否の判定を行う
	/// </summary>
	public static void SetDebugValue(string voiceFileName, bool isSuccess)
    {
		// Lets a caller, such as a one-shot action, record an MP3 attempt. A false isSuccess here
		// makes the one-shot overload fall back to Azure TTS.
		_voiceKind = VoiceKind.MP3;
		_voiceFileName = voiceFileName;
		_isSuccess = isSuccess;
	}

	/// <summary>
	/// デバッグログの作成と表示
	/// </summary>
	static void ShowDebugLog()
	{
		// Runs only in debug builds with the voice log enabled. Outside that case nothing is
		// cleared, so the debug state carries over between calls.
		if(Project.Common.PlayData.Instance.isDebugBuild && Project.Common.PlayData.Instance.isDebugVoiceLog)
		{
			var debugLogText =　SetDebugValue();

			// The panel is created once under LetterBox and then reused; later calls only replace
			// the text of its first Text child.
			var dLog = GameObject.Find("uGuiCanvas/Main/LetterBox/VoiceDebugLog");
			if (dLog == null)
			{
				var debugLog = new GameObject("VoiceDebugLog").AddComponent<Image>();
				debugLog.transform.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
				debugLog.raycastTarget = false;
				Color newColor;
				// Semi-transparent green background at alpha 0.7; if parsing failed, the Image
				// keeps its default color.
				if (ColorUtility.TryParseHtmlString("#00C85A", out newColor))
				{
					newColor.a = 0.7f;
					debugLog.color = newColor;
				}

				var debugLogRect = debugLog.GetComponent<RectTransform>();
				// Anchored across the top edge with a fixed height of 63 units, offset by the
				// configured position.
				debugLogRect.anchorMin = new Vector2(0, 1);
				debugLogRect.anchorMax = new Vector2(1, 1);
				debugLogRect.pivot = new Vector2(0.5f, 1);
				debugLogRect.sizeDelta = new Vector2(0, 63f);
				debugLogRect.anchoredPosition = Project.Common.PlayData.Instance.debugVoiceLogPosition;

				var Text = new GameObject("debugLog").AddComponent<Text>();
				Text.transform.SetParent(debugLog.transform, false);
				Text.raycastTarget = false;
				Text.color = new Color(31, 31, 31, 1f);
				Text.font = Resources.Load<Font>("Font/FOT-UDKakugo/FOT-UDKakugo_SmallPr6-R");

				Text.fontSize = 22;
				Text.lineSpacing = 0.7f;
				Text.text = debugLogText;

				var TextRect = Text.GetComponent<RectTransform>();
				// The text fills the panel, with anchors at both corners and a zero sizeDelta.
				TextRect.anchorMin = new Vector2(0, 0);
				TextRect.anchorMax = new Vector2(1, 1);
				TextRect.pivot = new Vector2(0.5f, 0.5f);
				TextRect.sizeDelta = new Vector2(0, 0);
			}
			else
            {
				dLog.GetComponentInChildren<Text>().text = debugLogText;
			}
			// Also written to the console, so the outcome is visible even when the LetterBox is
			// off screen.
			Debug.Log(debugLogText);

			// カウントを戻す。
			DebugValueClear();
		}
	}

	#endregion
}
