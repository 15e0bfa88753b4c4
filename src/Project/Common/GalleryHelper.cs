using UnityEngine;

namespace Project.Common
{
    /// <summary>Lets the user pick a picture from the device's gallery.</summary>
    public class GalleryHelper : MonoBehaviour
    {
        /// <summary>The picked picture's path; null while the pick goes on, empty when the user picked none.</summary>
        public string QRPath { get; private set; }

        /// <summary>Opens the gallery. This device has no gallery app, so the pick ends with no picture.</summary>
        public void OpenGallery()
        {
            QRPath = "";
        }

        public void Clear()
        {
            QRPath = null;
        }
    }
}
