/*
 * Keeps the disk use of cached text-to-speech audio files within a configured limit, tracked per
 * server string taken from WebApiManager.dbgStringConnectionType. Two records are kept in step: a
 * running total in KB in PlayerPrefs, and an index file of name,sizeKB lines. SetAzureTTSCache
 * appends an entry and raises the total after a file is saved. OldVoiceDelete compares the total,
 * optionally plus an incoming stream's size, with PlayData.Instance.VoiceMaxCacheSize, deletes
 * listed files, rewrites the index and lowers the total. IsFewStorageCheck warns when free disk
 * space falls below a fixed margin plus that limit, and debug builds mirror the state in an
 * on-screen log.
 */
using Microsoft.CognitiveServices.Speech;
using Project.Common;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// 音声ファイルキャッシュ管理
/// </summary>
public class VoiceSaveCapacityManager : MonoBehaviour
{
    //BackGroundのみで動くので、staticで

    private static DebugVoiceCacheLog _debugVoiceCacheLog;
    /// <summary>
    /// Added to VoiceMaxCacheSize in IsFewStorageCheck; both values are in KB.
    /// </summary>
    private static long systemUseKB = 1048576; //バッファ 1GB（単位：KB）
    /// <summary>
    /// Entry count shown in the debug log. It is raised per added file, reset from the index by
    /// OldVoiceDelete and the debug log, and zeroed by DeleteCacheFile.
    /// </summary>
    private static int voiceFileCount = 0;

    /// <summary>
    /// Result of the last IsFewStorageCheck that ran to the end; it stays unchanged when that check
    /// returns early because a popup is open.
    /// </summary>
    private static bool isFewStorage = false;
    public static bool IsFewStorage { get => isFewStorage; }


    public static void SetAzureTTSCache(string cacheAudioPath, string voiceFileName)
    {
        //ファイルオープンが出来ない時は、差し戻す。
        FileStream fs = CacheFileOpen();
        // The index is opened before anything else and the method returns if no stream comes back,
        // so the total is never raised without a matching entry.
        if (fs == null)
            return;

        string stringWebApi = WebApiManager.dbgStringConnectionType[(int)PlayData.Instance.isConnectionType];

        //サーバーごとのキャッシュを確認
        int voiceFileSize = PlayerPrefs.GetInt(stringWebApi + "_AzureTTSCacheSize", 0);

        //カンマはファイル名に使えないので、アンダーバーに変更
        voiceFileName = voiceFileName.Replace(",", "_");

        // The comma swap matters because OldVoiceDelete splits each index line on ',' and accepts
        // only two fields. The swapped name is also used to find the file here, so the audio must
        // already be saved under the name with underscores.
        FileInfo file = new FileInfo(cacheAudioPath + "/" + voiceFileName);
        // A missing or empty file leaves both the total and the index untouched; the opened stream
        // is closed before returning.
        if (file == null || !file.Exists || file.Length == 0)
        {
            fs.Close();
            UnityEngine.Debug.Log("音声ファイルキャッシュ：音声ファイルがありません");
            return;   //音声ファイルが見つかりません。
        }
        const float KB = 1024f;

        // Size is floored to whole KB: 1500 bytes count as 1 KB, and a 900-byte file adds 0 KB but
        // still gets an index entry.
        int voiceFileSizeKB = (int)Math.Floor(file.Length / KB);

        //現在の音声合計サイズ + ボイスファイルサイズ
        int newTotalSize = voiceFileSize + voiceFileSizeKB;
        //音声合計サイズ値をサーバごとに保存
        PlayerPrefs.SetInt(stringWebApi + "_AzureTTSCacheSize", newTotalSize);
        UnityEngine.Debug.Log($"音声ファイルキャッシュ：ファイル追加：{voiceFileSize}KB + {voiceFileSizeKB}KB = {newTotalSize}KB");

        //キャッシュファイルにファイル名とファイルサイズ値を追記
        CacheFileAddWrite(fs, voiceFileName, voiceFileSizeKB);

        //開発ログ（音声ファイルカウント）
        voiceFileCount++;

        //純粋なゲームオブジェクト上ののアクティブ・ノンアクティブ状態かつBuildSetting.Debugならオブジェクトを作成
        _ = VoiceCacheDebugLogUpdate(newTotalSize, voiceFileCount.ToString(), voiceFileName);
    }

