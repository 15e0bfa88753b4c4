// Stand-in for the app's web API server: the speech-to-text endpoint (a transcription API: a multipart upload
// of a recording with its model → {"text": ...}). The stand-in has no speech model: it reads back what was said
// from the recording, where the recogniser stand-in writes it (the WAV file's LIST/INFO comment, ICMT); a
// recording without it is silence.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class TranscriptionApi
    {
        /// <summary>multipart/form-data: file (WAV), model, [prompt, language, response_format] → {"text": what was said}.</summary>
        public static RawReply Transcribe(RawRequest r)
        {
            if (r.Method != "POST") return RawReply.Error(405, "POST expected");
            string boundary = Boundary(r.Header("Content-Type"));
            if (boundary == null) return RawReply.Error(400, "multipart/form-data expected");
            Dictionary<string, byte[]> fields = Fields(r.Body, boundary);
            if (!fields.TryGetValue("file", out byte[] file) || file.Length == 0) return RawReply.Error(400, "file is required");
            // Any non-empty model is accepted here and never checked or used, unlike the public
            // transcription API, which rejects a model name it does not know.
            if (!fields.TryGetValue("model", out byte[] model) || model.Length == 0) return RawReply.Error(400, "model is required");
            string text = SpokenText(file);
            if (text == null) return RawReply.Error(400, "file is not a WAV recording");
            // The answer is always a JSON object holding text alone: prompt, language and
            // response_format are ignored, whereas the public API answers with plain text, SRT or
            // VTT when response_format asks for them.
            return new RawReply(200, new JObject { ["text"] = text });
        }

        private static string Boundary(string contentType)
        {
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)) return null;
            foreach (string param in contentType.Split(';'))
            {
                string p = param.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)) return p.Substring("boundary=".Length).Trim('"');
            }
            return null;
        }

        /// <summary>The form's fields by name: each part's body between its headers and the next delimiter.</summary>
        private static Dictionary<string, byte[]> Fields(byte[] body, string boundary)
        {
            var fields = new Dictionary<string, byte[]>();
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int at = IndexOf(body, delimiter, 0);
            while (at >= 0)
            {
                int headersStart = at + delimiter.Length;
                if (headersStart + 2 <= body.Length && body[headersStart] == '-' && body[headersStart + 1] == '-') break;
                int headersEnd = IndexOf(body, headerEnd, headersStart);
                if (headersEnd < 0) break;
                int contentStart = headersEnd + headerEnd.Length;
                int contentEnd = IndexOf(body, nextDelimiter, contentStart);
                if (contentEnd < 0) break;
                string name = FieldName(Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart));
                if (name != null)
                {
                    var content = new byte[contentEnd - contentStart];
                    Array.Copy(body, contentStart, content, 0, content.Length);
                    fields[name] = content;
                }
                at = contentEnd + 2;
            }
            return fields;
        }

        private static string FieldName(string headers)
        {
            foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (string param in line.Split(';'))
                {
                    string p = param.Trim();
                    if (p.StartsWith("name=", StringComparison.OrdinalIgnoreCase)) return p.Substring("name=".Length).Trim('"');
                }
            }
            return null;
        }

        /// <summary>What was said into the WAV recording (its ICMT comment; "" when it has none); null when it is not a WAV file.</summary>
        private static string SpokenText(byte[] wav)
        {
            if (wav.Length < 12 || Tag(wav, 0) != "RIFF" || Tag(wav, 8) != "WAVE") return null;
            for (int pos = 12; pos + 8 <= wav.Length;)
            {
                string id = Tag(wav, pos);
                int size = Math.Min(BitConverter.ToInt32(wav, pos + 4), wav.Length - pos - 8);
                if (id == "LIST" && size >= 4 && Tag(wav, pos + 8) == "INFO")
                {
                    for (int sub = pos + 12; sub + 8 <= pos + 8 + size;)
                    {
                        int subSize = Math.Min(BitConverter.ToInt32(wav, sub + 4), pos + 8 + size - sub - 8);
                        if (Tag(wav, sub) == "ICMT") return Encoding.UTF8.GetString(wav, sub + 8, subSize).TrimEnd('\0').Trim();
                        sub += 8 + subSize + (subSize & 1);
                    }
                }
                pos += 8 + size + (size & 1);
            }
            return "";
        }

        private static string Tag(byte[] b, int at) => Encoding.ASCII.GetString(b, at, 4);

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (int i = Math.Max(0, from); i + needle.Length <= haystack.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
