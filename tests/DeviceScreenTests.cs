using Project.OrganizationRegist;
using UnityEngine;
using Xunit;

/// <summary>The letter-writing strokes and the camera picker of the QR screen.</summary>
public class DeviceScreenTests
{
    [Fact]
    public void CameraPickOpensThatCameraForTheReader()
    {
        using var app = new App();
        var picker = app.Run("wait 3\ntap _qrLoginButton\nwait 3\ntap _cameraButton\nwait 1\nshow");
        Assert.Contains("\"Front Camera\"", picker);
        // A landscape camera on a panel wider than tall: the preview keeps the camera's aspect and covers the panel.
        ((RectTransform)Object.FindObjectOfType<QRReaderController>().transform).sizeDelta = new Vector2(800, 600);
        CameraFeed.Show(new Color32[160 * 90], 160, 90);
        try { app.Run("tap Camera(Clone)\nwait 1\ntap Camera(Clone)\nwait 1"); }
        finally { CameraFeed.Clear(); }
        var reader = Object.FindObjectOfType<QRReaderController>();
        Assert.Equal("Front Camera", reader._deviceName);
        Assert.Single(Object.FindObjectsOfType<QRReaderController>());
        var preview = reader.GetComponentInChildren<UnityEngine.UI.RawImage>().rectTransform.sizeDelta;
        Assert.Equal(160f / 90f, preview.x / preview.y, 3);
        Assert.True(preview.x >= 800 && preview.y >= 600);
    }

    [Fact]
    public void LetterIsDrawnStrokeByStrokeFromItsSample()
    {
        using var app = new App();
        var early = app.Run("wait 3\nload WriteWordsGame\nwait 1\ntap b\nwait 0.7\nshow");
        Assert.Contains("Stroke (line of", early);
        Assert.DoesNotContain("line of 19 points", early);
        var drawn = app.Run("wait 3\nshow");
        Assert.Contains("Stroke (line of 11 points)", drawn);
        Assert.Contains("Stroke (line of 19 points)", drawn);

        // A letter tapped while another draws takes its place and is drawn alone.
        var replaced = app.Run("tap a\nwait 0.2\ntap c\nwait 4\nshow");
        Assert.Single(replaced.Split('\n'), l => l.Contains("Stroke ("));
        Assert.Contains("Stroke (line of 17 points)", replaced);
    }
}