    /// <summary>
    /// 開発用のデバック音声キャッシュファイルのログ
    /// </summary>
    public async static Task VoiceCacheDebugLogUpdate(int? newTotalSize, string voiceFileCount, string voiceFileName, System.Collections.Generic.Dictionary<string, int> fileDic = null)
    {
        // Awaits the free-space reading, then passes it with the given values to
        // ShowVoiceCacheDebugLog, which does nothing unless the debug flags are set.
        ShowVoiceCacheDebugLog(await GetFreeDiscSpaceKB(), newTotalSize, voiceFileCount, voiceFileName , fileDic);
    }

    /// <summary>
    /// 音声ファイル合計キャッシュサイズが設定値を超えていたら、音声ファイル削除
    /// </summary>
    public static void OldVoiceDelete(string cacheAudioPath, AudioDataStream audioDataStream = null, bool isOptionSetting = false)
    {

        // Without a stream, the stored total alone is compared with the limit; with a stream, the
        // stream's size is added first, so the check also covers audio not yet saved.
        string stringWebApi = WebApiManager.dbgStringConnectionType[(int)PlayData.Instance.isConnectionType];
        int currentVoiceFileSize = PlayerPrefs.GetInt(stringWebApi + "_AzureTTSCacheSize", 0);

        //ファイル作ってないからキャッシュも存在しない
        if (audioDataStream == null)
        {
            // With a limit of 10000 KB, a total of 9000 KB returns here, while a total of 10000 KB
            // goes on to delete.
            if (currentVoiceFileSize == 0 || currentVoiceFileSize < PlayData.Instance.VoiceMaxCacheSize)
                return;

            UnityEngine.Debug.Log($"音声ファイルキャッシュ：音声ファイルのキャッシュ設定値を超えています。\r\n音声ファイルサイズ合計：{currentVoiceFileSize}KB >= 音声ファイル設定値：{PlayData.Instance.VoiceMaxCacheSize}KB");
        }
        else
        {
            //バッファ
            byte[] buffer = new byte[1024];
            float audioDataStreamKB = 0;
            const float KB = 1024f;
            // Reads the stream to its end in 1024-byte chunks and adds each chunk's byte count
            // divided by 1024; reads of 1024, 1024 and 512 bytes give 2.5 KB, which is truncated
            // to 2 below.
            for (float i; (i = audioDataStream.ReadData(buffer)) > 0; audioDataStreamKB += i / KB) ;

            UnityEngine.Debug.Log($"音声ファイルキャッシュ：ファイルのサイズ：{(int)audioDataStreamKB}KB");

            //音声ファイル合計キャッシュサイズが設定値を超えていたら、音声ファイル削除
            if (currentVoiceFileSize + (int)audioDataStreamKB < PlayData.Instance.VoiceMaxCacheSize)
                return;

            UnityEngine.Debug.Log($"音声ファイルキャッシュ：音声ファイルのキャッシュ設定値を超えています。\r\n音声ファイルサイズ合計：{currentVoiceFileSize + (int)audioDataStreamKB}KB >= 音声ファイル設定値：{PlayData.Instance.VoiceMaxCacheSize}KB");
        }


        //キャッシュファイルからファイルデータを全て取得
        var writtenFileContent = new System.Collections.Generic.Dictionary<string, int>();

        // With no index file, nothing is listed to delete, so the method returns without changing
        // the total.
        string filePath = GetFileName();
        if (!File.Exists(GetFileName()))
            return;

        foreach (string fileData in File.ReadAllLines(filePath))
        {
            //ファイルデータから、ファイル名とファイルサイズ値取得
            string[] splitFileData = fileData.Split(',');

            int voiceFileSize;
            // Lines that do not split into exactly two fields with a numeric size are logged and
            // skipped; a name listed twice makes Dictionary.Add throw.
            if (splitFileData.Length == 2 && int.TryParse(splitFileData[1], out voiceFileSize))
            {
                writtenFileContent.Add(splitFileData[0], voiceFileSize);
            }
            else
            {
                UnityEngine.Debug.Log("音声ファイルキャッシュ：ファイル名が認識できませんでした。");
            }
        }


        //一気に削除せずに、設定以上の音声ファイル合計サイズ+10%削除

        float cacheSizeToDelete = 0;
        // Option mode trims down to the new limit using the stored total only: a total of 12000 KB
        // with a limit of 10000 KB deletes at least 2000 KB. Otherwise a tenth of the limit is
        // freed, which is 1000 KB for a 10000 KB limit.
        if(isOptionSetting)      //オプションで設定値を下げるとキャッシュサイズの縮小が行われる
        {
            cacheSizeToDelete = (currentVoiceFileSize - PlayData.Instance.VoiceMaxCacheSize );
            UnityEngine.Debug.Log($"音声ファイルキャッシュ：{currentVoiceFileSize} - {PlayData.Instance.VoiceMaxCacheSize} = {cacheSizeToDelete}" );
        }
        else
        {
            cacheSizeToDelete = PlayData.Instance.VoiceMaxCacheSize / 10f;
        }


        string deleteFileNames = "";
        int totalDeleteVoiceFileSize = 0;


        //削除したファイル名をリスト化
        System.Collections.Generic.List<string> writtenFileContentKeyList = new System.Collections.Generic.List<string>();
        //キャッシュファイルから削除した分の容量を減らす

        foreach (var kvp in writtenFileContent)
        {
            // For each entry, the local file is deleted if present and
            // AzureSpeechServiceManager.DeleteFile is called with the entry's name. The entry
            // counts as removed even when the local file was already gone.
            string fileName = cacheAudioPath + "/" + kvp.Key;

            //音声ファイル削除
            if (File.Exists(fileName))
                File.Delete(fileName);

            //Azure内に保存されている音声ファイル削除
            AzureSpeechServiceManager.DeleteFile(kvp.Key);


            //削除したファイル名
            deleteFileNames += fileName + "\r\n";

            //削除したファイルのリスト名
            writtenFileContentKeyList.Add(kvp.Key);

            //削除したファイルサイズ値取得
            totalDeleteVoiceFileSize += kvp.Value;


            //設定値以上合計サイズ削除したら終わり。
            if (totalDeleteVoiceFileSize >= cacheSizeToDelete)
                break;
        }

        // At least one entry is removed whenever the index lists any, because the size check comes
        // after each deletion; a target of 0 removes exactly one.
        UnityEngine.Debug.Log($"音声ファイルキャッシュ：削除したファイル：{writtenFileContentKeyList.Count}\r\n" + deleteFileNames);


        //削除したらファイル中身の持っている情報も削除する。
        foreach (var key in writtenFileContentKeyList)
            writtenFileContent.Remove(key);

        // The count now reflects the index entries that remain, not the files found on disk.
        voiceFileCount = writtenFileContent.Count;


        //ファイルサイズ置き換える
        int newTotalSize = currentVoiceFileSize - totalDeleteVoiceFileSize;

        //音声合計サイズ値をサーバごとに保存
        PlayerPrefs.SetInt(stringWebApi + "_AzureTTSCacheSize", newTotalSize);

        // Only sizes recorded in the index are subtracted: 12000 KB minus 2100 KB deleted leaves
        // 9900 KB.
        UnityEngine.Debug.Log($"音声ファイルキャッシュ：ファイル削除：{currentVoiceFileSize}KB - {totalDeleteVoiceFileSize}KB = {newTotalSize}KB");

        //ファイルデータ自体を置き換える   辞書クラスで中身取得→中身削除→削除したリストの削除をかけて、書き込むを繰り返す
        File.WriteAllText(filePath, string.Empty);

        //キャッシュファイルにファイル名とファイルサイズ値を追記
        FileStream fs = CacheFileOpen();
        // The index was emptied just above, then it is reopened for appending and refilled with
        // the remaining entries, so the removed names disappear from it.
        if (fs != null)
            CacheFileAddWrite(fs, writtenFileContent);

        //開発ログ（音声ファイルカウント）
        if (PlayData.Instance.isDebugBuild && !isOptionSetting)
        {
            Task.Run(async () => await VoiceCacheDebugLogUpdate(newTotalSize, voiceFileCount.ToString(), "", writtenFileContent));
        }
    }

