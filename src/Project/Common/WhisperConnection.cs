using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Project.Common
{
    /// <summary>
    /// The client of the speech-to-text API (a transcription endpoint at the URL that PlayData.GetApiNameSTT
    /// gives: a multipart upload of the recording, a JSON answer {"text": ...}): keeps the text heard, and judges
    /// it against the expected answers.
    /// </summary>
    public class WhisperConnection
    {
        [Serializable]
        private class TranscriptionResponse
        {
            public string text;
        }

        private const string MODEL = "speech-to-text";
        private const string LANGUAGE = "en";
        private const int TIME_OUT = 30;

        /// <summary>The text the last request heard; "" when it failed.</summary>
        public string WhisperText { get; private set; } = "";

        /// <summary>Transcribes the recording, the expected answers given as the prompt; the text goes to WhisperText.</summary>
        public IEnumerator WhisperRequest(string wavPath, List<string> answers)
        {
            WhisperText = "";
            if (!File.Exists(wavPath))
            {
                Debug.Log("Whisper: 録音ファイルがありません。" + wavPath);
                yield break;
            }
            using (UnityWebRequest request = CreateRequest(PlayData.Instance.GetApiNameSTT(), wavPath, answers))
            {
                yield return request.SendWebRequest();
                if (request.error != null)
                {
                    Debug.Log("Whisper: " + request.error);
                    yield break;
                }
                WhisperText = ParseText(request.downloadHandler.text);
            }
            Debug.Log("Whisper: " + WhisperText);
        }

        /// <summary>
        /// Transcribes the recording at the API (apiName: its URL) with the prompts, and returns the text heard.
        /// Throws TimeoutException when the API does not answer in time, and UnityWebRequestException when the
        /// request fails.
        /// </summary>
        public async UniTask<string> RequestAsync(string apiName, string wavPath, List<string> prompts)
        {
            using (UnityWebRequest request = CreateRequest(apiName, wavPath, prompts))
            {
                try
                {
                    await request.SendWebRequest();
                }
                catch (UnityWebRequestException e) when (e.Error == "Request timeout")
                {
                    throw new TimeoutException(e.Message, e);
                }
                WhisperText = ParseText(request.downloadHandler.text);
                return WhisperText;
            }
        }

        /// <summary>
        /// The index of the expected answer that was said (letters and digits, case and spacing aside): judged on
        /// the transcription, or on the recogniser's text when there is no transcription; -1 when none matches.
        /// </summary>
        public int CheckAnser(List<string> answers, string whisperText, string juliusText)
        {
            string said = Normalize(string.IsNullOrEmpty(whisperText) ? juliusText : whisperText);
            if (said.Length == 0 || answers == null)
            {
                return -1;
            }
            for (int i = 0; i < answers.Count; i++)
            {
                if (Normalize(answers[i]) == said)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>A multipart/form-data POST of the recording (file), the model, the language and the prompt.</summary>
        private static UnityWebRequest CreateRequest(string url, string wavPath, List<string> prompts)
        {
            string boundary = "----FormBoundary" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            AddField(body, boundary, "model", MODEL);
            AddField(body, boundary, "language", LANGUAGE);
            AddField(body, boundary, "response_format", "json");
            if (prompts != null && prompts.Count > 0)
            {
                AddField(body, boundary, "prompt", string.Join(" ", prompts));
            }
            Write(body, "--" + boundary + "\r\n"
                + "Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(wavPath) + "\"\r\n"
                + "Content-Type: audio/wav\r\n\r\n");
            byte[] wav = File.ReadAllBytes(wavPath);
            body.Write(wav, 0, wav.Length);
            Write(body, "\r\n--" + boundary + "--\r\n");

            var request = new UnityWebRequest(url, "POST");
            request.uploadHandler = new UploadHandlerRaw(body.ToArray());
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=" + boundary);
            request.timeout = TIME_OUT;
            return request;
        }

        private static void AddField(MemoryStream body, string boundary, string name, string value)
        {
            Write(body, "--" + boundary + "\r\n"
                + "Content-Disposition: form-data; name=\"" + name + "\"\r\n\r\n"
                + value + "\r\n");
        }

        private static void Write(MemoryStream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }

        private static string ParseText(string json)
        {
            TranscriptionResponse response = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<TranscriptionResponse>(json);
            return response?.text?.Trim() ?? "";
        }

        /// <summary>Upper-case words of letters and digits, one space apart.</summary>
        private static string Normalize(string text)
        {
            var result = new StringBuilder();
            bool space = false;
            foreach (char c in (text ?? "").ToUpperInvariant())
            {
                if (char.IsLetterOrDigit(c))
                {
                    if (space && result.Length > 0)
                    {
                        result.Append(' ');
                    }
                    result.Append(c);
                    space = false;
                }
                else if (char.IsWhiteSpace(c))
                {
                    space = true;
                }
            }
            return result.ToString();
        }
    }
}
