/*
 * Reads QR codes from a live camera feed or from an image picked in the gallery, sorts the decoded
 * text, and raises readSuccess or readMaterialHashSuccess, checking organization codes with the
 * web API on the way. Start opens a camera, and CameraSetup sizes the preview and sets isScan.
 * From then on, Update starts one camera scan each time isScan is true, and paths that end without
 * a result set isScan again to resume the loop. isPhot pauses camera scans while a gallery pick is
 * in progress. ZXing decoding runs off the main thread through delegate BeginInvoke while the
 * coroutine polls a completion flag.
 */
using Project.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Project.OrganizationRegist
{
public class QRReaderController : MonoBehaviour
{
    /// <summary>
    /// Raised with the organization data once a code is accepted, either after the server confirms
    /// it or, for isCheckQR results, straight from the scanned text.
    /// </summary>
    public ReadSuccessEvent readSuccess = new ReadSuccessEvent();

	/// <summary>
	/// Raised with the third slash-separated segment of a studyassist_classroom code, and only
	/// while the active scene is MaterialAddQR.
	/// </summary>
	public ReadMaterialHashSuccessEvent readMaterialHashSuccess = new ReadMaterialHashSuccessEvent();

    [SerializeField]
    private RawImage m_rawImage;

    /// <summary>
    /// Null until Start finds a camera; Update, WebCamStop and OnDestroy check for that before
    /// using it.
    /// </summary>
    private WebCamTexture webCam;
    private string readText = "";
    private RuntimePermissionController isRuntimePermissionController;

    private GalleryHelper galleryHelper;
    [SerializeField]
    private Button m_imageChoiceButton;

    /// <summary>
    /// When false, the next four-segment omtnc code skips the server check and is reported locally.
    /// CheckReadText resets it to true after every such code, so setting it from outside affects
    /// one read only.
    /// </summary>
    public bool isSend = true;

    /// <summary>
    /// Gate for Update: a camera scan starts only while this is true, and it is cleared as the scan
    /// starts. Popups, errors, CameraSetup and ReStartScan set it again.
    /// </summary>
    private bool isScan = false;
    /// <summary>
    /// True while a gallery pick is being handled, which keeps Update from starting camera scans.
    /// </summary>
    private bool isPhot = false;

    [SerializeField]
    private Animator loadingAnim;
    private InputField inputQrganizationCode;
    private InputField inputQrganizationName;
    private InputField inputAffiliationCode;
    private InputField inputAffiliationName;
    private InputField inputloginId;

	/// <summary>
	/// Delay after Start before the first camera scan; Update counts scanWaitTimer down from this
	/// value.
	/// </summary>
	private readonly float scanWaitTime = 0.5f;
	private float scanWaitTimer = 0f;

	public string ReadText { get => readText; }

    public class ReadSuccessEvent : UnityEvent<ReadResult> { }

	/// <summary>
	/// Payload of readSuccess. isNewQR is true only on the omtnc/new path, and isCheckQR only when
	/// the code was reported without calling the server.
	/// </summary>
	public class ReadResult
	{
		public string organizationCode;
		public string organizationName;
		public string affiliationCode;
		public string affiliationName;
		public string loginId;
		public bool isNewQR;
		public bool isCheckQR;
	}

	public class ReadMaterialHashSuccessEvent : UnityEvent<string> { }

	/// <summary>
	/// Lets a listener resume scanning after it has handled a result, because a successful read
	/// leaves isScan false.
	/// </summary>
	public void ReStartScan()
    {
        isScan = true;
    }
    private IEnumerator CameraSetup()
    {
        var size = (transform as RectTransform).sizeDelta;

		// WebCamTexture reports a width of 16 until the camera delivers frames, so this waits for
		// real dimensions before sizing the preview.
		while (webCam.width == 16)
        {
            yield return null;
        }

        Debug.Log(
            "CameraInfo" + "\n" +
            "width : " + webCam.width.ToString() + "\n" +
            "height : " + webCam.height.ToString() + "\n");

		float cameraWidth = Mathf.Min(webCam.width, webCam.height);

		// The shorter camera side is scaled to the panel height. Example: a 1280×720 feed in a
		// 1000×600 panel scales by 600/720 to 1066.7×600. Because 600 is below the panel width of
		// 1000, the block below makes it 1777.8×1000.
		var imageSize = new Vector2(webCam.width, webCam.height) * (size.y / cameraWidth);
		// If the scaled height is below the panel width, it is raised to the panel width and the
		// width is recomputed from the texture's own aspect, so the image keeps its shape and the
		// rotated image still covers the panel.
		if (imageSize.y < size.x)
		{
			imageSize.y = size.x;
			imageSize.x = imageSize.y * webCam.width / webCam.height;
		}
		m_rawImage.rectTransform.sizeDelta = imageSize;
		m_rawImage.texture = webCam;

		Debug.Log("size : " + m_rawImage.rectTransform.sizeDelta.ToString());
		// Scanning begins only once the preview has been sized and given the texture.
		isScan = true;
    }

	/// <summary>
	/// Camera to open, set through SetDeviceName before Start runs. Start overwrites it with the
	/// name of the device it actually opens.
	/// </summary>
	public string _deviceName = "";

	public void SetDeviceName(string name)
	{
		_deviceName = name;
	}


    /// <summary>
    /// Filled by Start with WebCamTexture.devices.
    /// </summary>
    public WebCamDevice[] Devices;
    public void WebCamStop()
    {
		if(webCam != null){
			webCam.Stop();
		}
    }
    /// <summary>
    /// Handles the gallery button. isPhot is set first so no new camera scan starts, and a
    /// storage-permission refusal (the callback) clears it and stops. The method then waits for
    /// isScan, meaning no camera scan is in flight, before it opens the gallery and starts the
    /// file-based read.
    /// </summary>
    private IEnumerator ImageChoiceButtonOnClick()
    {
        isPhot = true;

	bool isBrake = false;
	yield return isRuntimePermissionController.CheckPermissionReadStorage (() => {
		isBrake = true;
	});

	if(isBrake) {
		isPhot = false;
		yield break;
	}

        while (!isScan)
        {
            yield return null;
        }

        galleryHelper.OpenGallery();
        // The gallery read reports through the same CheckReadText that camera scans use.
        StartCoroutine(QrCodeReadAsync(CheckReadText));
    }

    private void Start()
	{
		// Both helpers are added to this GameObject at runtime. The permission controller serves
		// the gallery button, and GalleryHelper supplies the picked file path.
		isRuntimePermissionController = gameObject.AddComponent<RuntimePermissionController>();
		galleryHelper = gameObject.AddComponent<GalleryHelper>();
		m_imageChoiceButton.onClick.AddListener(() => {
			StartCoroutine(ImageChoiceButtonOnClick());
        });
        if(PlayData.IsChromeBook())
        {
            m_imageChoiceButton.gameObject.SetActive(false);
        }

        var Devices = WebCamTexture.devices;
		m_imageChoiceButton.gameObject.SetActive(false);

		// Device selection: i stops at the index whose name matches _deviceName, runs to
		// Devices.Length when none matches, and stays 0 when no name is set. Example: with devices
		// [A, B], name B gives 1, while name C gives 2, which the check below turns back into 0.
		var i = 0;
		this.Devices = Devices;
        if (!string.IsNullOrEmpty(_deviceName) )
		{
			foreach(var device in Devices)
			{
				if(device.name == _deviceName)
				{
					break;
				}
				i++;
			}
        }

		scanWaitTimer = scanWaitTime;

		// With no camera, either popup button returns to Title, and webCam stays null so Update
		// never scans.
		if (Devices == null || Devices.Length == 0)
		{
            PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "カメラが見つかりませんでした", () => {
				PopupManager.ReleasePopup();
				SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
                }, () =>
				{
					PopupManager.ReleasePopup();
					SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
				}, null, null, false, false);

			return;
		}

		if (Devices.Length <= i)
		{
			i = 0;
		}

		// Stores the name of the device actually opened, including after a fallback to index 0.
		this._deviceName = Devices[i].name;

		// Requests screen-sized frames at 15 fps. The device may deliver another size, which
		// CameraSetup reads after the camera starts.
		webCam = new WebCamTexture(Devices[i].name, Screen.width, Screen.height, 15);
		webCam.Play();
		StartCoroutine(CameraSetup());
	}

	/// <summary>
	/// Path for plain four-segment omtnc codes. The whole check is done by CheckQR, which raises
	/// readSuccess itself.
	/// </summary>
	private IEnumerator OrganizationConfirm(string organizationCode, string affiliationCode, string loginId)
	{
		yield return CheckQR(organizationCode, affiliationCode, loginId);
	
	}

	/// <summary>
	/// Calls the organization-confirm API and raises readSuccess with isNewQR false when a response
	/// arrives; on an error it passes the server's error code to isErrorAction. Both callbacks only
	/// record their values, which are acted on after the call has finished.
	/// </summary>
	private IEnumerator SendOrganizationConfirm(string organizationCode, string affiliationCode, string loginId,UnityAction<string> isErrorAction)
	{
		WebApiManager.OrganizationConfirmResponse webApiManagerRespons = null;
		WebApiManager.ApiConnection apiConnection = null;
		WebApiManager.Error webApiManagerError = null;
		var version = PlayData.GetAppVersion();
		var token = PlayData.GetPushToken();
		yield return WebApiManager.Instance.OrganizationConfirm(organizationCode, affiliationCode, loginId, (res, apiRet) =>
		{
			webApiManagerRespons = res;
			apiConnection = apiRet;

		},error => {
			webApiManagerError = error;
		});
		if (webApiManagerRespons != null)
		{
			var readResult = new ReadResult();
			readResult.organizationCode = organizationCode;
			readResult.organizationName = webApiManagerRespons.organizationName;
			readResult.affiliationCode = affiliationCode;
			readResult.affiliationName = webApiManagerRespons.affiliationName;
			readResult.loginId = loginId;
			readResult.isNewQR = false;
			readSuccess.Invoke(readResult);
		}
		if (webApiManagerError != null)
		{
			isErrorAction(webApiManagerError.errorCode);
		}

	}

	/// <summary>
	/// Sets _isQR for OrganizationConfirm2 to read. Reports success when the server's qrFlag is 1 (unless
	/// isReport is off, as for a new code, which is reported once registered), shows an invalid-code popup
	/// that returns to Boot when it is not, and after one second turns scanning back on when the API returns
	/// an error.
	/// </summary>
	private IEnumerator CheckQR(string organizationCode, string affiliationCode, string loginId, bool isReport = true)
	{
		// The incoming affiliationCode is replaced by an account type: shared when only a login ID
		// is present, exclusive otherwise. This replaced value is what the API receives and what a
		// reported ReadResult carries.
		if (string.IsNullOrEmpty(organizationCode) &&
			string.IsNullOrEmpty(affiliationCode) &&
			!string.IsNullOrEmpty(loginId))
		{
			affiliationCode = "ACCOUNT_TYPE_SHARED_QR";
		}
		else
		{
			affiliationCode = "ACCOUNT_TYPE_EXCLUSIVE";
		}

		// Reset before the call so that a failed request leaves _isQR false for
		// OrganizationConfirm2.
		_isQR = false;
		var isError = false;
		yield return WebApiManager.Instance.OrganizationCheckQRCode(loginId, affiliationCode, (response, apiConnection) =>
		{
			// QR判定
			_isQR = response.qrFlag == 1;
			// Names and the school flag are stored in PlayData from any response, even when qrFlag
			// marks the code as invalid.
			PlayData.Instance.EnvisionQRReaderOrganizationName = response.organizationName;
			PlayData.Instance.EnvisionQRReaderAffiliationName = response.affiliationName;
			// 学校判定
			PlayData.Instance.IsEnvisionFlag = response.isSchoolFlag;
			// MTT処理
			if (_isQR && isReport)
			{
				var readResult = new ReadResult();
				readResult.organizationCode = organizationCode;
				readResult.organizationName = response.organizationName;
				readResult.affiliationCode = affiliationCode;
				readResult.affiliationName = response.affiliationName;
				readResult.loginId = loginId;
				readResult.isNewQR = false;
				readSuccess.Invoke(readResult);
			}
		}, (errorcode) =>
		{
			isError = true;
		});
		// The early exit keeps the invalid-code popup from also appearing for a request that
		// failed, since _isQR is still false here.
		if (isError)
		{
			yield return new WaitForSeconds(1);
			isScan = true;
			yield break;
		}

		if (!_isQR)
		{
			ApiPopupController.Instance.ShowOkPopup("無効なQRコードです。", () =>
			{
				SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
			}, true);
		}
	}

	/// <summary>
	/// NewQRチェック付き
	/// </summary>
	/// <param name="organizationCode"></param>
	/// <param name="affiliationCode"></param>
	/// <param name="loginId"></param>
	/// <returns></returns>
	private IEnumerator OrganizationConfirm2(string organizationCode, string affiliationCode, string loginId)
	{
		// QRコードチェック
		yield return CheckQR(organizationCode, affiliationCode, loginId, false);
		// Stops when CheckQR rejected the code or the request failed; CheckQR has already shown
		// the popup or resumed scanning.
		if (!_isQR)
		{
			yield break;
		}

		// MTT申請API
		var errorflg = false;
		// Error code -232 from the first request earns exactly one retry. Any other code, or any
		// error on the retry, sets errorflg.
		var isRetry = false;
		yield return StartCoroutine(SendOrganizationConfirm2(organizationCode, affiliationCode, loginId, (errorcode) =>
		 {
			 if (errorcode.Equals("-232"))
			 {
				 isRetry = true;
			 }
			 else {
				 errorflg = true;
			 }
		 }));
		if (isRetry)
		{
			Debug.Log("ret SendOrganizationConfirm2");
			yield return StartCoroutine(SendOrganizationConfirm2(organizationCode, affiliationCode, loginId, (errorcode) =>
			{
				errorflg = true;
			}));
		}
		// On success SendOrganizationConfirm2 has already raised readSuccess, so scanning stays
		// off; only failures resume it.
		if (errorflg)
		{
			yield return new WaitForSeconds(1);
			isScan = true;
		}
	}

	/// <summary>
	/// Same flow as SendOrganizationConfirm, but against the new-code API, and the ReadResult is
	/// flagged isNewQR.
	/// </summary>
	private IEnumerator SendOrganizationConfirm2(string organizationCode, string affiliationCode, string loginId, UnityAction<string> isErrorAction)
	{
		WebApiManager.OrganizationConfirm2Response webApiManagerRespons = null;
		WebApiManager.ApiConnection apiConnection = null;
		WebApiManager.Error webApiManagerError = null;
		var version = PlayData.GetAppVersion();
		var token = PlayData.GetPushToken();
		yield return WebApiManager.Instance.OrganizationConfirm2(organizationCode, affiliationCode, loginId, (res, apiRet) =>
		{
			webApiManagerRespons = res;
			apiConnection = apiRet;

		}, error => { 
			webApiManagerError = error; 
		});
		if (webApiManagerRespons != null)
		{
			var readResult = new ReadResult();
			readResult.organizationCode = organizationCode;
			readResult.organizationName = webApiManagerRespons.organizationName;
			readResult.affiliationCode = affiliationCode;
			readResult.affiliationName = webApiManagerRespons.affiliationName;
			readResult.loginId = loginId;
			readResult.isNewQR = true;
			readSuccess.Invoke(readResult);
		}
		if (webApiManagerError != null)
		{
			isErrorAction(webApiManagerError.errorCode);
		}
	}

    private void Update()
    {
		// Nothing scans until the initial delay set in Start has run out.
		if(scanWaitTimer > 0f)
		{
			scanWaitTimer -= Time.deltaTime;
        	return;
		}

        if (isScan && webCam != null && !isPhot)
        {
            // Cleared before the coroutine starts, so at most one camera scan is in flight; the
            // scan's result handling decides when to set it again.
            isScan = false;
            StartCoroutine(QrCodeReadAsync(webCam, CheckReadText));
            if (webCam.isPlaying)
            {
                // Rotates the preview by the negative of the camera's reported rotation angle.
                m_rawImage.transform.localEulerAngles = new Vector3(0, 0, -1 * webCam.videoRotationAngle);
            }
        }
    }

	/// <summary>
	/// Result of the latest CheckQR call; OrganizationConfirm2 reads it after CheckQR returns.
	/// </summary>
	private bool _isQR;
		/// <summary>
		/// Routes decoded text by prefix and by segment count after splitting on '/'. Empty text
		/// only re-arms scanning. In the MaterialAddQR scene only three-segment
		/// studyassist_classroom codes are accepted. Elsewhere, five-segment omtnc codes go to
		/// OrganizationConfirm2 when the second segment is new, and four-segment ones go to
		/// OrganizationConfirm or to a local report. Anything else shows a popup that re-arms
		/// scanning when it is closed.
		/// </summary>
		private void CheckReadText(string readText)
		{
			if (!String.IsNullOrEmpty(readText))
			{
				Debug.Log("readText : " + readText);
				string[] splitReadText = readText.Split('/');

				// 教材ハッシュダイレクトQR
				if (SceneManager.GetActiveScene().name == "MaterialAddQR")
				{
					// Example: studyassist_classroom/x/abc splits into three parts, and abc is
					// passed to readMaterialHashSuccess. A successful hash read does not set
					// isScan, so scanning stays paused.
					if (readText.StartsWith("studyassist_classroom/") && splitReadText.Length == 3)
					{
						readMaterialHashSuccess.Invoke(splitReadText[2]);
					}
					else
					{
						// ポップアップ
						PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "教材の二次元コードではありません", () =>
						{
							isScan = true;
							PopupManager.ReleasePopup();
						}, null, null, null, false, false);
					}
				}
				// QRコード判定
				else if (readText.StartsWith("omtnc/") && splitReadText.Length == 5)
				{
					// NewQR判定
					if (splitReadText[1] == "new")
					{
						StartCoroutine(OrganizationConfirm2(splitReadText[2], splitReadText[3], splitReadText[4]));
					}
					else
					{
						// A five-segment omtnc code whose second segment is not new is rejected,
						// and closing the popup returns to Boot.
						ApiPopupController.Instance.ShowOkPopup("無効なQRコードです。", () =>
						{
							SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
						}, true);
					}
				}
				else if (readText.StartsWith("omtnc/") && splitReadText.Length == 4)
				{
					Debug.Log(
									"organizationCode : " + splitReadText[1] + "\n" +
									"affiliationCode : " + splitReadText[2] + "\n" +
									"loginId : " + splitReadText[3]);

					// && binds tighter than ||, so either group sets isSend false. The first group
					// is an empty organization and affiliation with a login ID; the second is one
					// fixed organization and login pair with an empty affiliation. Example:
					// omtnc///abc splits into omtnc, empty, empty, abc and matches the first
					// group.
					if (string.IsNullOrEmpty(splitReadText[1]) &&
						string.IsNullOrEmpty(splitReadText[2]) &&
						!string.IsNullOrEmpty(splitReadText[3]) ||

						splitReadText[1].Equals("xxxxxxxx") &&
						string.IsNullOrEmpty(splitReadText[2]) &&
						splitReadText[3].Equals("xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx"))
					{
						isSend = false;
					}

					if (isSend)
					{
						StartCoroutine(OrganizationConfirm(splitReadText[1], splitReadText[2], splitReadText[3]));
					}
					else
					{
						// Local report: the names are left empty, and isCheckQR marks that no
						// server call was made.
						var readResult = new ReadResult();
						readResult.organizationCode = splitReadText[1];
						readResult.organizationName = "";
						readResult.affiliationCode = splitReadText[2];
						readResult.affiliationName = "";
						readResult.loginId = splitReadText[3];
						readResult.isCheckQR = true;
						readSuccess.Invoke(readResult);
					}
					// Reset so that a one-off false, whether set here or from outside, never
					// carries over to the next code.
					isSend = true;
				}
				#region
				// 対応するQRコードでは無い場合
				else
					{
						// ポップアップ
						PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "Study Assistの二次元コードでは\nございません", () =>
						{
							isScan = true;
							PopupManager.ReleasePopup();
						}, null, null, null, false, false);
					}
				#endregion
			}
			else
			{
				isScan = true;
			}
	}


    /// <summary>
    /// Reads a QR code from a picked gallery image. It waits for GalleryHelper to supply a path,
    /// loads the bytes of a PNG or JPEG file, takes the dimensions from the file header, decodes
    /// the pixels with ZXing on a background delegate and passes any text found to act. Unsupported
    /// files, a cancelled pick or a read exception end it early once isScan is set again.
    /// </summary>
    private IEnumerator QrCodeReadAsync(UnityAction<string> act)
    {
        bool readComplete = false;
        string text = "";
        byte[] values = new byte[0];
        bool isError = false;
        // isScan is cleared so Update starts no camera scan while the pick is handled; clearing
        // isPhot lets camera scans resume once isScan is set again.
        isScan = false;
        isPhot = false;
        while (galleryHelper.QRPath == null)
        {
            yield return null;
        }

        var path = galleryHelper.QRPath;

        try
        {
            // Cleared so the next pick waits for a fresh path.
            galleryHelper.Clear();

            // The extension test is a case-insensitive substring match, so the path only has to
            // contain one of these extensions somewhere.
            if (path.Contains(".png", StringComparison.CurrentCultureIgnoreCase)
            || path.Contains(".jpg", StringComparison.CurrentCultureIgnoreCase)
            || path.Contains(".jpeg", StringComparison.CurrentCultureIgnoreCase)
            )
            {
                // The whole file is read into memory; header parsing and Texture2D.LoadImage both
                // work from these bytes.
                BinaryReader sr = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
                values = sr.ReadBytes((int)sr.BaseStream.Length);
                sr.Close();

            }
            else
            {
                if (!string.IsNullOrEmpty(path))
                {
                    PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "写真からの二次元コードの読み込みは、" + System.Environment.NewLine + "PNG,JPG,JPEG画像に対応しております。" + System.Environment.NewLine + "PNG,JPG,JPEG形式の画像を選択してください。", () =>
                    {
                        PopupManager.ReleasePopup();
                        isScan = true;
                    }, null, null, null, false, false);
                }
                else
                {
                    // 何も選ばず戻ったら
                    isScan = true;
                }
                isError = true;
            }
        }
        catch (Exception)
        {
            isScan = true;
            isError = true;
        }
        // After an error, the coroutine waits for isScan, which the popup's close callback or the
        // branches above set, and then ends.
        if (isError)
        {
            while (!isScan)
            {
                yield return null;
            }
            isPhot = false;
            yield break;
        }

        // 画像取り込み成功
        int w = 0;
        int h = 0;

        List<int> jpgW = new List<int>();
        List<int> jpgH = new List<int>();
        List<int> changeTextureList = new List<int>();
        Color32[] pixel32s = null;
        if(path.Contains(".png", StringComparison.CurrentCultureIgnoreCase))
        {
            // A PNG stores width and height in its IHDR chunk as big-endian 32-bit integers
            // starting at byte 16. Example: bytes 00 00 02 80 give 640.
            int startIndex = 16;
            for (int j = 0; j < 4; j++)
            {
                w = w * 256 + values[startIndex++];
            }
            for (int j = 0; j < 4; j++)
            {
                h = h * 256 + values[startIndex++];
            }
            Texture2D texture = new Texture2D(w, h);

            Debug.LogWarning(string.Format("テクスチャ2Dに変換 : {0} ✕ {1}", w, h));
            // LoadImage replaces the texture's contents and size with those of the decoded image.
            texture.LoadImage(values);
            pixel32s = texture.GetPixels32();
            // The loading animation is shown for a fixed second before decoding starts.
            loadingAnim.gameObject.SetActive(true);
            loadingAnim.Play("NowLoadingAnimation_Loop");
            yield return new WaitForSeconds(1);
            loadingAnim.gameObject.SetActive(false);
        }
        // .jpg
        else
        {
            // Walks the JPEG looking for a 255 byte followed by a marker byte. Markers 192 and 194
            // are start-of-frame segments, whose height and width sit four and six bytes after the
            // marker as big-endian 16-bit values. The walk stops at the second 218 (start-of-scan)
            // marker.
            bool isffd8 = false;

            int j = 0;
            int w1Index = 0;
            int sosCount = 0;

            for (j = 0; j < values.Length; j++)
            {
                if (!isffd8)
                {
                    // isffd8 records that the previous byte was 255, so only the byte right after
                    // it is tested as a marker, and the flag is cleared again after the test.
                    isffd8 = values[j] == 255;
                    continue;
                }

                if (values[j] == 218)
                {
                    sosCount++;
                    if (sosCount >= 2)
                    {
                        break;
                    }
                }
                if (values[j] == 192
                    || values[j] == 194)
                {
                    w1Index = j + 1;
                    w1Index += 3;
                    int tmpH2 = values[w1Index] << 8 | values[w1Index + 1];
                    int tmpW2 = values[w1Index + 2] << 8 | values[w1Index + 3];

                    jpgH.Add(tmpH2);
                    jpgW.Add(tmpW2);

                    // A frame larger than 512 on either side gets a second, scaled entry whose
                    // longer side is 512, and that entry's index goes into changeTextureList.
                    // Example: 2000×1000 adds 2000×1000 and then 512×256, and index 1 is marked
                    // for resizing.
                    if (tmpW2 > 512
                    || tmpH2 > 512
                    )
                    {
                        bool isReverse = (tmpW2 > tmpH2);
                        float changeRatio;
                        if (tmpW2 > tmpH2)
                        {
                            changeRatio = (float)tmpH2 / (float)tmpW2;
                        }
                        else
                        {
                            changeRatio = (float)tmpW2 / (float)tmpH2;
                        }
                        var changeW = isReverse ? 512 : 512 * changeRatio;
                        var changeH = isReverse ? 512 * changeRatio : 512;
                        jpgH.Add((int)changeH);
                        jpgW.Add((int)changeW);
                        changeTextureList.Add(jpgH.Count - 1);
                    }
                }

                isffd8 = false;
            }
        }
        Debug.Log("画像選択Start");

        if(path.Contains(".png", StringComparison.CurrentCultureIgnoreCase))
        {
            // ピクセル情報突っ込めない場合
            if (pixel32s == null || (pixel32s != null && pixel32s.Length == 0))
            {
                Debug.LogWarning("ピクセル情報の取得に失敗");
                PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "画像の読み込みに失敗しました。", () =>
                {
                    PopupManager.ReleasePopup();
                    SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
                },
                    null, null, null, false, false);
            }
            else
            {
            UnityAction scan = () =>
            {
                try
                {
                    var Reader = new ZXing.BarcodeReader();
                    var dr = Reader.Decode(pixel32s, w, h);
                    if (dr != null)
                    {
                        text = dr.Text;
                    }

                    readComplete = true;
                }
                catch
                {
                    readComplete = true;
                    text = "";
                }
            };

            scan.BeginInvoke(null, null);
            yield return new WaitForSeconds(0.1f);
            }
        }
        else
        {
            int i = 0;
            for (i = 0; i < jpgH.Count; i++)
            {
                // Each recorded size is tried in order, the full image before its scaled copy, and
                // the loop stops at the first decode that finds text.
                Texture2D texture = new Texture2D(jpgW[i], jpgH[i]);
                Debug.LogWarning(string.Format("テクスチャサイズ[{0}] : {1} ✕ {2}", i, jpgW[i], jpgH[i]));
                // LoadImage decodes the whole file at its own size, whatever size the texture was
                // created with.
                texture.LoadImage(values);
                pixel32s = texture.GetPixels32();
                if (changeTextureList.Contains(i))
                {
                    // For a scaled entry, the image is drawn into a temporary render texture of
                    // the target size and read back, which gives pixels at that size.
                    RenderTexture rt = RenderTexture.GetTemporary(jpgW[i], jpgH[i]);
                    RenderTexture.active = rt;

                    Graphics.Blit(texture, rt);

                    Texture2D newTex = new Texture2D(jpgW[i], jpgH[i], texture.format, false);
                    newTex.ReadPixels(new Rect(0, 0, jpgW[i], jpgH[i]), 0, 0);
                    newTex.Apply();

                    RenderTexture.active = null;
                    RenderTexture.ReleaseTemporary(rt);

                    Debug.LogWarning(string.Format("テクスチャサイズ[{0}] : {1} ✕ {2}", i, jpgW[i], jpgH[i]));
                    pixel32s = newTex.GetPixels32();
                }

                Debug.LogWarning(string.Format("ピクセル数 : {0}", pixel32s.Length));

                // ピクセル情報突っ込めない場合
                if (pixel32s != null && (pixel32s == null || pixel32s.Length != 0))
                {
                    bool isRead = false;
                    UnityAction scan = () =>
                    {
                        try
                        {
                            var Reader = new ZXing.BarcodeReader();
                            var dr = Reader.Decode(pixel32s, jpgW[i], jpgH[i]);
                            if (dr != null)
                            {
                                text = dr.Text;
                            }

                            readComplete = true;
                            isRead = true;
                        }
                        catch
                        {
                            text = "";
                            isRead = true;
                        }
                    };

                    scan.BeginInvoke(null, null);
                    yield return new WaitForSeconds(0.3f);
                    // The decode lambda reads jpgW[i], jpgH[i] and pixel32s, so the loop waits for
                    // isRead before i can advance.
                    while (!isRead)
                    {
                        yield return null;
                    }

                    if (!string.IsNullOrEmpty(text))
                    {
                        break;
                    }
                }
            }

            // A decode exception sets isRead but not readComplete, so this sets it to keep the
            // wait below from hanging.
            if(string.IsNullOrEmpty(text) && !readComplete)
            {
                readComplete = true;
            }
            // ピクセル情報突っ込めない場合
            if (pixel32s != null && (pixel32s == null || pixel32s.Length != 0))
            {
                ; // 処理続行
            }
            else
            {
                // Reached when no size produced pixels, including a file with no start-of-frame
                // marker, where the loop above never runs; the popup returns to Title.
                PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "画像の読み込みに失敗しました。", () =>
                {
                    PopupManager.ReleasePopup();
                    SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
                },
                    null, null, null, false, false);
            }
        }

        // For PNG this waits for the background decode; the JPEG path has already finished its
        // decodes by now.
        while (!readComplete)
        {
            yield return null;
        }

        // If no attempt found text, a popup re-arms scanning; found text goes to act, which is
        // CheckReadText in the shown callers.
        if (string.IsNullOrEmpty(text))
        {
            // ポップアップ
            PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "二次元コードの画像を選択してください。", () =>
            {
                PopupManager.ReleasePopup();
                isScan = true;
            }, null, null, null, false, false);
        }
        else
        {
            act.Invoke(text);
        }

        Debug.Log("画像選択End");
    }

    /// <summary>
    /// Decodes one camera frame. Pixels are copied on the main thread, where Unity allows texture
    /// reads, and the decode runs through BeginInvoke while the coroutine polls readComplete.
    /// </summary>
    private IEnumerator QrCodeReadAsync(WebCamTexture tex, UnityAction<string> act)
    {
        bool readComplete = false;
        string text = "";
        var pixel32s = tex.GetPixels32();
        int w = tex.width;
        int h = tex.height;

        Debug.Log("ScanStart");

        // ピクセル情報突っ込めない場合
        if(pixel32s == null || (pixel32s != null && pixel32s.Length == 0))
        {
            // If no pixels can be read, the popup sends the user back to Title and act is not
            // called, so scanning stays off.
            PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>().DataRepair(null, null, "カメラの取得に失敗しました。", () =>
            {
                PopupManager.ReleasePopup();
                SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
            },
                null, null, null, false, false);
        }
        else
        {
            UnityAction scan = () =>
            {
                try
                {
                    var Reader = new ZXing.BarcodeReader();
                    var dr = Reader.Decode(pixel32s, w, h);
                    if(dr != null)
                    {
                        text = dr.Text;
                    }

                    readComplete = true;
                }
                catch
                {
                    readComplete = true;
                    text = "";
                }
            };

            scan.BeginInvoke(null, null);
            yield return new WaitForSeconds(0.1f);

            while (!readComplete)
            {
                yield return null;
            }

			// When text was found, the loading animation plays for one second before the result is
			// handed on.
			if (!string.IsNullOrEmpty(text))
			{
				loadingAnim.gameObject.SetActive(true);
				loadingAnim.Play("NowLoadingAnimation_Loop");
				yield return new WaitForSeconds(1);
			}
			loadingAnim.gameObject.SetActive(false);



			// act runs even with empty text, and CheckReadText then sets isScan so Update tries
			// the next frame.
			act.Invoke(text);
            Debug.Log("ScanEnd");
        }
    }

    /// <summary>
    /// Stops the camera when this object is destroyed so the device is not left running.
    /// </summary>
    private void OnDestroy()
    {
		if (webCam != null && webCam.isPlaying)
		{
			webCam.Stop();
		}
	}
}
}
