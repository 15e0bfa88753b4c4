using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>A progress gauge: its fill follows a value from 0 to 1.</summary>
    public class GaugeController : MonoBehaviour
    {
        [SerializeField] private Image _fill = default;

        public void SetValue(float value)
        {
            _fill.fillAmount = Mathf.Clamp01(value);
        }
    }
}
