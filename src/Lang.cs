using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Traqueur
{
    /// <summary>
    /// The mod's own languages for its in-game texts, picked independently of the config file.
    ///
    /// A plain string per language. English doubles as the fallback: an unknown or empty code is English.
    ///
    /// NAMES ONLY: the HasMessages constant stays false.
    /// </summary>
    internal static class Lang
    {
        /// <summary>Codes offered in the selector, and accepted from it.</summary>
        internal static readonly string[] Codes =
        {
            "en", "fr", "de", "es", "es-419", "it", "pt", "pt-BR", "ru", "uk", "pl", "tr", "ja", "ko",
            "zh-Hans", "zh-Hant", "ar", "da", "fi", "sv", "th",
        };

        /// <summary>
        /// Null until Bind runs; Code reads a null entry as "Auto".
        /// </summary>
        internal static ConfigEntry<string> Cfg;

        internal const bool HasMessages = false;

        /// <summary>
        /// "Auto" follows the game's own language selection (the same one its localization uses): whatever the
        /// player picks in the game's options decides the in-game texts too, without a config edit.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            // "Auto" comes first, then every code. The list validator only accepts these values,
            // so a code added to Codes becomes selectable here automatically.
            var opts = new List<string> { "Auto" };
            opts.AddRange(Codes);
            Cfg = config.Bind("Language", "Language", "Auto",
                new ConfigDescription("Language of this monster's in-game texts (its name when grabbed). Auto = the game's language (English if the game's language is not one of these).",
                    new AcceptableValueList<string>(opts.ToArray())));
        }

        /// <summary>
        /// Cached result of Code. codeAt starts far in the past so that the first read always
        /// resolves it.
        /// </summary>
        static string code = "en";
        static float codeAt = -99f;
        static float nextTick;

        /// <summary>
        /// Keeps the enemy name of every instance in the selected language, checked four times a second.
        /// </summary>
        internal static void Tick()
        {
            // Throttled to four runs a second, on unscaled time, so a paused game does not stop
            // it.
            if (Time.unscaledTime < nextTick) return;
            nextTick = Time.unscaledTime + 0.25f;
            try
            {
                string name = Name;
                foreach (var ai in TraqueurAI.All)
                {
                    // Unity's bool conversion skips destroyed instances that are still in the
                    // list.
                    if (!ai) continue;
                    // Passing true also finds an EnemyParent on an inactive object.
                    var parent = ai.GetComponentInParent<EnemyParent>(true);
                    // Assigns only on change, so an unchanged name is not rewritten every tick.
                    if (parent && parent.enemyName != name) parent.enemyName = name;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resolved language for this instant. Recomputed at most once per second: the game's language changes
        /// rarely enough that a second of lag is unnoticeable.
        /// </summary>
        internal static string Code
        {
            get
            {
                if (Time.unscaledTime - codeAt < 1f) return code;
                codeAt = Time.unscaledTime;

                // Before Bind, Cfg is null and the language follows the game, as with "Auto".
                string raw = Cfg != null ? Cfg.Value : "Auto";
                if (string.IsNullOrEmpty(raw) || raw.Trim().Equals("Auto", StringComparison.OrdinalIgnoreCase))
                {
                    raw = "en";
                    try
                    {
                        // If reading the game's locale fails, the language stays English.
                        Locale l = LocalizationSettings.SelectedLocale;
                        if (l != null) raw = l.Identifier.Code;
                    }
                    catch (Exception) { }
                }
                code = Normalize(raw);
                return code;
            }
        }

        /// <summary>
        /// Maps a locale code (with '-' or '_') onto the table's codes. Chinese, Spanish and Portuguese keep their
        /// variant; any other language is matched on its two letters, and an unknown one is English.
        /// </summary>
        internal static string Normalize(string c)
        {
            // A null code is English. For example, "zh_TW" becomes "zh-tw", which maps to
            // "zh-Hant".
            c = (c ?? "en").Trim().Replace('_', '-').ToLowerInvariant();
            if (c.StartsWith("zh"))
                return c.Contains("hant") || c.Contains("tw") || c.Contains("hk") || c.Contains("mo") ? "zh-Hant" : "zh-Hans";
            // Any Spanish variant other than "es" or "es-ES" counts as Latin American, so "es-MX"
            // gives "es-419".
            if (c.StartsWith("es")) return c == "es" || c == "es-es" ? "es" : "es-419";
            if (c.StartsWith("pt")) return c == "pt-br" ? "pt-BR" : "pt";
            // Other codes keep only their first two letters, so "fr-CA" gives "fr". A one-letter
            // code stays whole, fails the lookup and becomes English.
            string two = c.Length >= 2 ? c.Substring(0, 2) : c;
            return Array.IndexOf(Codes, two) >= 0 ? two : "en";
        }

        /// <summary>
        /// A value missing in the language's own table falls back to English.
        /// </summary>
        internal static string Pick(Dictionary<string, string> t)
        {
            string s;
            // An empty entry counts as missing. Every table must hold "en", or this lookup throws.
            return t.TryGetValue(Code, out s) && !string.IsNullOrEmpty(s) ? s : t["en"];
        }

        // This monster's name, per language.
        internal static readonly Dictionary<string, string> NameTable =
            new Dictionary<string, string>
            {
                { "en", "Stalker" },
                { "fr", "Traqueur" },
                { "de", "Pirscher" },
                { "es", "Acechador" },
                { "es-419", "Acechador" },
                { "it", "Segugio" },
                { "pt", "Perseguidor" },
                { "pt-BR", "Perseguidor" },
                { "ru", "Следопыт" },
                { "uk", "Слідопит" },
                { "pl", "Tropiciel" },
                { "tr", "Avcı" },
                { "ja", "追跡者" },
                { "ko", "추적자" },
                { "zh-Hans", "追猎者" },
                { "zh-Hant", "追獵者" },
                { "ar", "المتعقّب" },
                { "da", "Forfølger" },
                { "fi", "Vainooja" },
                { "sv", "Spårare" },
                { "th", "ผู้ล่า" },
            };

        internal static string Name => Pick(NameTable);
    }
}
