/*
 * Builds the three scenes in code for the engine host. Register hands one builder per scene name
 * to EngineHost, and each builder clears the shared state (Begin), adds views with Add and sets
 * some fields directly with Field, Panel, Set and Target. Each ends with FillPending. Add records
 * every view in _pending with the parent its parts go under, and the first view of each type in
 * _shared. FillPending then gives every still-empty serialized field a value from Make: a shared
 * instance, a new child object or engine component, or a named placeholder asset. Because filling
 * comes last, a view can receive a view added after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FixOS.Applications;
using FixOS.Audio;
using FixOS.Data;
using FixOS.Desktop;
using FixOS.Runtime;
using FixOS.UI;
using Load;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Host
{
    /// <summary>
    /// Builds in code what the MainMenu, LoadingScene and game scene files would hold. Serialized
    /// fields left empty are filled by reflection (Fill): a UI field gets a child object named after
    /// the field, a view field the one view of that type, a row field the shared prefab. Only the
    /// controls no script refers to (menu buttons, taskbar icons, the registration's login
    /// protection toggle) are wired here; what the inspector wires to the scripts' own buttons is
    /// done by calling the views' public methods.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Scene names handed to EngineHost.RegisterScene; Program loads Menu first and the menu's
        /// game buttons pass Game.
        /// </summary>
        public const string Menu = "MainMenu", Loading = "LoadingScene", Game = "Game";
        /// <summary>
        /// DeclaredOnly makes each level of a class hierarchy give only its own fields, so the
        /// walks over base types see each field once.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// The instance that fields of that exact type receive: the first view of a type added,
        /// plus the row prefabs and the visual library, which overwrite any earlier entry.
        /// </summary>
        private static readonly Dictionary<Type, object> _shared = new();
        /// <summary>
        /// Views still to be filled, each with the transform their parts are made under; Panel
        /// moves that parent into a panel.
        /// </summary>
        private static readonly List<(Component View, Transform Parent)> _pending = new();
        /// <summary>
        /// Buttons get a click sound component only while the game scene is being built.
        /// </summary>
        private static bool _gameScene;

        public static void Register()
        {
            EngineHost.RegisterScene(Menu, BuildMenu);
            // The loading scene holds only a LoadingManager, whose serialized fields are filled
            // like any other view's.
            EngineHost.RegisterScene(Loading, () => { Begin(false); Add<LoadingManager>(null); FillPending(); });
            EngineHost.RegisterScene(Game, BuildGame);
        }

        private static void BuildMenu()
        {
            Begin(false);
            var menu = Add<MainMenuController>(null);
            var panel = Node("MainPanel", menu.transform);
            ((List<GameObject>)Get(menu, "_otherPanel")).Add(panel);
            MenuButton(panel, "NewGameButton", "Новая игра", () => menu.StartGame(Game));
            var resume = MenuButton(panel, "ContinueButton", "Продолжить", () => menu.ContinueGame(Game));
            MenuButton(panel, "ExitButton", "Выход", menu.ExitGame);
            // The continue button is handed to a MainMenuSaveButton added beside the menu
            // controller.
            Set(menu.gameObject.AddComponent<MainMenuSaveButton>(), "_continueButton", resume);
            // Made now so it can start hidden; FillPending then leaves it alone because the field
            // is no longer empty.
            Panel(menu, "_loadPanel").SetActive(false);
            // Runs last so fields that refer to anything made above receive it instead of new
            // objects.
            FillPending();
        }

        private static void BuildGame()
        {
            Begin(true);
            var controller = Add<GameController>(null);
            var session = Add<GameSession>(null);
            var gameplay = Node("Gameplay", null);
            // The controller gets the gameplay root and the session as its only initializer
            // component.
            Set(controller, "gameplayRoot", gameplay);
            Set(controller, "initializerComponents", new MonoBehaviour[] { session });
            foreach (var type in new[] { typeof(ListItemView), typeof(ChatMessageView), typeof(NotificationToast) })
            {
                // Each row type gets a 530x144 prefab. Registering its component in _shared points
                // every field of that type at the prefab, and the pending entry fills the prefab's
                // own fields under it.
                var prefab = EngineHost.CreatePrefab(type.Name);
                Sized(prefab, 530, 144);
                var component = prefab.AddComponent(type);
                _shared[type] = component;
                _pending.Add((component, prefab.transform));
            }

            // The sprites the views look up by id: avatars, file icons and previews.
            var ids = new HashSet<string> { "file_document" };
            // Adds 'file_' plus the lowercased name of every FileKind; the set drops duplicates
            // among these, the avatars and the previews.
            foreach (var kind in Enum.GetValues<FileKind>()) ids.Add("file_" + kind.ToString().ToLowerInvariant());
            foreach (var order in DefaultOrders.Create())
            {
                ids.Add(order.AvatarId);
                foreach (var file in order.Files) ids.Add(file.PreviewId);
            }
            // The empty id is dropped before entries are built.
            ids.Remove("");
            var library = ScriptableObject.CreateInstance<VisualLibrary>();
            // Each entry pairs an id with a placeholder sprite named after it, so printed images
            // show the id as the sprite name.
            Set(library, "_entries", Entries(typeof(VisualLibrary), "Entry", "_id", "_sprite", ids.ToList(), id => Placeholder(typeof(Sprite), id)));
            _shared[typeof(VisualLibrary)] = library;

            var root = gameplay.transform;
            var audio = Add<GameAudio>(root);
            // The router gets the same GameAudio, and every SoundType gets a one-sample
            // placeholder clip named after the sound.
            Set(gameplay.AddComponent<UIAudioRouter>(), "_gameAudio", audio);
            Set(audio, "_sounds", Entries(typeof(GameAudio), "SoundEntry", "_type", "_clip", Enum.GetValues<SoundType>(),
                sound => Placeholder(typeof(AudioClip), sound.ToString())));

            var desktop = Add<DesktopController>(root);
            // Made now, so the wallpaper is the desktop's first child, ahead of the window layer
            // and the taskbar.
            Field(desktop, "_wallpaper");
            // Windows go on a full-screen 1920x1080 layer, and the icons go on the taskbar.
            var layer = Sized(Node("Windows", desktop.transform), 1920, 1080).transform;
            var taskbar = Node("Taskbar", desktop.transform).transform;
            var windows = new List<DesktopWindow>();
            foreach (var app in Enum.GetValues<ApplicationType>())
            {
                // Each application gets a taskbar button named App_<app> that opens it, with hover
                // sound on, a tutorial target id, and a hidden tooltip text naming the
                // application.
                var icon = (Button)Part(typeof(Button), "App_" + app, taskbar);
                icon.onClick.AddListener(() => desktop.Open(app));
                Set(icon.GetComponent<UISoundFeedback>(), "_playHover", true);
                TutorialTarget.Assign(icon.gameObject, "App_" + app);
                var tip = Text(icon.transform, "Tooltip", app.ToString()).gameObject;
                tip.SetActive(false);
                Set(icon.gameObject.AddComponent<UITooltip>(), "_panel", tip);
                // The window object is named 'DesktopWindow.<app>' so a single window can be
                // reached by that name.
                var window = Add<DesktopWindow>(layer, "DesktopWindow." + app);
                windows.Add(window);
                // A 1472x744 window placed 224 to the right of its anchor and 160 below it.
                Sized(window.gameObject, 1472, 744).GetComponent<RectTransform>().anchoredPosition = new Vector2(224, -160);
                Set(window, "_application", app);
                // These fields are set explicitly because Fill would make new child objects
                // instead of pointing them at the window itself.
                Set(window, "_windowRoot", window.gameObject);
                Set(window, "_rectTransform", window.GetComponent<RectTransform>());
                // The taskbar indicator is made under the icon, not under the window.
                Set(window, "_taskbarIndicator", Node("Indicator", icon.transform));
                // The header image and resize grip are made under the window object and get drag
                // and resize handlers that point back at this window.
                Set(((Component)Field(window, "_headerImage")).gameObject.AddComponent<WindowDragHandle>(), "_window", window);
                Set(((GameObject)Field(window, "_resizeGrip")).AddComponent<WindowResizeHandle>(), "_window", window);
                ((TMP_Text)Field(window, "_windowTitle")).text = app.ToString();
                // A 700-high viewport sits under the window, and the application's view is built
                // under its content root.
                var viewport = Sized(Node("_contentViewport", window.transform), 1472, 700);
                Set(window, "_contentViewport", viewport.GetComponent<RectTransform>());
                var content = Node("_contentRoot", viewport.transform);
                Set(window, "_contentRoot", content.GetComponent<RectTransform>());
                App(app, content.transform);
            }
            Set(desktop, "_windows", windows.ToArray());

            var status = Add<DesktopStatusView>(root);
            // The inbox count text is made inside the inbox badge, which Field makes first under
            // the status view.
            Field(status, "_inboxCountText", ((GameObject)Field(status, "_inboxBadge")).transform);
            var report = Add<ReportController>(root);
            // From here on, the report's remaining parts are made inside the sheet, which starts
            // hidden.
            var sheet = Panel(report, "_reportPanel");
            sheet.SetActive(false);
            var choices = Node("Conclusions", sheet.transform);
            TutorialTarget.Assign(choices, "ReportConclusion");
            var options = new List<ConclusionOptionView>();
            foreach (var conclusion in Enum.GetValues<ReportConclusion>())
            {
                // None is not offered as a choice; every other conclusion gets a named option with
                // its title text and a tutorial target.
                if (conclusion == ReportConclusion.None) continue;
                var option = Add<ConclusionOptionView>(choices.transform, "ConclusionOptionView." + conclusion);
                Set(option, "_conclusion", conclusion);
                ((TMP_Text)Field(option, "_title")).text = GameText.Conclusion(conclusion);
                TutorialTarget.Assign(option.gameObject, "ReportChoice_" + conclusion);
                options.Add(option);
            }
            Set(report, "_conclusionOptions", options.ToArray());
            // The report's evidence panel is the only one built with report selection on.
            Evidence(sheet.transform, "Report", ApplicationType.Browser, true);
            // Target reuses an already made part or makes it, then tags it for the tutorial.
            Target(report, "_submitButton", "SubmitReport");

            var incident = Add<SecurityIncidentController>(root);
            Field(incident, "_incidentBanner");
            Panel(incident, "_incidentPanel");
            var tutorial = Add<TutorialController>(root);
            Sized(tutorial.gameObject, 1920, 1080);
            // The focus frame gets a CanvasGroup, which becomes the tutorial's focus group.
            Set(tutorial, "_focusGroup", ((Component)Field(tutorial, "_focusFrame")).gameObject.AddComponent<CanvasGroup>());
            Panel(tutorial, "_hintPanel");
            Target(tutorial, "_continueButton", "TutorialContinue");
            var letter = Add<StoryLetterView>(root);
            // The scroll goes inside the letter panel and the body text inside the scroll. The
            // body is sized 760x600 and configured with a scrollable view and a new LayoutElement.
            var scroll = (Component)Field(letter, "_scroll", Panel(letter, "_letterPanel").transform);
            var body = (TMP_Text)Field(letter, "_bodyText", scroll.transform);
            Sized(body.gameObject, 760, 600);
            body.gameObject.AddComponent<ScrollableTextView>().Configure(body, body.gameObject.AddComponent<LayoutElement>());
            Panel(Add<ShiftSummaryView>(root), "_summaryPanel");
            Add<NotificationView>(root);
            var pause = Add<PauseController>(root);
            Panel(pause, "_pausePanel").SetActive(false);
            var settings = (GameObject)Field(pause, "_settingsPanel");
            settings.SetActive(false);
            // A second SettingsApplication inside the pause settings panel. Add keeps the one
            // built earlier for the desktop as the shared one, and this copy is reached by the
            // name 'SettingsApplication.Pause'.
            Add<SettingsApplication>(settings.transform, "SettingsApplication.Pause");
            var exit = (GameObject)Field(pause, "_exitConfirmation");
            exit.SetActive(false);
            // The exit text is made inside the exit confirmation, which starts hidden.
            Field(pause, "_exitText", exit.transform);
            FillPending();
        }

        /// <summary>
        /// One application's view under its window's content root, with the parts the code walks
        /// or the tutorial points at.
        /// </summary>
        private static void App(ApplicationType app, Transform content)
        {
            switch (app)
            {
                case ApplicationType.Browser:
                    // The help hub lives inside the browser's help hub panel, which Field makes
                    // under the browser object before Panel moves the browser's remaining parts
                    // into the page panel.
                    var browser = Add<BrowserApplication>(content);
                    Field(browser, "_addressText");
                    var hub = Add<HelpHubController>(((GameObject)Field(browser, "_helpHubPanel")).transform);
                    Evidence(Panel(browser, "_pagePanel").transform, "Browser", app);
                    // Registration parts are made inside the registration panel. The protection
                    // toggle is wired here to the hub's second-factor setter.
                    var registration = ((GameObject)Field(hub, "_registrationPanel")).transform;
                    foreach (var name in new[] { "_nicknameInput", "_registrationStatus", "_passwordButton", "_registerButton" })
                        Field(hub, name, registration);
                    var protection = (Toggle)Part(typeof(Toggle), "RegistrationProtection", registration);
                    protection.onValueChanged.AddListener(hub.SetRegistrationSecondFactor);
                    TutorialTarget.Assign(protection.gameObject, "RegistrationProtection");
                    var orders = ((GameObject)Field(hub, "_ordersPanel")).transform;
                    foreach (var name in new[] { "_ordersHeading", "_ordersRoot", "_emptyText", "_archiveButton" })
                        Field(hub, name, orders);
                    // From here on, the hub's remaining parts go under the chat panel, including
                    // the preview panel made next and any field that Target still has to create.
                    var chat = Panel(hub, "_chatPanel").transform;
                    Field(hub, "_acceptButton", ((GameObject)Field(hub, "_previewPanel")).transform);
                    // HelpHub hides the scroll view two levels above the bubble root.
                    var view = Part(typeof(ScrollRect), "ScrollView", chat);
                    Set(hub, "_messagesRoot", Node("_messagesRoot", Node("Viewport", view.transform).transform).transform);
                    // Targets tag parts already made above; a field still empty, such as the
                    // report button unless Fill set it earlier, is created under the chat panel
                    // first.
                    Target(hub, "_nicknameInput", "NicknameInput");
                    Target(hub, "_passwordButton", "GeneratePassword");
                    Target(hub, "_registerButton", "Register");
                    Target(hub, "_acceptButton", "AcceptOrder");
                    Target(hub, "_reportButton", "OpenReport");
                    break;
                case ApplicationType.Files:
                    var files = Add<FilesApplication>(content);
                    Target(files, "_propertiesButton", "ViewProperties");
                    Evidence(files.transform, "Files", app);
                    break;
                case ApplicationType.Scan:
                    var scan = Add<ScanApplication>(content);
                    Target(scan, "_scanButton", "StartScan");
                    Target(scan, "_progressBar", "ScanProgress");
                    Target(scan, "_quarantineButton", "Quarantine");
                    Evidence(scan.transform, "Scan", app);
                    break;
                case ApplicationType.Link:
                    Evidence(Add<LinkApplication>(content).transform, "Link", app);
                    break;
                case ApplicationType.Guard:
                    // The Guard evidence panel goes inside the client evidence panel, which Field
                    // makes first under the Guard view.
                    Evidence(((GameObject)Field(Add<GuardApplication>(content), "_clientEvidencePanel")).transform, "Guard", app);
                    break;
                // These three views need nothing beyond what Fill makes.
                case ApplicationType.Tasks: Add<TasksApplication>(content); break;
                case ApplicationType.Notes: Add<NotesApplication>(content); break;
                case ApplicationType.Settings: Add<SettingsApplication>(content); break;
                case ApplicationType.Store:
                    var store = Add<StoreApplication>(content);
                    // One item view per catalog entry, named 'StoreItemView.<upgrade>', with a
                    // Name text of its name and effect; only the SSD item's buy button is a
                    // tutorial target.
                    foreach (var upgrade in StoreCatalog.Items)
                    {
                        var item = Add<StoreItemView>(store.transform, "StoreItemView." + upgrade);
                        Set(item, "_upgrade", upgrade);
                        Text(item.transform, "Name", StoreCatalog.Name(upgrade) + ": " + StoreCatalog.Effect(upgrade));
                        if (upgrade == UpgradeType.SSD) Target(item, "_buyButton", "BuySSD");
                    }
                    break;
            }
        }

        /// <summary>
        /// Named 'EvidencePanel.&lt;name&gt;'; report selection stays off unless the caller asks
        /// for it.
        /// </summary>
        private static void Evidence(Transform parent, string name, ApplicationType app, bool report = false)
        {
            var panel = Add<EvidencePanel>(parent, "EvidencePanel." + name);
            Set(panel, "_application", app);
            Set(panel, "_reportSelection", report);
        }

        private static void Begin(bool gameScene)
        {
            // Clearing both collections keeps views and prefabs from an earlier scene build away
            // from this scene's fields.
            _shared.Clear();
            _pending.Clear();
            _gameScene = gameScene;
        }

        /// <summary>
        /// A view on its own object; the first view of a type is the one other views refer to.
        /// </summary>
        private static T Add<T>(Transform parent, string name = null) where T : MonoBehaviour
        {
            // Named after the type unless a name is given. TryAdd keeps the first view of a type
            // as the shared one, and the view's own transform is its first parent for parts.
            var view = Node(name ?? typeof(T).Name, parent).AddComponent<T>();
            _shared.TryAdd(typeof(T), view);
            _pending.Add((view, view.transform));
            return view;
        }

        private static void FillPending()
        {
            // Fill makes only parts and placeholders, never views, so _pending does not change
            // during the loop; clearing it afterwards stops a later FillPending from filling these
            // again.
            foreach (var (view, parent) in _pending)
                Fill(view, parent);
            _pending.Clear();
        }

        /// <summary>
        /// Fills every empty serialized field of the view (its private [SerializeField] and public
        /// fields, base classes included); the UI parts are made under parent.
        /// </summary>
        private static void Fill(Component view, Transform parent)
        {
            // Walks from the view's class up through its bases and stops at the first type from
            // the engine's own assembly, so fields of MonoBehaviour and engine classes are never
            // filled.
            for (var type = view.GetType(); type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(Fields))
                {
                    // Only null fields are filled, so anything set before FillPending stays.
                    // Value-type fields are never null and are left alone, and types Make does not
                    // handle stay null.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(view) == null)
                        field.SetValue(view, Make(field.FieldType, field.Name, parent));
                }
            }
        }

        private static object Make(Type type, string name, Transform parent)
        {
            // Matches the exact field type only; a field typed as a base class of a shared object
            // does not receive it.
            if (_shared.TryGetValue(type, out var shared)) return shared;
            if (type == typeof(GameObject))
                return name.EndsWith("Button") ? Part(typeof(Button), name, parent).gameObject : Node(name, parent);
            if (type == typeof(Transform) || type == typeof(RectTransform))
                return Node(name, parent).transform;
            if (type == typeof(Sprite) || type == typeof(AudioClip))
                return Placeholder(type, name);
            // Component types from the engine's own assembly get a new child part; any other type,
            // such as a game view not in _shared, yields null and the field stays empty.
            if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Component).Assembly)
                return Part(type, name, parent);
            return null;
        }

        /// <summary>
        /// A UI part on its own child object. A button gets a label, its label colours and, in the
        /// game scene, its click sound.
        /// </summary>
        private static Component Part(Type type, string name, Transform parent)
        {
            var node = Node(name, parent);
            // TMP_Text is abstract, so the UI variant TextMeshProUGUI is added in its place.
            var part = node.AddComponent(type == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : type);
            if (part is Button button)
            {
                var label = Text(node.transform, "Label", "");
                // The label view gets the button, its label and the two colours as given.
                node.AddComponent<ButtonLabelView>().Configure(button, label, Color.white, new Color(0.25f, 0.31f, 0.4f));
                if (_gameScene) node.AddComponent<UISoundFeedback>();
            }
            return part;
        }

        /// <summary>
        /// Makes the named field's part now under the given parent (or where the view's other parts
        /// go) and returns it.
        /// </summary>
        private static object Field(Component view, string name, Transform parent = null)
        {
            // Throws MissingFieldException when no class in the hierarchy declares the name.
            var field = Find(view.GetType(), name);
            // Unlike Fill, this overwrites a field that is already set. Without a parent the
            // view's pending parent is used; a view not in _pending yields none, and the part
            // lands at the scene root.
            var value = Make(field.FieldType, name, parent ?? _pending.Find(p => p.View == view).Parent);
            field.SetValue(view, value);
            return value;
        }

        /// <summary>
        /// A panel field whose object then holds the view's other parts.
        /// </summary>
        private static GameObject Panel(Component view, string name)
        {
            var panel = (GameObject)Field(view, name);
            // Replaces the view's pending parent, so parts made later by Field or Fill go inside
            // the panel while parts made earlier stay where they are.
            var index = _pending.FindIndex(p => p.View == view);
            _pending[index] = (view, panel.transform);
            return panel;
        }

        private static void Target(Component view, string name, string id)
        {
            // An already set part is reused and tagged; an empty field is made first.
            var part = Get(view, name) ?? Field(view, name);
            TutorialTarget.Assign(((Component)part).gameObject, id);
        }

        private static Button MenuButton(GameObject parent, string name, string caption, UnityEngine.Events.UnityAction action)
        {
            var button = (Button)Part(typeof(Button), name, parent.transform);
            button.GetComponentInChildren<TMP_Text>(true).text = caption;
            button.onClick.AddListener(action);
            return button;
        }

        private static TMP_Text Text(Transform parent, string name, string text)
        {
            var part = Node(name, parent).AddComponent<TextMeshProUGUI>();
            part.text = text;
            return part;
        }

        private static GameObject Node(string name, Transform parent)
        {
            var node = new GameObject(name);
            // Passing false keeps the node's local position, rotation and scale instead of
            // adjusting them to keep its world placement.
            if (parent != null) node.transform.SetParent(parent, false);
            return node;
        }

        private static GameObject Sized(GameObject node, float width, float height)
        {
            node.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            return node;
        }

        private static UnityEngine.Object Placeholder(Type type, string name)
        {
            // Sprites are empty, and clips hold one sample on one channel at 44100 Hz. Each asset
            // carries the given name, which is what printed output shows.
            UnityEngine.Object asset = type == typeof(Sprite) ? new Sprite() : AudioClip.Create(name, 1, 1, 44100, false);
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// An array of a private serializable entry class, one entry per key with its asset.
        /// </summary>
        private static Array Entries<TKey>(Type owner, string type, string keyField, string assetField, IList<TKey> keys, Func<TKey, object> asset)
        {
            // The entry class is a private nested type of owner, created through its non-public
            // constructor and filled by field name; the array has one slot per key.
            var entryType = owner.GetNestedType(type, BindingFlags.NonPublic);
            var entries = Array.CreateInstance(entryType, keys.Count);
            for (var i = 0; i < keys.Count; i++)
            {
                var entry = Activator.CreateInstance(entryType, true);
                Set(entry, keyField, keys[i]);
                Set(entry, assetField, asset(keys[i]));
                entries.SetValue(entry, i);
            }
            return entries;
        }

        private static FieldInfo Find(Type type, string name)
        {
            // Searches the type and then each base, so private fields declared on a base class are
            // found too.
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Fields);
                if (field != null) return field;
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Get and Set read and write a named field anywhere in the object's class hierarchy;
        /// Program uses Get to reach private fields.
        /// </summary>
        internal static object Get(object target, string name) => Find(target.GetType(), name).GetValue(target);

        internal static void Set(object target, string name, object value) => Find(target.GetType(), name).SetValue(target, value);
    }
}
