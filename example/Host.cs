using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The host's part, and no more: fills the game with the sample, loads the plug-in as the mod
    /// loader does, wakes the Options window, and then acts as the player (clicks, typing, a
    /// settings menu) and as the game (closing menus, re-localizing), printing the screen as text.
    /// </summary>
    public sealed class Host
    {
        public Codex.Plugin Plugin { get; private set; }
        public OptionsManager Options { get; private set; }

        public static Host Launch()
        {
            SampleGame.Fill();
            var loader = new GameObject("BepInEx_Manager");
            var plugin = loader.AddComponent<Codex.Plugin>();
            var window = new GameObject("OptionsWindow", typeof(RectTransform));
            return new Host { Plugin = plugin, Options = window.AddComponent<OptionsManager>() };
        }

        /// <summary>Runs one command and returns the screen after it (or what went wrong).</summary>
        public string Run(string command)
        {
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string arg = space < 0 ? "" : command.Substring(space + 1);
            switch (verb)
            {
                case "click":
                case "shift-click":
                    var target = Find(arg);
                    if (target == null) return "Nothing visible is labelled '" + arg + "'.\n" + Screen();
                    if (verb == "shift-click") Input.HeldKeys.Add(KeyCode.LeftShift);
                    try { Click(target); }
                    finally { Input.HeldKeys.Clear(); }
                    break;
                case "type":
                    var field = Options.GetComponentInChildren<TMP_InputField>(false);
                    if (field == null) return "No search box is visible.\n" + Screen();
                    field.text = arg;
                    break;
                case "set":
                    var words = arg.Split(' ');
                    int dot = words[0].IndexOf('.');
                    if (words.Length != 2 || dot < 0) return "Usage: set Section.Key VALUE";
                    ConfigEntryBase entry;
                    try { entry = Plugin.Config[words[0].Substring(0, dot), words[0].Substring(dot + 1)]; }
                    catch (KeyNotFoundException) { return "No setting is named " + words[0] + "."; }
                    try { entry.SetSerializedValue(words[1]); }
                    catch (FormatException) { return words[1] + " is not a value that " + words[0] + " can take."; }
                    break;
                case "close": Options.CloseAllMenus(); break;
                case "localize": Options.LocalizeUI(); break;
                default: return "Commands: click LABEL, shift-click LABEL, type [TEXT], set Section.Key VALUE, close, localize";
            }
            return Screen();
        }

        /// <summary>The tab row, and while the Codex is open every visible text of its panel, top
        /// to bottom, indented by depth.</summary>
        public string Screen()
        {
            var row = Options.GetComponentInChildren<MenuTabManager>(true).transform;
            var tabs = Enumerable.Range(0, row.childCount).Select(row.GetChild).Where(t => t.gameObject.activeSelf)
                .Select(t => t.GetComponent<MenuTab>().Selected ? "[" + Label(t) + "]" : Label(t));
            var sb = new StringBuilder("Tabs: " + string.Join(" | ", tabs) + "\n");
            var panel = Options.transform.Find("Panels").Find("CodexPanel");
            if (panel != null && panel.gameObject.activeSelf) Print(panel, 0, sb);
            return sb.ToString().TrimEnd();
        }

        private static string Label(Transform tab) => tab.GetComponentInChildren<TMP_Text>(true).text;

        private static void Print(Transform node, int depth, StringBuilder sb)
        {
            var text = node.GetComponent<TMP_Text>();
            if (text != null && text.enabled)
                foreach (var line in Plain(text.text).Split('\n').Where(l => l.Trim().Length > 0))
                    sb.Append(' ', depth).Append(line.Trim()).Append('\n');
            for (int i = 0; i < node.childCount; i++)
                if (node.GetChild(i).gameObject.activeSelf) Print(node.GetChild(i), depth + 1, sb);
        }

        /// <summary>Rich text without its tags; a tab stop becomes two spaces.</summary>
        public static string Plain(string text) => Regex.Replace(Regex.Replace(text ?? "", "<pos=[^>]*>", "  "), "<[^>]*>", "");

        /// <summary>The first visible object, top to bottom, whose text or name is the label.</summary>
        private GameObject Find(string label)
        {
            return Options.GetComponentsInChildren<Transform>(false).Select(t => t.gameObject).FirstOrDefault(go =>
                go.name == label || (go.GetComponent<TMP_Text>() is TMP_Text t && t.enabled && Plain(t.text).Trim() == label));
        }

        /// <summary>A left click as a mouse sends it: enter, down, up, click, each to the nearest
        /// handler at or above the object.</summary>
        private static void Click(GameObject target)
        {
            var e = new PointerEventData { button = PointerEventData.InputButton.Left };
            Handler<IPointerEnterHandler>(target)?.OnPointerEnter(e);
            Handler<IPointerDownHandler>(target)?.OnPointerDown(e);
            Handler<IPointerUpHandler>(target)?.OnPointerUp(e);
            Handler<IPointerClickHandler>(target)?.OnPointerClick(e);
        }

        private static T Handler<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T handler) return handler;
            return null;
        }
    }
}