    /// <summary>
    /// 音声ファイルキャッシュのファイルを開く
    /// </summary>
    private static FileStream CacheFileOpen()
    {
        //サーバーごとのキャッシュファイル名取得
        string filePath = GetFileName();

        FileStream fs = null;
        // A missing index file is created, along with its folder if needed; an existing one is
        // opened for appending, so new lines go after the current entries.
        if (!File.Exists(filePath))
        {
            if (!Directory.Exists(GetFolderName() ?? ""))
                Directory.CreateDirectory(GetFolderName() ?? "");

            fs = File.Create(filePath);
            UnityEngine.Debug.Log("音声ファイルキャッシュ：キャッシュファイル作成");
        }
        else
            fs = new FileStream(filePath, FileMode.Append);

        if (fs != null)
            return fs;

        UnityEngine.Debug.Log("音声ファイルキャッシュ：キャッシュファイルが見つかりません");
        return null;
    }

    /// <summary>
    /// キャッシュファイルにファイル名とファイルサイズ値を追記
    /// </summary>
    private static void CacheFileAddWrite(FileStream fs, string voiceFileName, int voiceFileSize)
    {
        // Disposing the StreamWriter also closes fs, so the stream cannot be used afterwards. Each
        // entry ends with \r\n, which File.ReadAllLines splits on.
        using (StreamWriter sw = new StreamWriter(fs))
        {
            sw.Write($"{voiceFileName},{voiceFileSize}\r\n");
        }
        fs.Close();
    }

