/*
 * Builds a list of camera-device buttons inside a ScrollRect, one per device name, and keeps one
 * of them marked as selected. Open reuses the template _deviceButton as the first entry and clones
 * it for the rest, then gives each entry its sprites, index label and click handler. Clicking an
 * unselected entry passes its device name to the callback and moves the selection highlight to it.
 * The close button destroys this component's parent object, which removes the whole panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// カメラを切り替えるスクリプト
    /// </summary>
    public class CameraChange : MonoBehaviour
    {
        [SerializeField]
        private Button _deviceButton;       //デバイスのボタン
        [SerializeField]
        private Button _closeButton;        //終了ボタン
        [SerializeField]
        private ScrollRect _scrollRect;     //ボタンを置くリスト

        [SerializeField]
        private Sprite[] _cameraSpriets;   //カメラデバイスのスプライト
        [SerializeField]
        private Sprite[] _cameraSelectSpriets;   //カメラデバイスのセレクトスプライト
        [SerializeField]
        private Sprite[] _buttonSpriets;   //ボタンのスプライト

        /// <summary>
        /// Shared by every click handler. Each handler compares against it and replaces it, so the
        /// highlight moves from one entry to the next. It is not reset between Open calls.
        /// </summary>
        private CameraChangeButton _selectButton;//今の選択

        private List<Button> _cameraDeviceList = new List<Button>();

        /// <summary>
        /// ボタンの初期化
        /// </summary>
        /// <param name="devices"></param>
        public void Open(string[] devices,System.Action<string> changeCameraAction = null,string selectDevaiceName = "")
        {
            // Buttons are rebuilt on the first open and when the device count changes. Otherwise
            // the existing buttons are reused and just relabelled.
            if(_cameraDeviceList.Count == 0 || _cameraDeviceList.Count != devices.Length)
            {
                // Keeps the first child of the content and destroys every later one. _deviceButton
                // is put back as entry 0 below, so it needs to be that first child.
                var check = 0;
                foreach (Transform trans in _scrollRect.content)
                {
                    check++;
                    if(check != 1)
                    {
                        Destroy(trans.gameObject);
                    }
                }
                _cameraDeviceList.Clear();
                _cameraDeviceList.Add(_deviceButton);
                // Starts at 1 because the template already fills slot 0. For example, 3 devices
                // gives the template plus 2 clones, and 0 devices still leaves the template in the
                // list.
                for (int i = _cameraDeviceList.Count; i < devices.Length; i++)
                {
                    var cameraButton = Instantiate<Button>(_deviceButton, _scrollRect.content);
                    _cameraDeviceList.Add(cameraButton.GetComponent<Button>());
                }
            }
            // Sprites are indexed by the same i, so _cameraSpriets and _cameraSelectSpriets need
            // at least as many entries as there are devices.
            for (int i = 0; i < _cameraDeviceList.Count && i < devices.Length; i++)
            {
                var cameraButton = _cameraDeviceList[i].GetComponent<CameraChangeButton>();
                cameraButton.SetSprite(_cameraSpriets[i], _cameraSelectSpriets[i], devices[i]);
                cameraButton.ChangeSelect(selectDevaiceName == devices[i]);
                cameraButton.SetText(i);
                if (selectDevaiceName == devices[i])
                {
                    _selectButton = cameraButton;
                }
                // A per-iteration copy, so each lambda captures its own index rather than the
                // shared loop variable, which ends at the list count.
                int index = i;
                // Reused buttons would otherwise accumulate handlers from every earlier Open call.
                _cameraDeviceList[i].onClick.RemoveAllListeners();
                _cameraDeviceList[i].onClick.AddListener(() =>
                {
                    // Clicking the entry that is already selected does nothing and does not invoke
                    // the callback again.
                    if (_selectButton == cameraButton)
                    {
                        return;
                    }
                    changeCameraAction?.Invoke(devices[index]);
                    _selectButton.ChangeSelect(false);
                    cameraButton.ChangeSelect(true);
                    _selectButton = cameraButton;
                }
                    );
            }
            
            // When no device name matched selectDevaiceName (for example with the default empty
            // string on a first open), entry 0 becomes selected. With an empty device array, entry
            // 0 gets an empty name.
            if(_selectButton == null)
            {
                _selectButton = _cameraDeviceList[0].GetComponent<CameraChangeButton>();
                _selectButton.SetSprite(_cameraSpriets[0], _cameraSelectSpriets[0],devices.Length == 0 ? "" :devices[0]);
                _selectButton.ChangeSelect(true);
            }

            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(() =>
            {
                Close();
            }
            );
        }

        private void ChangeCameraSprite()
        {
            _cameraDeviceList[0].transform.Find("");
        }

        /// <summary>
        /// インスタンスを削除して終了
        /// </summary>
        private void Close()
        {
            // Removes the parent rather than just this object, so the component is expected to sit
            // directly under the panel's root.
            Destroy(this.transform.parent.gameObject);
        }
    }
}
