/*
 * Plays one sound through Android's SoundPool, reached from C# through Unity's Java bridge. The
 * sound is tagged with alarm usage and its volume is scaled by the alarm stream's level. A caller
 * either passes a file path to Init, or passes an AudioClip to InitFromAudioClip, which first
 * writes the clip as a 16-bit PCM WAV under the temporary cache folder and then calls Init. Init
 * rebuilds the pool and starts an asynchronous load, and the load listener reports the outcome and
 * sets isLoaded; Play refuses to run until then. Stop and Release end playback, and
 * DeleteAudioClipAsWav empties the WAV folder.
 */
using System;
using System.IO;
using UnityEngine;

public class AndroidSilentModePlay
{
    /// <summary>
    /// Lazily created instance returned by Instance(); all pool state below lives on it.
    /// </summary>
    private static AndroidSilentModePlay instance;

    /// <summary>
    /// Java SoundPool built by Init; it is null before the first Init and after Release, and Play
    /// and Stop check for that.
    /// </summary>
    private AndroidJavaObject soundPool;
    /// <summary>
    /// Sample ID returned by SoundPool.load; 0 means nothing is loaded, which Play treats as
    /// invalid.
    /// </summary>
    private int soundId;
    /// <summary>
    /// Stream ID of the last successful play; 0 means nothing is playing, so Stop and Release only
    /// call stop when it is non-zero.
    /// </summary>
    private int streamId;
    /// <summary>
    /// Set only by the load-complete listener on success and cleared by Release, so Play waits
    /// until the asynchronous load has finished.
    /// </summary>
    private bool isLoaded;

    /// <summary>
    /// Subfolder of Application.temporaryCachePath that holds the converted WAV files;
    /// DeleteAudioClipAsWav empties this same folder.
    /// </summary>
    private const string SILENT_PHONEME_PATH = "SilentPhoneme";
    
    public static AndroidSilentModePlay Instance()
    {
        if (instance == null)
        {
            instance = new AndroidSilentModePlay();
        }
        return instance;
    }

    /// <summary>
    /// The callbacks are forwarded to Init and fire when SoundPool finishes loading the WAV, not
    /// when this method returns. A null clip only logs an error and returns, so neither callback is
    /// invoked.
    /// </summary>
    public void InitFromAudioClip(AudioClip clip , Action successCallback = null, Action failedCallback = null)
    {
        if (clip == null)
        {
            Debug.LogError("AudioClipがnullです");
            return;
        }
        
        // 一時ファイル名
        string directoryPath = Path.Combine(Application.temporaryCachePath, SILENT_PHONEME_PATH);
        // A failure to create the folder is only logged; the save that follows would then fail and
        // log its own error.
        if (!Directory.Exists(directoryPath))
        {
            try
            {
                // ディレクトリを作成
                Directory.CreateDirectory(directoryPath);
                Debug.Log("Create Directory File. : " + directoryPath);
            }
            catch (Exception e)
            {
                Debug.LogError("Error. Create new File : " + e.Message);
            }
        }
        
        // The file name comes from the clip name alone, so a clip named Beep maps to
        // SilentPhoneme/Beep_temp.wav, and any later clip with that name maps to the same file.
        string tempPath = Path.Combine(directoryPath, clip.name + "_temp.wav");
        
        // An existing file is reused without rewriting, so conversion runs once per clip name
        // until DeleteAudioClipAsWav clears the folder.
        if (!File.Exists(tempPath))
        {
            try
            {
                // AudioClipをWAVファイルとして保存
                SaveAudioClipToWav(clip, tempPath);
                Debug.Log("AudioClipを一時ファイルに変換: " + tempPath);
            }
            catch (Exception e)
            {
                Debug.LogError("Error. Save as Wav : " + e.Message);
            }
        }
        else
        {
            Debug.Log("AudioClip is already Saved. : " + tempPath);
        }
        
        // 再初期化
        Init(tempPath , () =>
        {
            successCallback?.Invoke();
        }, () =>
        {
            failedCallback?.Invoke();
        });
    }

