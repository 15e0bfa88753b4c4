/*
 * Builds the start screen under uGuiCanvas/Main. When PlayData's IsEnvisionFlag is off, it
 * instantiates the root_group_login_class_layout_root prefab and calls SetAffiliation on its
 * controller; otherwise it instantiates envision_teachingmaterial_list.
 */
using UnityEngine;
using Project.Common;

namespace Project.OrganizationRegist
{
    public class OrganizationRegistListStart : MonoBehaviour
    {
        private void Start()
        {
            if (PlayData.Instance.IsEnvisionFlag == false)
            {
                var Controller = ResourceAccessor.GetPrefab("root_group_login_class_layout_root", GameObject.Find("uGuiCanvas/Main").transform).GetComponent<OrganizationRegistController>();
                if (Controller != null)
                {
                    Controller.SetAffiliation();
                }
            }
            else
            {
                var Controller = ResourceAccessor.GetPrefab("envision_teachingmaterial_list", GameObject.Find("uGuiCanvas/Main").transform);
            }
        }
    }
}
