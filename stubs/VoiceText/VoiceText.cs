// Stand-in for the VoiceText speech engine: it writes a voice file (WAV) for a text, silent 16 kHz 16-bit mono
// samples whose length follows the text (SecondsPerCharacter a character), and plays it on an AudioSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Project.Common
{
    public static class VoiceText
    {
        /// <summary>How long the engine takes to say one character, in seconds.</summary>
        public const float SecondsPerCharacter = 0.06f;
        private const int RATE = 16000;
        private const int HEADER_BYTES = 44;

        /// <summary>The voice files made since the list was last cleared, oldest first.</summary>
        public static List<string> VoiceFileList = new List<string>();
        public static string ErrorMessage = "";
        /// <summary>Set once the voice database's load has been tried.</summary>
        public static bool VoiccTextInitStartText;
        /// <summary>Set when the voice database loaded.</summary>
        public static bool VoiccTextInitStartTextStatus;

        private static string s_lastPath = "";

        /// <summary>Loads the voices; the stand-in's voices are built in, so this always succeeds.</summary>
        public static bool LoadVoiceDB() => true;

        /// <summary>Writes the text's voice file (fileName.wav in the engine's folder); false for an empty text.</summary>
        public static bool CreateVoiceFile(string actor, string text, string fileName)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(fileName))
            {
                ErrorMessage = "発話する文章がありません。";
                return false;
            }
            string path = Path.Combine(Folder(), fileName + ".wav");
            int dataBytes = (int)(text.Length * SecondsPerCharacter * RATE) * 2;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(HEADER_BYTES - 8 + dataBytes);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(RATE);
                w.Write(RATE * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataBytes);
                w.Write(new byte[dataBytes]);
            }
            VoiceFileList.Remove(path);
            VoiceFileList.Add(path);
            s_lastPath = path;
            return true;
        }

        /// <summary>The voice file made last.</summary>
        public static string GetVoiceFilePath() => s_lastPath;

        /// <summary>The length in seconds of the last file in VoiceFileList; 0 when the list is empty.</summary>
        public static float GetPlayTime()
        {
            if (VoiceFileList.Count == 0) return 0f;
            var file = new FileInfo(VoiceFileList[VoiceFileList.Count - 1]);
            return file.Exists ? (file.Length - HEADER_BYTES) / (RATE * 2f) : 0f;
        }

        /// <summary>Makes the text's voice and plays it on the source to its end; playAction runs when it starts,
        /// errorAction when there is nothing to play.</summary>
        public static IEnumerator PlayVoice(string actor, string text, AudioSource audio, Action playAction, Action errorAction)
        {
            if (audio == null || !CreateVoiceFile(actor, text, "voice"))
            {
                errorAction?.Invoke();
                yield break;
            }
            AudioClip clip = null;
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + s_lastPath, AudioType.WAV))
            {
                yield return request.SendWebRequest();
                if (request.error == null) clip = DownloadHandlerAudioClip.GetContent(request);
            }
            if (clip == null)
            {
                errorAction?.Invoke();
                yield break;
            }
            audio.clip = clip;
            audio.Play();
            playAction?.Invoke();
            while (audio.isPlaying) yield return null;
        }

        /// <summary>Deletes the voice files made and empties the list.</summary>
        public static void EndVoiceTextFile()
        {
            foreach (string path in Directory.GetFiles(Folder())) File.Delete(path);
            VoiceFileList.Clear();
            s_lastPath = "";
        }

        private static string Folder()
        {
            string folder = Path.Combine(Application.temporaryCachePath, "VoiceText");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