    /// <summary>
    /// Writes one line per remaining entry in the same name,sizeKB format; OldVoiceDelete empties
    /// the file beforehand so no entry is written twice.
    /// </summary>
    private static void CacheFileAddWrite(FileStream fs, System.Collections.Generic.Dictionary<string, int> dictionary)
    {
        using (StreamWriter sw = new StreamWriter(fs))
        {
            foreach (var kvp in dictionary)
            {
                sw.Write($"{kvp.Key},{kvp.Value}\r\n");
            }
        }
        fs.Close();
    }


    /// <summary>
    /// 端末の空き容量が不足してないかをチェック
    /// </summary>
    public static async Task IsFewStorageCheck()
    {
        //ポップアップ出しているならもう出しているので、再度出さないようにする
        if (PopupManager.IsExistPopUp())
            return;


        // The threshold is 1048576 KB plus the cache limit: with a 102400 KB limit it is 1150976
        // KB, so 900000 KB free triggers the popup and sets isFewStorage.
        if (await GetFreeDiscSpaceKB()< (systemUseKB + PlayData.Instance.VoiceMaxCacheSize)) //1048576
        {
            // The popup style follows IsEnvisionFlag, and each variant's button releases its own
            // popup.
            if (PlayData.Instance.IsEnvisionFlag)
            {
                PopupManager.GetEnvision_OkMediumPopup()
                        .GetComponent<Envision_PopupController>()
                        .DataRepair("音声再生", "音声を再生できません。", "端末の空き容量が不足していますので、不要なデータを削除して再度お試しください。", () =>
                        {
                            PopupManager.ReleasePopupEnvision_OkMedium();
                        });
            }
            else
            {
                PopupManager.GetOkPopupSmall("音声を再生できません。\r\n端末の空き容量が不足していますので、不要なデータを削除して再度お試しください。", () => PopupManager.ReleasePopup());
            }
            isFewStorage = true;
        }     
        else 
            isFewStorage = false;
        
    }

    /// <summary>
    /// 端末の空き容量を取得
    /// </summary>
    /// <returns></returns>
    private async static Task<long> GetFreeDiscSpaceKB()
    {
        // Nothing is awaited inside, so the result is computed synchronously; bytes are divided by
        // 1024 and truncated to whole KB.
        const float BYTE_TO_KB = 1024f;
        // The drive holding the cache folder is checked; where no drive matches, free space reads
        // as 0.
        DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(x => x.IsReady && x.Name==Path.GetPathRoot(GetFolderName()));
        // A 0 from here is below any threshold in IsFewStorageCheck, so storage is then reported
        // as low.
        if (drive != null)
            return (long)(drive.AvailableFreeSpace / BYTE_TO_KB);
        return 0;
    }

    /// <summary>
    /// サーバーごとのキャッシュファイル名取得
    /// </summary>
    private static string GetFileName()
    {
        // Each server gets its own index file, AudioCacheFile/AzureTTSCache_ followed by the
        // server string, matching the per-server PlayerPrefs total.
        string stringWebApi = WebApiManager.dbgStringConnectionType[(int)PlayData.Instance.isConnectionType];

        return GetFolderName() + "/AzureTTSCache_" + stringWebApi;
    }

    /// <summary>
    /// キャッシュファイルのフォルダ名取得
    /// </summary>
    private static string GetFolderName()
    {
        return Project.Common.FileUtil.GetCachePath() + "/AudioCacheFile";
    }

