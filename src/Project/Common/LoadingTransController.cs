using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The loading cover of SceneTransitionLoading: plays its entry, stay and exit animations.
    /// </summary>
    public class LoadingTransController : MonoBehaviour
    {
        [SerializeField] private Animator _animator;

        public void Entry()
        {
            _animator.Play("Entry");
        }

        public void Stay()
        {
            _animator.Play("Stay");
        }

        public void Exit()
        {
            _animator.Play("Exit");
        }

        /// <summary>True until the animation last started has played once.</summary>
        public bool isPlaying()
        {
            return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
        }
    }
}
