using System.Linq;
using Project.Common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The teaching material list (envision_teachingmaterial_list): a row for each material of the account's
/// affiliations; a row opens to its units. Leads to adding a material by its QR code, and back to Title. With an AI
/// conversation left unfinished, its popup offers to resume it.
/// </summary>
public class TeachingMaterialListController : MonoBehaviour
{
    [SerializeField] private TeachingMaterialListContentController _contentPrefab = default;
    [SerializeField] private VerticalLayoutGroup _listLayoutGroup = default;
    [SerializeField] private Button _addMaterialButton = default;
    [SerializeField] private Button _backButton = default;

    private void Start()
    {
        foreach (WebApiManager.AccountLoginResponse.AffiliationData affiliation in PlayData.Instance.accountLoginResponseData.affiliationList)
        {
            foreach (WebApiManager.AccountLoginResponse.TeachingMaterialData material in affiliation.teachingMaterialClassList)
            {
                TeachingMaterialListContentController content = Instantiate(_contentPrefab, _listLayoutGroup.transform);
                content.gameObject.SetActive(true);
                content.name = material.teachingMaterialName;
                content.SetData(material.teachingMaterialName, material.startDate, material.endDate, affiliation.startDate, affiliation.endDate, () =>
                {
                    PlayData.Instance.isAffiliationID = affiliation.id;
                    PlayData.Instance.affiliationName = affiliation.affiliationName;
                    content.OpenCloseChange(material.teachingMaterialID, material.teachingMaterialName, affiliation.id, _listLayoutGroup,
                        () => LayoutRebuilder.ForceRebuildLayoutImmediate(_listLayoutGroup.transform as RectTransform));
                });
            }
        }

        _addMaterialButton.onClick.AddListener(() =>
        {
            // A material is added to the affiliation last opened, else to the first one.
            if (PlayData.Instance.isAffiliationID == 0)
            {
                PlayData.Instance.isAffiliationID = PlayData.Instance.accountLoginResponseData.affiliationList.First().id;
            }
            SceneChanger.LoadScene(SceneChanger.Scene.MaterialAddQR, SceneChanger.TransType.Loading);
        });
        _backButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading));

        // An AI conversation left unfinished (its backup is there) is offered to be resumed.
        if (PlayData.Instance.GetBackUpDataFils().Length > 0)
        {
            ResourceAccessor.GetPrefab("envision_aitalk_return_modal", transform.parent);
        }
    }
}
