using System.Collections;
using System.Linq;
using Project.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Project.OrganizationRegist
{
    /// <summary>
    /// The group login screen: hosts the QR reader and takes its results on. An organisation's QR code logs
    /// in with its login ID, saves the account on the device and goes on where the login leads; a material's
    /// QR code (MaterialAddQR) adds the teaching material. Outside Envision it lists the affiliations (classes)
    /// of the account.
    /// </summary>
    public class OrganizationRegistController : MonoBehaviour
    {
        [SerializeField] private QRReaderController _qrReader = default;
        [SerializeField] private GameObject _qrPanel = default;
        [SerializeField] private GameObject _classPanel = default;
        [SerializeField] private Transform _classListContent = default;
        [SerializeField] private Button _classButtonPrefab = default;
        [SerializeField] private Button _backButton = default;
        [SerializeField] private Button _cameraButton = default;

        private bool _isReading;

        private void Awake()
        {
            ListenToReader();
            _backButton.onClick.AddListener(() => SceneChanger.LoadScene(
                SceneManager.GetActiveScene().name == "MaterialAddQR" ? SceneChanger.Scene.OrganizationRegistList : SceneChanger.Scene.Title,
                SceneChanger.TransType.Loading));
            _cameraButton.onClick.AddListener(OpenCameraChange);
        }

        private void ListenToReader()
        {
            _qrReader.readSuccess.AddListener(result => StartCoroutine(LoginWithQR(result)));
            _qrReader.readMaterialHashSuccess.AddListener(hash => StartCoroutine(AddTeachingMaterial(hash)));
        }

        /// <summary>The camera picker: one button a camera; a pick opens that camera for the reader.</summary>
        private void OpenCameraChange()
        {
            CameraChange cameraChange = ResourceAccessor.GetPrefab("camera_change", GameObject.Find("uGuiCanvas").transform).GetComponentInChildren<CameraChange>();
            cameraChange.Open(WebCamTexture.devices.Select(x => x.name).ToArray(), ChangeCamera, _qrReader._deviceName);
        }

        /// <summary>The reader opens its camera when it starts, so a new reader starts with the device picked.</summary>
        private void ChangeCamera(string deviceName)
        {
            _qrReader.WebCamStop();
            _qrReader.SetDeviceName(deviceName);
            QRReaderController reader = Instantiate(_qrReader, _qrReader.transform.parent);
            reader.name = _qrReader.name;
            Destroy(_qrReader.gameObject);
            _qrReader = reader;
            ListenToReader();
        }

        /// <summary>The QR reader of the older registration screen.</summary>
        public void SetQRCode()
        {
            ShowQRReader();
        }

        /// <summary>The QR reader of the organisation registration's top.</summary>
        public void SetQRCodeNomal()
        {
            ShowQRReader();
        }

        /// <summary>The QR reader of the organisation link screen.</summary>
        public void SetQRCodeOrganization()
        {
            ShowQRReader();
        }

        /// <summary>The list of the account's affiliations; choosing one goes on to its teaching materials.</summary>
        public void SetAffiliation()
        {
            _qrPanel.SetActive(false);
            _classPanel.SetActive(true);
            foreach (WebApiManager.AccountLoginResponse.AffiliationData affiliation in PlayData.Instance.accountLoginResponseData.affiliationList)
            {
                Button button = Instantiate(_classButtonPrefab, _classListContent);
                button.gameObject.SetActive(true);
                button.GetComponentInChildren<Text>().text = affiliation.affiliationName;
                button.onClick.AddListener(() =>
                {
                    PlayData.Instance.isAffiliationID = affiliation.id;
                    PlayData.Instance.affiliationName = affiliation.affiliationName;
                    PlayData.Instance.IsEnvisionFlag = true;
                    SceneChanger.LoadScene(SceneChanger.Scene.OrganizationRegistList, SceneChanger.TransType.Loading);
                });
            }
        }

        private void ShowQRReader()
        {
            _classPanel.SetActive(false);
            _qrPanel.SetActive(true);
        }

        /// <summary>Logs in with the code's login ID; a code read again while a login runs is left alone.</summary>
        private IEnumerator LoginWithQR(QRReaderController.ReadResult result)
        {
            if (_isReading)
            {
                yield break;
            }
            _isReading = true;
            PlayData.Instance.isQRReaderControllerReadResult = result;
            PlayData.Instance.OrganizationCode = result.organizationCode;
            PlayData.Instance.LoginId = result.loginId;
            PlayData.Instance.accountLoginResponseData = null;
            yield return WebApiManager.Instance.AccountLogin_QR(result.organizationCode, result.loginId);
            if (PlayData.Instance.accountLoginResponseData == null)
            {
                _isReading = false;
                _qrReader.ReStartScan();
                yield break;
            }
            UserDataSave.Instance.SaveLogin(result.loginId, "");
            yield return WebApiManager.Instance.GoOnAfterLogin();
        }

        /// <summary>Shows the teaching materials of a material QR code; OK adds them to the account's affiliation.</summary>
        private IEnumerator AddTeachingMaterial(string hash)
        {
            WebApiManager.MaterialQRInfoResponse info = null;
            yield return WebApiManager.Instance.MaterialQRInfo(hash, (res, api) => info = res);
            if (info == null)
            {
                _qrReader.ReStartScan();
                yield break;
            }
            bool? isAdd = null;
            GameObject popup = ResourceAccessor.GetPrefab("popup_teaching_material_add", GameObject.Find("uGuiCanvas").transform);
            var materialAdd = popup.GetComponent<PopupTeachingMaterialAdd>();
            materialAdd.ShowMaterialName(info.teachingMaterialClassList);
            materialAdd.DataRepair("教材の追加", null, null, () => isAdd = true, () => isAdd = false);
            while (isAdd == null)
            {
                yield return null;
            }
            Destroy(popup);
            if (isAdd == false)
            {
                _qrReader.ReStartScan();
                yield break;
            }
            WebApiManager.MaterialAddResponse added = null;
            yield return WebApiManager.Instance.MaterialAdd(hash, PlayData.Instance.isAffiliationID, (res, api) => added = res);
            if (added == null)
            {
                _qrReader.ReStartScan();
                yield break;
            }
            // The list of materials shows the account's materials from the login's reply, so the added ones join them there.
            PlayData.Instance.accountLoginResponseData.affiliationList
                .First(x => x.id == PlayData.Instance.isAffiliationID).teachingMaterialClassList.AddRange(added.materials);
            SceneChanger.LoadScene(SceneChanger.Scene.OrganizationRegistList, SceneChanger.TransType.Loading);
        }
    }
}
