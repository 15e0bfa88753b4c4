using UnityEngine;

namespace Project.StudyHome
{
    /// <summary>Starts the study home: gives its manager the API controller that loads the unit's lessons.</summary>
    public class StudyHomeStart : MonoBehaviour
    {
        [SerializeField] private StudyHomeEnvsionManager _manager = default;

        private void Start()
        {
            _manager.SetStudyHomeApiController(gameObject.AddComponent<StudyHomeApiController>());
        }
    }
}
