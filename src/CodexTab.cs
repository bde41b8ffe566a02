/*
 * Adds a Codex page to the game's options window. It clones the Twitch tab button and makes a
 * panel that copies the Twitch panel's rect. Install attaches one component to the OptionsManager.
 * That component registers the cloned tab in the MenuTabManager's tab order and builds one section
 * button and underline per page. Open closes the other menus, shows the panel and selects the tab,
 * then ShowPage loads CodexData and builds the chosen page into the shared page host the first
 * time it is needed. InvalidateData clears the data and recreates the page objects, so each page
 * is rebuilt the next time it is shown.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Codex
{
    // -----------------------------------------------------------------------
    // The "Codex" tab. The tab button is a clone of the game's own "Twitch"
    // options tab, and the page is our own panel sharing the Twitch panel's
    // rect, so the game's tab system switches to and away from it as usual.
    // -----------------------------------------------------------------------
    internal class CodexTab : MonoBehaviour
    {
        public const string TabLabel = "Codex";
        private const float SectionBarHeight = 28f;

        /// <summary>
        /// Set by Install. ApplyEnabled and InvalidateData act through it and do nothing while it
        /// is null.
        /// </summary>
        private static CodexTab _instance;

        private OptionsManager _options;
        private MenuTabManager _tabs;
        private MenuTab _tab;
        private GameObject _panel;
        private RectTransform _pageHost;
        private Ui _ui;

        private ListPage[] _pages;
        private Clickable[] _sectionButtons;
        private GameObject[] _underlines;
        private int _current;
        private TextMeshProUGUI _message;

        public static void Install(OptionsManager options)
        {
            // A second call for the same OptionsManager returns here because the component already
            // exists, so the tab is never added twice.
            if (options == null || options.GetComponent<CodexTab>() != null) return;
            try
            {
                _instance = options.gameObject.AddComponent<CodexTab>();
                _instance.Build(options);
            }
            catch (Exception e)
            {
                Plugin.ModLog.LogError("Couldn't add the Codex tab: " + e);
            }
        }

        public static void ApplyEnabled()
        {
            if (_instance == null || _instance._tab == null) return;
            bool on = Plugin.Enabled.Value;
            _instance._tab.gameObject.SetActive(on);
            // Turning the setting off also hides the panel, so the page is not left on screen
            // without its tab.
            if (!on) _instance.Hide();
        }

        public static void InvalidateData()
        {
            CodexData.Invalidate();
            // Only the page objects are replaced here; the data reloads on the next ShowPage
            // through CodexData.EnsureLoaded.
            if (_instance != null) _instance.ResetPages();
        }

        private void Build(OptionsManager options)
        {
            _options = options;

            // Any of these lookups coming back null makes the throw below fire, and Install
            // catches and logs it.
            Traverse t = Traverse.Create(options);
            MenuTab twitchTab = t.Field("TabTwitch").GetValue<MenuTab>();
            GameObject twitchPanel = t.Field("twitchPanel").GetValue<GameObject>();
            _tabs = options.GetComponentInChildren<MenuTabManager>(true);

            if (twitchTab == null || twitchPanel == null || _tabs == null)
                throw new InvalidOperationException("Options window layout changed (Twitch tab/panel not found).");

            _ui = Ui.FromOptions(options, twitchTab, _tabs);

            BuildTab(twitchTab);
            BuildPanel(twitchPanel);
            // This works during Build because Install set _instance before calling Build, so the
            // tab starts hidden when the setting is off.
            ApplyEnabled();

            Plugin.ModLog.LogInfo("Codex tab added to the Options window.");
        }

        // -------------------------------------------------------------------
        // The tab button: the clone of Twitch, moved next to Mods.
        // -------------------------------------------------------------------
        private void BuildTab(MenuTab twitchTab)
        {
            GameObject go = Instantiate(twitchTab.gameObject, twitchTab.transform.parent, false);
            go.name = "TabCodex";
            Ui.Sanitize(go);

            Transform modsTab = twitchTab.transform.parent.Find("TabMods");
            Transform anchor = modsTab != null ? modsTab : twitchTab.transform;
            // The clone goes right after the child named "TabMods", or right after Twitch when
            // there is none.
            go.transform.SetSiblingIndex(anchor.GetSiblingIndex() + 1);
            go.SetActive(true);

            _tab = go.GetComponent<MenuTab>();

            // Give the clone our own label.
            RefreshLabel();

            // Clicking opens the Codex.
            Button btn = go.GetComponent<Button>();
            if (btn != null) btn.onClick.AddListener(() => Open());

            // Register the clone in the manager's tab order, right after the
            // tab it was placed behind.
            Traverse menuTabs = Traverse.Create(_tabs).Field("MenuTabs");
            // A null MenuTabs array is treated as empty.
            var order = new System.Collections.Generic.List<MenuTab>(menuTabs.GetValue<MenuTab[]>() ?? new MenuTab[0]);

            MenuTab anchorTab = anchor.GetComponent<MenuTab>();
            int anchorIdx = anchorTab != null ? order.IndexOf(anchorTab) : -1;

            // For example, with order [A, Mods, B] and anchor Mods at 1, the clone is inserted at
            // 2, giving [A, Mods, Codex, B]. An anchor missing from the array gives -1, so the
            // clone is appended at the end.
            int at = anchorIdx < 0 ? order.Count : anchorIdx + 1;
            order.Insert(at, _tab);
            menuTabs.SetValue(order.ToArray());
        }

        public void RefreshLabel()
        {
            if (_tab == null) return;
            // Every label under the clone is overwritten, inactive ones included, for both
            // TextMeshPro and legacy Text.
            foreach (TMP_Text t in _tab.GetComponentsInChildren<TMP_Text>(true))
                t.text = TabLabel;
            foreach (Text t in _tab.GetComponentsInChildren<Text>(true))
                t.text = TabLabel;
        }

        // -------------------------------------------------------------------
        // The page: our own panel, sharing the Twitch panel's rect - so it
        // opens at exactly the size and position of the other tabs' pages.
        // -------------------------------------------------------------------
        private void BuildPanel(GameObject twitchPanel)
        {
            _panel = new GameObject("CodexPanel", typeof(RectTransform));
            RectTransform panel = (RectTransform)_panel.transform;
            RectTransform tt = (RectTransform)twitchPanel.transform;
            // The panel sits next to the Twitch panel under the same parent. It copies the
            // anchors, pivot, offsets and scale, so it covers the same area.
            panel.SetParent(tt.parent, false);
            panel.SetSiblingIndex(tt.GetSiblingIndex() + 1);
            panel.anchorMin = tt.anchorMin;
            panel.anchorMax = tt.anchorMax;
            panel.pivot = tt.pivot;
            panel.offsetMin = tt.offsetMin;
            panel.offsetMax = tt.offsetMax;
            panel.localScale = tt.localScale;

            // Section buttons: text buttons laid out in a row, with an
            // underline under the active one.
            RectTransform bar = Ui.TopStrip(Ui.NewRect(panel, "Sections"), 0f, SectionBarHeight);
            Ui.HRow(bar.gameObject, 26f, TextAnchor.MiddleLeft, new RectOffset(4, 0, 0, 0));

            Ui.TopStrip(Ui.Rect(panel, "Rule", Ui.RuleColor, false).rectTransform, SectionBarHeight, 1f);

            _pageHost = Ui.Stretch(Ui.NewRect(panel, "Pages"), 0f, 36f, 0f, 0f);

            _message = _ui.Text(_pageHost, "", 14f, false, Ui.DimColor, "Message");
            Ui.Stretch(_message.rectTransform, 8f, 8f, 8f, 8f);
            _message.gameObject.SetActive(false);

            // This order sets the section indexes (0 Bestiary, 1 Weapons, 2 Skill Trees). Because
            // _current starts at 0, the first Open shows the Bestiary.
            _pages = new ListPage[] { new BestiaryPage(_ui), new WeaponsPage(_ui), new SkillTreesPage(_ui) };
            _sectionButtons = new Clickable[_pages.Length];
            _underlines = new GameObject[_pages.Length];

            for (int i = 0; i < _pages.Length; i++)
            {
                // A per-iteration copy, so each button's callback passes its own index and not the
                // loop variable's final value.
                int index = i;
                Clickable b = _ui.TextButton(bar, _pages[i].Title, 16f, () => ShowPage(index), true, "Section (" + _pages[i].Title + ")");
                // The minimum width is the label's preferred width plus 4, so the row cannot
                // squeeze the text.
                Ui.Size(b, -1f, SectionBarHeight, -1f).minWidth = b.GetComponent<TextMeshProUGUI>().preferredWidth + 4f;
                _sectionButtons[i] = b;

                var line = Ui.Rect(b.transform, "Underline", _ui.HeaderColor, false);
                RectTransform lt = line.rectTransform;
                lt.anchorMin = new Vector2(0f, 0f); lt.anchorMax = new Vector2(1f, 0f);
                lt.pivot = new Vector2(0.5f, 0f);
                lt.offsetMin = new Vector2(0f, 0f); lt.offsetMax = new Vector2(0f, 2f);
                // Excluded from the row's layout, so it stays anchored as a 2-unit strip along the
                // bottom of its button.
                line.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                line.gameObject.SetActive(false);
                _underlines[i] = line.gameObject;
            }

            _panel.SetActive(false);
        }

        private void ResetPages()
        {
            if (_pages == null) return;
            // Pages that were never built have a null Root and are skipped.
            foreach (ListPage p in _pages)
                if (p.Root != null) Destroy(p.Root);
            // The section buttons and underlines are kept, so this array must keep the same count
            // and order as the one in BuildPanel.
            _pages = new ListPage[] { new BestiaryPage(_ui), new WeaponsPage(_ui), new SkillTreesPage(_ui) };

            // When the panel is visible, the current section is rebuilt right away.
            if (_panel != null && _panel.activeSelf) ShowPage(_current);
        }

        // -------------------------------------------------------------------
        // Open / close
        // -------------------------------------------------------------------
        public void Open()
        {
            // Close every open options window first, then show our panel and
            // select its tab.
            _options.CloseAllMenus();

            _panel.SetActive(true);
            _options.AnyWindowOpen();
            _tabs.SelectButton(_tab);

            // Take over the current party's level and size while a character
            // is selected.
            var (level, party) = EnemyStats.CurrentParty();
            // The party is read every time, but CodexState only takes it while a character is
            // selected; otherwise the earlier values stay.
            if (GameLogic.instance != null && GameLogic.instance.CurrentlySelectedCharacter != null)
            {
                CodexState.Level = level;
                CodexState.Party = party;
            }

            // Reopens the last section viewed.
            ShowPage(_current);
        }

        public void Hide()
        {
            if (_panel != null) _panel.SetActive(false);
        }

        private void ShowPage(int index)
        {
            _current = index;
            // Only the button at index is marked selected and only its underline is shown.
            for (int i = 0; i < _sectionButtons.Length; i++)
            {
                _sectionButtons[i].Selected = (i == index);
                _underlines[i].SetActive(i == index);
            }

            bool loaded;
            try
            {
                // If loading throws, the error is logged and a message is shown, and the method
                // returns before any page is built.
                loaded = CodexData.EnsureLoaded();
            }
            catch (Exception e)
            {
                Plugin.ModLog.LogError($"Codex: couldn't read the game's data: {e}");
                ShowMessage("The Codex couldn't read the game's data (see the BepInEx log).");
                return;
            }

            // False means the data is not ready yet. No page is built, so a later click can try
            // again.
            if (!loaded)
            {
                ShowMessage("The game is still loading its data. Try again in a moment.");
                return;
            }

            // A message from an earlier attempt is hidden once the data is available.
            _message.gameObject.SetActive(false);

            // One page builds at most once per data load, and only the active
            // one is visible.
            for (int i = 0; i < _pages.Length; i++)
            {
                // Root is null until Build runs. So each page builds into _pageHost once and is
                // then only shown or hidden, until ResetPages replaces the page objects.
                if (i != index) { if (_pages[i].Root != null) _pages[i].Hide(); continue; }
                try
                {
                    if (_pages[i].Root == null) _pages[i].Build(_pageHost);
                    _pages[i].Show();
                }
                catch (Exception e)
                {
                    Plugin.ModLog.LogError($"Codex: couldn't build the {_pages[i].Title} section: {e}");
                    // A build that threw partway may already have created Root, so it is hidden to
                    // keep it from showing beside the message.
                    if (_pages[i].Root != null) _pages[i].Hide();
                    ShowMessage("The " + _pages[i].Title + " section failed to load (see the BepInEx log).");
                }
            }
        }

        private void ShowMessage(string text)
        {
            // Every built page is hidden, so the message stands alone in the page host.
            foreach (ListPage p in _pages)
                if (p != null && p.Root != null) p.Hide();
            _message.text = text;
            _message.gameObject.SetActive(true);
        }
    }
}