    /// <summary>
    /// 使い終わったら削除
    /// </summary>
    public void DeleteAudioClipAsWav()
    {
        // Deletes every file in the folder, not only the WAV written for one clip; a failure on
        // one file is logged and the loop goes on to the rest.
        string directoryPath = Path.Combine(Application.temporaryCachePath, SILENT_PHONEME_PATH);
        if (!Directory.Exists(directoryPath))
        {
            return;
        }

        var files = Directory.GetFiles(directoryPath);
        if (files.Length == 0)
        {
            Debug.Log("WAV File is not Exist.");
            return;
        }
        foreach (var path in files)
        {
            if (File.Exists(path))
            {
                try
                {
                    Debug.Log("Delete File : " + path);
                    // 再生し終わったら削除
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to delete " + path + " : " + e.Message);
                }
            }
        }
    }
    
    public void Init(string filePath , Action successCallback = null, Action failedCallback = null)
    {
        // 初期化前に解放
        Release();

        // プレフィックスを消す
        if (filePath.StartsWith("file://"))
        {
            filePath = filePath.Replace("file://", "");
        }

        // Each builder setter returns the builder itself, so those return values are dropped and
        // only the build() results are kept.
        using (AndroidJavaObject audioAttributeBuilder = new AndroidJavaObject("android.media.AudioAttributes$Builder"))
        {
            audioAttributeBuilder.Call<AndroidJavaObject>("setUsage", 4); // USAGE_ALARM
            audioAttributeBuilder.Call<AndroidJavaObject>("setContentType", 4); // CONTENT_TYPE_SONIFICATION
            AndroidJavaObject audioAttributes = audioAttributeBuilder.Call<AndroidJavaObject>("build");

            using (AndroidJavaObject soundPoolBuilder = new AndroidJavaObject("android.media.SoundPool$Builder"))
            {
                soundPoolBuilder.Call<AndroidJavaObject>("setMaxStreams", 1); //同時ストリーム数1
                soundPoolBuilder.Call<AndroidJavaObject>("setAudioAttributes", audioAttributes); //オーディオ属性を設定してビルドする
                soundPool = soundPoolBuilder.Call<AndroidJavaObject>("build");
            }
        }

        // The listener is registered before load so that this load's completion reaches it. Status
        // 0 means success; any other status fires failedCallback and leaves isLoaded false.
        soundPool.Call("setOnLoadCompleteListener", new SoundPoolLoadListener((sampleId, status) =>
        {
            if (status == 0) 
            {
                isLoaded = true;
                UnityEngine.Debug.Log($"サウンドID:{sampleId}");
                
                successCallback?.Invoke();
            }
            else
            {
                UnityEngine.Debug.LogError($"ステータス:{status}");
                failedCallback?.Invoke();
            }
        }));

        // load returns the sample ID at once while loading goes on in the background, which is why
        // Play also checks isLoaded.
        soundId = soundPool.Call<int>("load", new object[] { filePath, 1 });
        Debug.Log($"SoundPool ロード開始 サウンドID:{soundId} パス: {filePath}");
        
    }
    