    /// <summary>
    /// 音声ファイルのキャッシュファイルのみ削除(作成した音声ファイルは削除しない)
    /// </summary>
    public static void DeleteCacheFile()
    {
        string stringWebApi = WebApiManager.dbgStringConnectionType[(int)PlayData.Instance.isConnectionType];

        //フォルダ名特定
        string folderName = GetFolderName();       

        // The whole folder goes, along with every index file in it, but only the current server's
        // PlayerPrefs total is reset to 0.
        if (Directory.Exists(folderName))
        {
            Directory.Delete(folderName, true); //中身のファイルごと、フォルダ削除
            PlayerPrefs.SetInt(stringWebApi + "_AzureTTSCacheSize", 0);
            voiceFileCount = 0;
            UnityEngine.Debug.Log($"音声ファイルキャッシュ：音声ファイルキャッシュ削除");
        }
    }


    /// <summary>
    /// 音声キャッシュファイルのログを更新
    /// </summary>
    /// <param name = "deviceStrogeKB" >空き容量KB</param>
    /// <param name="voiceCacheKB">音声ファイル合計キャッシュKB</param>
    private static void ShowVoiceCacheDebugLog(long? deviceStrogeKB, int? voiceCacheKB, string voiceFileNumText , string fileName = "", System.Collections.Generic.Dictionary<string, int> fileDic = null)
    {
        // Does nothing outside debug builds with the voice-cache log enabled; the overlay is found
        // by its full hierarchy path under the canvas.
        if(PlayData.Instance.isDebugBuild && PlayData.Instance.isDebugVoiceCacheLog)
        {
            if (GameObject.Find("uGuiCanvas/Main/LetterBox/VoiceCacheLog") == null)
            {
                // The first call creates the overlay from the VoiceCacheLog resource. Stripping
                // (Clone) from its name lets the later Find by path succeed, so the overlay is
                // created only once.
                var gameObject = UnityEngine.Object.Instantiate((GameObject)Resources.Load("VoiceCacheLog"), new Vector3(-10, -30, 0), Quaternion.identity);
                gameObject.transform.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
                gameObject.name = gameObject.name.Replace("(Clone)", "");

                if (gameObject.TryGetComponent(out _debugVoiceCacheLog))
                {
                    // On creation the overlay is filled from the stored total and the index file
                    // rather than the voiceCacheKB argument, and voiceFileCount is reset to the
                    // index entry count.
                    int voiceFileSize = PlayerPrefs.GetInt(WebApiManager.dbgStringConnectionType[(int)PlayData.Instance.isConnectionType] + "_AzureTTSCacheSize", 0);

                    //起動時用のファイル取得処理
                    var writtenFileContent = new System.Collections.Generic.Dictionary<string, int>();
                    if (File.Exists(GetFileName()))
                    {
                        //ファイル探して、所定のファイルが存在していたら中身全てを確認
                        foreach (string fileData in File.ReadAllLines(GetFileName()))
                        {
                            //ファイルデータから、ファイル名とファイルサイズ値取得
                            string[] splitFileData = fileData.Split(',');

                            int voiceFileSize2;
                            if (splitFileData.Length == 2 && int.TryParse(splitFileData[1], out voiceFileSize2))
                            {
                                writtenFileContent.Add(splitFileData[0], voiceFileSize2);
                            }
                        }
                        voiceFileCount = writtenFileContent.Count;
                    }
                    //ファイル情報をいれる
                    _debugVoiceCacheLog.SetContent(writtenFileContent);

                    //情報を入れる
                    _debugVoiceCacheLog.Set(deviceStrogeKB == null ? 0 : deviceStrogeKB, voiceFileSize, voiceFileCount.ToString());
                }
            }
            else
            {
                var gameObject = GameObject.Find("uGuiCanvas/Main/LetterBox/VoiceCacheLog");
                if (gameObject.TryGetComponent(out _debugVoiceCacheLog))
                {
                    // Later calls show either the single added file name or the remaining entries
                    // after a deletion, then update the totals with the given values.
                    if(fileName != "")
                        _debugVoiceCacheLog.SetContent(fileName);
                    else if (fileDic != null)
                        _debugVoiceCacheLog.SetContent(fileDic);

                    //情報を入れる
                    _debugVoiceCacheLog.Set(deviceStrogeKB, voiceCacheKB, voiceFileNumText);
                }                  
            }

        }
    }
}
