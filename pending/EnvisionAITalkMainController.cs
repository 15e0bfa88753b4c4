// Placeholder for the build of this copy only: the first commit's src/Project/Common/EnvisionAITalkMainController.cs
// joins the build with the AI conversation's helper; drop this folder and its csproj line at that merge.
using UnityEngine;

namespace Project.Common
{
    public class EnvisionAITalkMainController : MonoBehaviour
    {
    }
}