    /// <summary>
    /// アラーム音量の取得
    /// </summary>
    /// <returns></returns>
    public float GetAlarmVolumeRatio()
    {
        using (AndroidJavaClass nativeActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = nativeActivity.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject audioManager = activity.Call<AndroidJavaObject>("getSystemService", "audio"))
        {
            int STREAM_ALARM = 4;
            // Ratio of the alarm stream's current index to its maximum, in 0..1; for example,
            // current 5 of max 7 gives about 0.714. A zero maximum returns 0 instead of dividing
            // by zero.
            int currentVolume = audioManager.Call<int>("getStreamVolume", STREAM_ALARM);
            int maxVolume = audioManager.Call<int>("getStreamMaxVolume", STREAM_ALARM);
            if (maxVolume == 0)
            {
                return 0.0f;
            }
            return (float)currentVolume / maxVolume;
        }
    }


    
    public void Play(float insideVolume)
    {
        // soundId is 0 when Init has not run or Release has cleared it.
        if (soundPool == null || soundId == 0)
        {
            Debug.LogError("サウンドIDが不正です");
            return;
        }

        if (!isLoaded)
        {
            Debug.LogWarning("音声をロード中");
            return;
        }

        // The device alarm level scales the caller's volume: an alarm ratio of 0.714 with
        // insideVolume 0.5 gives 0.357 for both channels.
        float volume = GetAlarmVolumeRatio() * insideVolume;
        
        Debug.Log("I have silent audio volume. : " + volume.ToString());
        
        // The arguments are sample ID, left and right volume, priority 1, loop 0 (play once) and
        // rate 1.0 (normal speed); play returns 0 when it fails.
        streamId = soundPool.Call<int>("play", new object[] { soundId, volume, volume, 1, 0, 1.0f });
        if (streamId == 0)
        {
            Debug.LogWarning($"再生に失敗しましたまだロード中か、ファイルサイズが1MB以上の可能性があります");
            return;
        }
                
        Debug.Log($"ストリームID:{streamId}");
    }

    
    /// <summary>
    /// 再生中の音声を停止する
    /// </summary>
    public void Stop()
    {
        if (soundPool == null)
        {
            Debug.LogError("サウンドIDが不正です");
            return;
        }

        // Resetting streamId after stopping makes a second Stop only log a warning.
        if (streamId != 0)
        {
            soundPool.Call("stop", new object[] { streamId });
            Debug.Log($"ストリームID:{streamId} の音声を停止しました");
            streamId = 0;
        }
        else
        {
            UnityEngine.Debug.LogWarning("現在再生中の音声はありません");
        }
    }

    
    /// <summary>
    /// Order matters: the stream is stopped and the sample unloaded while the pool still exists,
    /// then the pool is released and dropped. isLoaded is cleared even when no pool existed, so
    /// Play stays blocked until the next load completes.
    /// </summary>
    public void Release()
    {
        if (soundPool != null)
        {
            if (streamId != 0)
            {
                soundPool.Call("stop", new object[] { streamId });
                streamId = 0;
            }

            if (soundId != 0)
            {
                soundPool.Call<bool>("unload", new object[] { soundId });
                soundId = 0;
            }

            soundPool.Call("release");
            soundPool = null;
        }

        isLoaded = false;
    }

    
    /// <summary>
    /// AudioClip型の音声ファイルをAndroidで再生できるように
    /// wavファイルとして一時保管する。
    /// </summary>
    /// <param name="clip"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private void SaveAudioClipToWav(AudioClip clip, string filePath)
    {
        // Writes a 44-byte RIFF/WAVE header for 16-bit PCM, then the samples; BinaryWriter writes
        // integers little-endian, as WAV expects. For one second of mono 44100 Hz audio this gives
        // 44100 samples, a data size of 88200, a RIFF size of 88236, a byte rate of 88200 and a
        // block align of 2.
        try
        {
            // GetData fills interleaved samples for all channels, hence samples times channels.
            var samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);

            using (var file = new FileStream(filePath, FileMode.Create))
            using (var writer = new BinaryWriter(file))
            {
                // WAVヘッダーを書き込み
                writer.Write(System.Text.Encoding.UTF8.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: the 36 remaining header bytes
                // plus two bytes per sample.
                writer.Write(36 + samples.Length * 2);
                writer.Write(System.Text.Encoding.UTF8.GetBytes("WAVE"));
                writer.Write(System.Text.Encoding.UTF8.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)clip.channels);
                writer.Write(clip.frequency);
                writer.Write(clip.frequency * clip.channels * 2);
                writer.Write((short)(clip.channels * 2));
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.UTF8.GetBytes("data"));
                writer.Write(samples.Length * 2);

                // 音声データを書き込み
                for (int i = 0; i < samples.Length; i++)
                {
                    // Clamping keeps the product inside the short range: 1.0 becomes 32767 and
                    // -1.0 becomes -32767.
                    var sample = Mathf.Clamp(samples[i], -1.0f, 1.0f);
                    writer.Write((short)(sample * short.MaxValue));
                }
            }
            
        }
        catch (Exception e)
        {
            // Errors are logged here and not rethrown, so the catch in InitFromAudioClip does not
            // see them.
            Debug.LogError("Save as WAV error : " + e.Message);
        }
    }
    
    //***************************************************************************
    // SoundPoolLoadListener
    //***************************************************************************
    public class SoundPoolLoadListener : AndroidJavaProxy
    {
        private Action<int, int> onLoadCompleteAction;

        /// <summary>
        /// The string names the Java interface this proxy implements. Unity routes the Java call to
        /// the C# method with the same name and parameters, so onLoadComplete must keep its exact
        /// name.
        /// </summary>
        public SoundPoolLoadListener(Action<int, int> action) : base("android.media.SoundPool$OnLoadCompleteListener")
        {
            onLoadCompleteAction = action;
        }

        /// <summary>
        /// Called when a SoundPool load finishes; the pool argument is ignored and only sampleId
        /// and status are passed on.
        /// </summary>
        public void onLoadComplete(AndroidJavaObject soundPool, int sampleId, int status)
        {
            onLoadCompleteAction?.Invoke(sampleId, status);
        }
    }
}
