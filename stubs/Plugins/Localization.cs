// Stand-in for the localisation plug-in (I2.Loc): English texts only, read from Localization.json
// (a flat {"term": "text"} object) in the application's base directory.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        static Dictionary<string, string> texts;

        // The English text of a term, or the term itself when it is unknown.
        public static string Get(string term)
        {
            if (term == null)
                return null;
            if (texts == null)
                texts = Load();
            return texts.TryGetValue(term, out string text) ? text : term;
        }

        static Dictionary<string, string> Load()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization.json");
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }
    }

    // Puts the text of its term into the Text on the same GameObject.
    public class Localize : MonoBehaviour
    {
        public string Term;

        public void SetTerm(string term)
        {
            Term = term;
            Apply();
        }

        void OnEnable()
        {
            Apply();
        }

        void Start()
        {
            Apply();
        }

        void Apply()
        {
            if (string.IsNullOrEmpty(Term))
                return;
            Text text = GetComponent<Text>();
            if (text != null)
                text.text = ScriptLocalization.Get(Term);
        }
    }
}
