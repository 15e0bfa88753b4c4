using UnityEngine;
using Project.Common;
namespace Project.OrganizationRegist
{
    /// <summary>
    /// Opens the group login layout and puts its controller into the SetQRCode mode.
    /// </summary>
    public class OrganizationRegistStart : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            var Controller = ResourceAccessor.GetPrefab("root_group_login_layout_root", GameObject.Find("uGuiCanvas/Main").transform).GetComponent<OrganizationRegistController>();
            if (Controller != null)
            {
                Controller.SetQRCode();
            }
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
