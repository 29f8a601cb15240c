// Stand-in for the feedback upload page (http://feedback.example/upload.php) that StartScene.DoSubmit
// posts to: takes the form (email, appver, file, des), Base64-decodes and inflates the attached save,
// stores the report in the reports folder and answers {"err":0}.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WebStandIn
{
    public static class Feedback
    {
        /// <summary>The form lacks one of its four fields.</summary>
        public const int ErrMissingField = 1;
        /// <summary>The attached save is not Base64 of zlib data.</summary>
        public const int ErrBadSave = 2;

        static readonly object s_lock = new object();

        public static void Map(Dictionary<string, Func<Request, string>> routes, string folder)
        {
            routes["/upload.php"] = r => Upload(r, folder);
        }

        /// <summary>Stores report N as N.json (the fields) and, when a save is attached, N.save
        /// (the save as the game reads it).</summary>
        static string Upload(Request r, string folder)
        {
            foreach (string field in new[] { "email", "appver", "file", "des" })
                if (!r.Form.ContainsKey(field)) return "{\"err\":" + ErrMissingField + "}";
            byte[] save = null;
            if (r.Form["file"] != "")
            {
                try
                {
                    using var z = new ZLibStream(new MemoryStream(Convert.FromBase64String(r.Form["file"])), CompressionMode.Decompress);
                    using var m = new MemoryStream();
                    z.CopyTo(m);
                    save = m.ToArray();
                }
                catch (Exception e) when (e is FormatException || e is InvalidDataException)
                {
                    return "{\"err\":" + ErrBadSave + "}";
                }
            }
            lock (s_lock)
            {
                Directory.CreateDirectory(folder);
                int n = Directory.GetFiles(folder, "*.json").Length + 1;
                var report = new Dictionary<string, string>
                {
                    ["email"] = r.Form["email"], ["appver"] = r.Form["appver"], ["des"] = r.Form["des"],
                    ["save"] = save == null ? null : n + ".save", ["time"] = DateTime.Now.ToString("s"),
                };
                if (save != null) File.WriteAllBytes(Path.Combine(folder, n + ".save"), save);
                File.WriteAllText(Path.Combine(folder, n + ".json"), JsonSerializer.Serialize(report,
                    new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            }
            return "{\"err\":0}";
        }
    }
}
