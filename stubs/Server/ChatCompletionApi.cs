// Stand-in for the AI services' chat completion endpoint (the conversation and the feedback models): a JSON
// request {model, messages: [{role, content}], temperature?, logit_bias?} with the key as a bearer token →
// {id, object, created, model, choices: [{index, finish_reason, message: {role, content}}], usage}. The stand-in
// has no language model: it answers from the request as the prompts ask. A conversation's reply takes up the
// learner's last words and asks the next question of the system prompt (its sentences ending in "?", one a reply,
// in order), as the JSON the app parses ({"text", "emotion"}); a feedback request (lines QUESTION: and ANSWER:)
// scores the answer (SG by its length, SC by its words found in the question) with feedback (FB), a correction
// (CR) and another way to say it (OE), changed words marked _so_; a translation request (lines USER:, AI:, FB:,
// CR:, OE:) gives each text's Japanese: the stand-in's own phrases from its table, any other text marked (訳).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class ChatCompletionApi
    {
        static readonly string[] FieldNames = { "QUESTION", "ANSWER", "USER", "AI", "FB", "CR", "OE" };

        static readonly HashSet<string> StopWords = new HashSet<string>
        {
            "a", "an", "the", "do", "does", "did", "you", "your", "i", "my", "me", "is", "are", "am", "was", "were", "to", "of",
            "in", "on", "at", "it", "and", "or", "what", "why", "how", "where", "when", "who", "which", "that", "this", "be", "for", "with",
        };

        static readonly Dictionary<string, string> PersonSwap = new Dictionary<string, string>
        {
            { "i", "you" }, { "me", "you" }, { "my", "your" }, { "mine", "yours" }, { "myself", "yourself" }, { "am", "are" },
            { "i'm", "you're" }, { "we", "you" }, { "our", "your" }, { "us", "you" },
        };

        static readonly string[] PositiveWords = { "like", "love", "enjoy", "fun", "happy", "great", "good", "nice" };

        const string FbExcellent = "Excellent! Your answer was clear and complete.";
        const string FbGood = "Good answer! Try adding a reason.";
        const string FbTry = "Nice try. Answer in a full sentence.";
        const string FbShort = "Try to answer the question in a sentence.";
        const string FbUnknown = "I could not understand the answer.";

        /// <summary>The Japanese of the stand-in's own phrases, and of the app's closing line.</summary>
        static readonly Dictionary<string, string> Japanese = new Dictionary<string, string>
        {
            { FbExcellent, "すばらしい！はっきりとした、よくまとまった答えでした。" },
            { FbGood, "よい答えです！理由も加えてみましょう。" },
            { FbTry, "よくがんばりました。文の形で答えてみましょう。" },
            { FbShort, "質問に文で答えてみましょう。" },
            { "Thank you for chatting with me!", "話してくれてありがとう！" },
        };

        /// <summary>POST, the bearer key, {model, messages} → the completion; a wrong key 401, a bad request 400.</summary>
        public static RawReply Complete(RawRequest r)
        {
            if (r.Method != "POST") return RawReply.Error(405, "POST expected");
            string key = r.State.AiApi.Key;
            if (string.IsNullOrEmpty(key) || r.Header("Authorization") != "Bearer " + key)
            {
                return new RawReply(401, new JObject { ["error"] = new JObject { ["message"] = "Incorrect API key provided.", ["code"] = "invalid_api_key" } });
            }
            JObject body;
            try { body = JObject.Parse(Encoding.UTF8.GetString(r.Body)); }
            catch (JsonException) { return RawReply.Error(400, "a JSON body is expected"); }
            string model = (string)body["model"];
            var messages = (body["messages"] as JArray)?.Select(m => (role: (string)m["role"] ?? "", content: (string)m["content"] ?? "")).ToList();
            if (string.IsNullOrEmpty(model) || messages == null || messages.Count == 0) return RawReply.Error(400, "model and messages are required");

            string lastUser = messages.LastOrDefault(m => m.role == "user").content ?? "";
            Dictionary<string, string> fields = Fields(lastUser);
            string content;
            if (fields.ContainsKey("ANSWER")) content = Feedback(TextOf(fields.TryGetValue("QUESTION", out string q) ? q : ""), fields["ANSWER"]);
            else if (fields.ContainsKey("USER") && fields.ContainsKey("AI")) content = Translation(fields);
            else content = Conversation(messages);

            int promptTokens = messages.Sum(m => Words(m.content).Count);
            int completionTokens = Words(content).Count;
            return new RawReply(200, new JObject
            {
                ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                ["object"] = "chat.completion",
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["model"] = model,
                ["choices"] = new JArray(new JObject
                {
                    ["index"] = 0,
                    ["finish_reason"] = "stop",
                    ["message"] = new JObject { ["role"] = "assistant", ["content"] = content },
                }),
                ["usage"] = new JObject { ["prompt_tokens"] = promptTokens, ["completion_tokens"] = completionTokens, ["total_tokens"] = promptTokens + completionTokens },
            });
        }

        /// <summary>The lines "NAME: value" of a prompt, for the names the stand-in reads.</summary>
        static Dictionary<string, string> Fields(string prompt)
        {
            var fields = new Dictionary<string, string>();
            foreach (string line in prompt.Replace("\r", "").Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                if (FieldNames.Contains(name) && !fields.ContainsKey(name)) fields[name] = line.Substring(colon + 1).Trim();
            }
            return fields;
        }

        /// <summary>The text of a line: a reply kept as its JSON gives its "text".</summary>
        static string TextOf(string line)
        {
            if (line.StartsWith("{"))
            {
                try { return (string)JObject.Parse(line)["text"] ?? line; }
                catch (JsonException) { }
            }
            return line;
        }

        static List<string> Words(string text) => Regex.Matches(text ?? "", "[A-Za-z']+").Cast<Match>().Select(m => m.Value).ToList();

        // ---- the conversation ----

        /// <summary>
        /// The opening (no learner line yet): a greeting with the name the prompt gives ("You are NAME") and the first
        /// question; then each reply takes up the learner's words and asks the question after those already asked.
        /// </summary>
        static string Conversation(List<(string role, string content)> messages)
        {
            string prompt = messages[0].content;
            List<string> questions = Regex.Matches(prompt, @"[^.!?:]*\?").Cast<Match>().Select(m => m.Value.Trim()).Where(m => m.Length > 1).ToList();
            Match name = Regex.Match(prompt, @"You are (\w+)");
            int asked = messages.Count(m => m.role == "assistant");
            string learner = messages.Count > 1 && messages[messages.Count - 1].role == "user" ? messages[messages.Count - 1].content.Trim() : null;

            string text;
            int emotion;
            if (learner == null)
            {
                text = "Hello! I'm " + (name.Success ? name.Groups[1].Value : "your partner") + ". " + (questions.Count > 0 ? questions[0] : "Let's talk in English.");
                emotion = 0;
            }
            else
            {
                string next = asked < questions.Count ? questions[asked] : "It was nice talking with you.";
                text = TakeUp(learner) + " " + next;
                List<string> words = Words(learner).Select(w => w.ToLowerInvariant()).ToList();
                emotion = learner.EndsWith("?") ? 1 : words.Any(w => PositiveWords.Contains(w)) ? 2 : 4;
            }
            return JsonConvert.SerializeObject(new JObject { ["text"] = text, ["emotion"] = emotion }, Formatting.None);
        }

        /// <summary>The learner's words said back ("I like tennis" → "Oh, you like tennis!"); a question is welcomed.</summary>
        static string TakeUp(string learner)
        {
            if (learner.EndsWith("?")) return "Good question!";
            string[] words = learner.TrimEnd('.', '!', ' ').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "I see.";
            var said = words.Select(w => PersonSwap.TryGetValue(w.ToLowerInvariant(), out string swapped) ? swapped : w).ToList();
            if (!PersonSwap.ContainsKey(words[0].ToLowerInvariant())) said[0] = char.ToLowerInvariant(said[0][0]) + said[0].Substring(1);
            return "Oh, " + string.Join(" ", said) + "!";
        }

        // ---- feedback ----

        /// <summary>
        /// SG (grammar) by the answer's length (six words or more 5, four or five 4, else its word count), SC
        /// (content) 1 and 2 more for each of its words (other than the commonest) found in the question, at most 5;
        /// FB by their sum; CR the answer with a capital and an end mark where it lacked them; OE another way to say it.
        /// An answer without words can't be scored: only FB.
        /// </summary>
        static string Feedback(string question, string answer)
        {
            List<string> words = Words(answer);
            if (words.Count == 0)
            {
                return JsonConvert.SerializeObject(new JObject { ["FB"] = FbUnknown }, Formatting.None);
            }
            int sg = words.Count >= 6 ? 5 : words.Count >= 4 ? 4 : words.Count;
            var asked = new HashSet<string>(Words(question).Select(w => w.ToLowerInvariant()));
            int matches = words.Select(w => w.ToLowerInvariant()).Where(w => !StopWords.Contains(w)).Distinct().Count(asked.Contains);
            int sc = Math.Min(5, 1 + 2 * matches);
            int total = sg + sc;
            string fb = total >= 9 ? FbExcellent : total >= 6 ? FbGood : total >= 3 ? FbTry : FbShort;
            return JsonConvert.SerializeObject(new JObject
            {
                ["SG"] = sg,
                ["SC"] = sc,
                ["FB"] = fb,
                ["CR"] = Correction(answer.Trim()),
                ["OE"] = OtherExpression(answer.Trim()),
            }, Formatting.None);
        }

        /// <summary>The answer with its first letter a capital and an end mark, each change marked; "" when it needs none.</summary>
        static string Correction(string answer)
        {
            string corrected = answer;
            bool changed = false;
            if (char.IsLower(corrected[0]))
            {
                corrected = "_" + char.ToUpperInvariant(corrected[0]) + "_" + corrected.Substring(1);
                changed = true;
            }
            if (!".!?".Contains(corrected[corrected.Length - 1]))
            {
                corrected += "_._";
                changed = true;
            }
            return changed ? corrected : "";
        }

        /// <summary>"like" said more strongly, else a thought added; the change marked.</summary>
        static string OtherExpression(string answer)
        {
            string body = answer.TrimEnd('.', '!', '?', ' ');
            Match like = Regex.Match(body, @"\blike\b", RegexOptions.IgnoreCase);
            if (like.Success) return body.Substring(0, like.Index) + "_really enjoy_" + body.Substring(like.Index + like.Length) + ".";
            return body + "_, and I think it is great_.";
        }

        // ---- translation ----

        static string Translation(Dictionary<string, string> fields)
        {
            var reply = new JObject();
            foreach (string name in new[] { "USER", "AI", "FB", "CR", "OE" })
            {
                if (fields.TryGetValue(name, out string text)) reply[name] = ToJapanese(TextOf(text));
            }
            return JsonConvert.SerializeObject(reply, Formatting.None);
        }

        static string ToJapanese(string text)
        {
            if (text.Length == 0) return "";
            if (Japanese.TryGetValue(text, out string japanese)) return japanese;
            if (Regex.IsMatch(text, @"[\p{IsHiragana}\p{IsKatakana}\p{IsCJKUnifiedIdeographs}]")) return text;
            return "（訳）" + text;
        }
    }
}
