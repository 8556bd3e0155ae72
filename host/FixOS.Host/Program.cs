/*
 * Drives the game from text commands read on standard input. Main sets the save folder, and Start
 * registers the built scenes and loads the menu. Each line then goes through Execute, which
 * dispatches to a handler and advances the engine by three 1/30 s frames. Handlers locate a view
 * by reflection over every loaded scene (FindView) and resolve a "View.field" path to a field
 * value or a named child (Member). They then invoke a public method, deliver pointer events by
 * hand, set a control's value, or print the view tree. Run advances frames and reports each newly
 * shown notification card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using FixOS.Desktop;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FixOS.Host
{
    /// <summary>
    /// The engine's part: loads MainMenu, runs frames and passes typed commands to the views, one
    /// a line (see Execute), printing what the views show.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Fixed step for every frame run here: three of them (0.1 s) follow each acting command,
        /// and 'wait 1' rounds to 30 frames.
        /// </summary>
        private const float Frame = 1f / 30f;
        /// <summary>
        /// The toast found after the previous frame; a card is printed only when the toast found
        /// now differs from it, so one card shown over many frames prints once.
        /// </summary>
        private static NotificationToast _shownToast;

        public static void Main(string[] args)
        {
            // Saves go to the folder given as argument or in FIXOS_DATA, else ./saves.
            var folder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("FIXOS_DATA");
            // Resolved to an absolute path against the current directory, and set before Start so
            // the menu scene already reads saves from there.
            UnityEngine.Application.persistentDataPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "saves" : folder);
            Start();
            Console.WriteLine("call <View> <Method> [args] | click <View>.<field> [row] [double] | type <View>.<field> <text> | " +
                "toggle <View>.<field> on|off | slide <View>.<field> <value> | drag <View>.<field> <dx,dy> | hover <View>.<field> on|off | key escape | wait <seconds> | show <View> | quit");
            string line;
            // Reads until end of input, or until Execute returns false because quit was typed or
            // the game asked to quit.
            while ((line = Console.ReadLine()) != null)
            {
                // With piped input each command is echoed, so a transcript shows every command
                // above its own output.
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (!Execute(line, Console.Out)) break;
            }
            // As the engine does on quit, every object is disabled and destroyed (GameAudio keeps
            // its volumes then); the last queued save is written before the process ends.
            for (int i = SceneManager.sceneCount - 1; i >= 0; i--) SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
            // The zero-length frame processes the unloads queued above, so the flush after it also
            // covers saves queued while objects shut down.
            EngineHost.RunFrame(0f);
            FixOS.Save.GameSaveStorage.FlushPending();
        }

        /// <summary>
        /// Registers the scenes and loads MainMenu.
        /// </summary>
        public static void Start()
        {
            // Cleared so a toast from an earlier run is not taken as already printed.
            _shownToast = null;
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Menu);
            // Three frames let the menu build; any notice printed while it loads is discarded
            // through TextWriter.Null.
            Run(3 * Frame, TextWriter.Null);
        }

        /// <summary>
        /// Runs one typed command, then a few frames; returns false on quit or once the game quits.
        /// </summary>
        public static bool Execute(string line, TextWriter output)
        {
            // Only the first space splits here: 'click Hub._list 2 double' gives 'click' and
            // 'Hub._list 2 double'; args then splits that once more into 'Hub._list' and '2
            // double'.
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without running frames, so command
            // scripts can carry comments.
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Cases that break fall through to the three frames below; show, wait, quit and
                // unknown commands return at once.
                switch (words[0])
                {
                    case "quit": return false;
                    // Show takes the whole remainder as the view name and runs no frames, so it
                    // only reads state.
                    case "show": Show(rest, output); return true;
                    case "call": Call(args, output); break;
                    case "click": Click(args, output); break;
                    case "drag": Drag(args, output); break;
                    // A missing on/off word throws IndexOutOfRangeException, which the filter
                    // below reports as bad arguments; any word other than 'on' means the pointer
                    // leaves.
                    case "hover": Pointer(args[0], output, args[1] == "on"); break;
                    case "type": Type(args[0], args.Length > 1 ? args[1] : "", output); break;
                    // Only 'on' turns the toggle on; any other word, a typo included, turns it
                    // off.
                    case "toggle": Control<Toggle>(args[0], output, toggle => toggle.isOn = args[1] == "on"); break;
                    case "slide": Control<Slider>(args[0], output, slider => slider.value = float.Parse(args[1], CultureInfo.InvariantCulture)); break;
                    // Any key other than escape fails this guard and reaches the default case as
                    // an unknown command; the flag is raised before the frames below, so the next
                    // frame sees the press.
                    case "key" when rest == "escape": Keyboard.current.escapeKey.wasPressedThisFrame = true; break;
                    // Wait replaces the usual three frames: 'wait 2' runs 60 frames and 'wait 0'
                    // still runs one.
                    case "wait": Run(float.Parse(rest, CultureInfo.InvariantCulture), output); return !EngineHost.QuitRequested;
                    default: output.WriteLine("unknown command: " + line); return true;
                }
            }
            catch (Exception error) when (error is IndexOutOfRangeException or FormatException)
            {
                // Only missing words and unparsable numbers (including a click's row number) are
                // caught here; any other exception leaves Execute.
                output.WriteLine("bad arguments: " + line);
                return true;
            }
            // Each acting command is followed by 0.1 s of frames so the game has reacted before
            // the next line is read.
            Run(3 * Frame, output);
            return !EngineHost.QuitRequested;
        }

        /// <summary>
        /// Runs frames of 1/30 s and prints each new notification card as it appears.
        /// </summary>
        private static void Run(float seconds, TextWriter output)
        {
            // The frame count is seconds divided by Frame, rounded, and at least one; a quit
            // request ends the loop early.
            for (var frame = 0; frame < Math.Max(1, (int)Math.Round(seconds / Frame)) && !EngineHost.QuitRequested; frame++)
            {
                EngineHost.RunFrame(Frame);
                // Checked after every frame, so a card that shows at the end of any frame during a
                // wait is printed.
                var toast = FindView("NotificationToast") as NotificationToast;
                if (toast != null && toast != _shownToast && toast.gameObject.activeInHierarchy)
                    output.WriteLine(Notice(toast));
                // Remembered even when hidden, so the same toast object hidden and then shown
                // again is not printed a second time.
                _shownToast = toast;
            }
        }

        /// <summary>
        /// 'call ScanApplication StartScan' finds the view by type name and invokes its public
        /// instance method StartScan with no arguments; words after the method name become
        /// arguments, converted to each candidate's parameter types.
        /// </summary>
        private static void Call(string[] args, TextWriter output)
        {
            // As an inspector-wired button does, this reaches the view even where it is hidden.
            var view = FindView(args[0]);
            if (view == null)
            {
                output.WriteLine("no view " + args[0]);
                return;
            }
            // 'call A B 1 2' gives the method name 'B' and the argument words '1' and '2'; with no
            // method word the name is empty and nothing matches.
            var values = args.Length > 1 ? args[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();
            var name = values.Length > 0 ? values[0] : "";
            var given = values.Skip(1).ToArray();
            foreach (var method in view.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var parameters = method.GetParameters();
                // Overloads are told apart only by name, argument count and whether every word
                // converts, tried in the order reflection lists them.
                if (method.Name != name || parameters.Length != given.Length) continue;
                var converted = new object[given.Length];
                var fits = true;
                for (var i = 0; i < given.Length && fits; i++)
                    fits = Convert(given[i], parameters[i].ParameterType, out converted[i]);
                if (!fits) continue;
                try
                {
                    method.Invoke(view, converted);
                }
                catch (TargetInvocationException error)
                {
                    // An exception thrown inside the view's method is printed instead of passed
                    // on, and the method still counts as the one called.
                    output.WriteLine("error: " + error.InnerException);
                }
                return;
            }
            output.WriteLine($"no public method {name} on {args[0]} taking {given.Length} argument(s) like these");
        }

        /// <summary>
        /// Converts one command word to a parameter type and reports whether that worked; types not
        /// listed never convert. Examples: 'browser' for an enum parses case-insensitively, '0.5'
        /// for a float uses invariant culture, and '10,-4' for a Vector2 gives (10, -4).
        /// </summary>
        private static bool Convert(string text, System.Type type, out object value)
        {
            value = null;
            if (type == typeof(string)) value = text;
            else if (type.IsEnum && Enum.TryParse(type, text, true, out var member)) value = member;
            else if (type == typeof(int) && int.TryParse(text, out var number)) value = number;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real)) value = real;
            else if (type == typeof(bool) && (text == "on" || text == "off" || bool.TryParse(text, out _))) value = text == "on" || text == "true";
            else if (type == typeof(Vector2) && text.Split(',') is { Length: 2 } xy
                && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) value = new Vector2(x, y);
            // Every branch that matches sets a non-null value (for a string, the word itself), so
            // null means no branch applied or its parse failed.
            return value != null;
        }

        private static void Click(string[] args, TextWriter output)
        {
            // The target is the field's value or else a child object of that name; Member has
            // already printed why when it is null.
            var target = Member(args[0], output);
            if (target == null) return;
            // The words after the target may hold a row index and 'double' in either order: '3
            // double' and 'double 3' both click row 3 twice.
            var words = args.Length > 1 ? args[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();
            var clicks = words.Contains("double") ? 2 : 1;
            var row = words.FirstOrDefault(word => word != "double");
            if (row != null)
            {
                // A non-numeric row word throws FormatException, reported by Execute as bad
                // arguments. A list value picks its element; any other object picks among its
                // active children.
                target = Row(target, int.Parse(row));
                if (target == null)
                {
                    output.WriteLine($"no row {row} in {args[0]}");
                    return;
                }
            }
            var node = Node(target);
            // The button is the target itself, a button on its object, or the first button below
            // it, with hidden ones included.
            var button = target as Button ?? node.GetComponent<Button>() ?? node.GetComponentInChildren<Button>(true);
            // An object that is not a button (a window's title bar) takes the press on its own handlers.
            var pressed = button != null ? button.gameObject : node.GetComponents<Component>().Any(handler => handler is IPointerDownHandler or IPointerClickHandler) ? node : null;
            if (pressed == null)
            {
                output.WriteLine(args[0] + " takes no clicks");
                return;
            }
            // Only buttons are checked for being hidden or non-interactable; an object that only
            // has handlers gets the events regardless.
            if (button != null && Refused(button, args[0], output)) return;
            // As the event system does: pointer down and click go to the pressed object's handlers;
            // the second click of a double-click counts 2.
            for (var count = 1; count <= clicks; count++)
            {
                // A fresh left-button event per click, with clickCount 1 and then 2; no pointer-up
                // is sent and the position stays at zero.
                var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = count };
                Send<IPointerDownHandler>(pressed, down => down.OnPointerDown(pointer));
                Send<IPointerClickHandler>(pressed, click => click.OnPointerClick(pointer));
            }
        }

        /// <summary>
        /// As the event system does for a pointer pressed on the object and moved by dx,dy: pointer
        /// down, begin drag, then drag.
        /// </summary>
        private static void Drag(string[] args, TextWriter output)
        {
            // Ends quietly when the dx,dy text does not convert; only a failed path prints a
            // message, from Member.
            var part = Member(args[0], output);
            if (part == null || !Convert(args[1], typeof(Vector2), out var by)) return;
            var node = Node(part);
            // Down and begin-drag see position (0,0); the drag event then carries the offset
            // itself. Only the object's own handlers get the events, and no end-drag or pointer-up
            // follows.
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            Send<IPointerDownHandler>(node, down => down.OnPointerDown(pointer));
            Send<IBeginDragHandler>(node, begin => begin.OnBeginDrag(pointer));
            pointer.position = (Vector2)by;
            Send<IDragHandler>(node, drag => drag.OnDrag(pointer));
        }

        /// <summary>
        /// The pointer enters (on) or leaves (off) the object; as the event system does, the object
        /// and each of its parents get the event.
        /// </summary>
        private static void Pointer(string target, TextWriter output, bool enter)
        {
            // Member has already printed the reason when the path does not resolve.
            var part = Member(target, output);
            if (part == null) return;
            var pointer = new PointerEventData(EventSystem.current);
            // Walks from the object up to the scene root, handing each level's handlers the same
            // event object.
            for (var node = Node(part).transform; node != null; node = node.parent)
            {
                if (enter) Send<IPointerEnterHandler>(node.gameObject, over => over.OnPointerEnter(pointer));
                else Send<IPointerExitHandler>(node.gameObject, leave => leave.OnPointerExit(pointer));
            }
            // For an object with a UITooltip, the tooltip's panel is read by reflection. It prints
            // as hidden, or as shown with the first text under it.
            if (Node(part).GetComponent<UITooltip>() is UITooltip tip && Scenes.Get(tip, "_panel") is GameObject panel)
                output.WriteLine("tooltip " + (panel.activeSelf ? "shown: " + panel.GetComponentInChildren<TMP_Text>(true)?.text : "hidden"));
        }

        private static void Send<T>(GameObject node, Action<T> handle)
        {
            // Every component on this object that implements T gets the call, in component order;
            // children are not reached.
            foreach (var handler in node.GetComponents<Component>().OfType<T>().ToList()) handle(handler);
        }

        /// <summary>
        /// Empty text clears the field; the refusal rules of Control apply.
        /// </summary>
        private static void Type(string target, string text, TextWriter output) =>
            Control<TMP_InputField>(target, output, field => field.text = text);

        /// <summary>
        /// Shared by type, toggle and slide. The path is resolved, and a T must sit on that object
        /// itself, not a child. Hidden or non-interactable controls are refused, and otherwise the
        /// change is applied through the control's property, which raises its change event as user
        /// input would.
        /// </summary>
        private static void Control<T>(string target, TextWriter output, Action<T> use) where T : Selectable
        {
            var part = Member(target, output);
            if (part == null) return;
            if (Node(part).GetComponent<T>() is not T control) output.WriteLine(target + " is not a " + typeof(T).Name);
            else if (!Refused(control, target, output)) use(control);
        }

        private static bool Refused(Selectable control, string name, TextWriter output)
        {
            // Hidden is tested first, so an inactive control reports 'hidden' even when it is also
            // non-interactable; IsInteractable also takes parent CanvasGroups into account.
            var reason = !control.gameObject.activeInHierarchy ? "hidden" : !control.IsInteractable() ? "off" : null;
            if (reason != null) output.WriteLine($"refused: {name} is {reason}");
            return reason != null;
        }

        /// <summary>
        /// "View.field": the field's value, else a child object of that name.
        /// </summary>
        private static object Member(string path, TextWriter output)
        {
            // The split is at the last dot: 'StoreItemView.SSD._buyButton' gives the view
            // 'StoreItemView.SSD' and the name '_buyButton'. A path with no dot, or one starting
            // with a dot, finds no view.
            var dot = path.LastIndexOf('.');
            var view = dot > 0 ? FindView(path[..dot]) : null;
            if (view == null)
            {
                output.WriteLine("no view " + (dot > 0 ? path[..dot] : path));
                return null;
            }
            var name = path[(dot + 1)..];
            // Searches fields of the view's class and its bases up to MonoBehaviour, private ones
            // included; the first field with that name wins.
            var value = Fields(view).FirstOrDefault(field => field.Name == name)?.GetValue(view);
            // Falls back to a descendant with that object name, inactive ones included, when no
            // field matches or the field is empty; the view's own object is searched too.
            value ??= view.GetComponentsInChildren<Transform>(true).FirstOrDefault(child => child.name == name)?.gameObject;
            if (value == null) output.WriteLine($"no {name} in {path[..dot]}");
            return value;
        }

        /// <summary>
        /// A list row by index: an element of an array field, or the n-th shown row under a root.
        /// </summary>
        private static object Row(object list, int index)
        {
            // An IList value (arrays included) is indexed directly; anything else is indexed over
            // its active direct children. With children shown, hidden, shown, shown, row 2 picks
            // the last one.
            var rows = list as IList ?? Node(list).transform.Cast<Transform>().Where(child => child.gameObject.activeSelf).ToList();
            return index >= 0 && index < rows.Count ? rows[index] : null;
        }

        private static IEnumerable<FieldInfo> Fields(MonoBehaviour view)
        {
            // Each level gives only its own declared fields, so an inherited field is listed once;
            // MonoBehaviour and the engine types above it are not searched.
            for (var type = view.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
            }
        }

        /// <summary>
        /// Accepts a GameObject or a Component; any other value fails the cast.
        /// </summary>
        private static GameObject Node(object part) => part as GameObject ?? ((Component)part).gameObject;

        /// <summary>
        /// A view of the loaded scenes by type name, or by object name ("StoreItemView.SSD").
        /// </summary>
        private static MonoBehaviour FindView(string name)
        {
            // Scenes, roots and components are searched in order, inactive objects included, and
            // the first match returns, so a type name shared by two views yields the first one
            // found.
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    foreach (var view in root.GetComponentsInChildren<MonoBehaviour>(true))
                    {
                        var type = view.GetType().Name;
                        // The object-name form needs the type name and a dot: 'StoreItemView.SSD'
                        // matches only a StoreItemView whose object carries exactly that name.
                        if (type == name || view.gameObject.name == name && name.StartsWith(type + ".")) return view;
                    }
                }
            }
            return null;
        }

        private static void Show(string name, TextWriter output)
        {
            // Reports a missing view, a hidden view or the full listing; an active notification
            // card is appended in every case.
            var view = FindView(name);
            if (view == null) output.WriteLine("no view " + name);
            else if (!view.gameObject.activeInHierarchy) output.WriteLine(name + ": hidden");
            else
            {
                output.WriteLine("== " + name);
                // Panels are the view's GameObject fields, skipping empty ones and those carrying
                // a Button, each marked on or off by whether it is active in the hierarchy.
                var panels = Fields(view).Select(field => field.GetValue(view)).OfType<GameObject>().Where(panel => panel != null && panel.GetComponent<Button>() == null)
                    .Select(panel => panel.name + (panel.activeInHierarchy ? " on" : " off")).ToList();
                if (panels.Count > 0) output.WriteLine("panels: " + string.Join(", ", panels));
                // The view's own object is the top level, so a window shown directly lists its
                // content under its summary line.
                Print(view.transform, output, true);
            }
            if (FindView("NotificationToast") is NotificationToast toast && toast.gameObject.activeInHierarchy) output.WriteLine(Notice(toast));
        }

        /// <summary>
        /// Prints the shown parts under node: texts, inputs, buttons with on/off, toggles, sliders,
        /// images with a sprite, sounds, list rows, chat bubbles and windows (one line each).
        /// </summary>
        private static void Print(Transform node, TextWriter output, bool top = false, string row = null)
        {
            var go = node.gameObject;
            var window = go.GetComponent<DesktopWindow>();
            // Inactive objects are skipped with everything below them, except a window reporting
            // IsOpen, so a minimized window is still listed.
            if (!go.activeSelf && !(window != null && window.IsOpen)) return;
            if (window != null)
            {
                var rect = window.Rect;
                // Visible prints as open, open but not visible as minimized, and anything else as
                // closed; position and size are rounded to whole units.
                output.WriteLine($"window {window.Application}: " + (window.IsVisible ? "open" : window.IsOpen ? "minimized" : "closed") +
                    (window.IsFocused ? ", focused" : "") + (window.IsMaximized ? ", maximized" : "") +
                    $", at {rect.anchoredPosition.x:0},{rect.anchoredPosition.y:0} size {rect.sizeDelta.x:0}x{rect.sizeDelta.y:0}");
                // Below the top level a window prints only this line, so listing the desktop gives
                // one line per window instead of each application's content.
                if (!top) return;
            }
            // Notification cards are printed separately, through Notice.
            if (go.GetComponent<NotificationToast>() != null) return;
            // A numbered row or a chat bubble collapses to one line of its texts, and nothing
            // below it is walked.
            if (row != null || go.GetComponent<ChatMessageView>() != null)
            {
                var button = go.GetComponentInChildren<Button>();
                // Selection comes from the conclusion option itself when there is one; otherwise
                // it means the first active button's normal colour is not white.
                var selected = go.GetComponent<ConclusionOptionView>() is ConclusionOptionView option ? option.IsSelected : button != null && button.colors.normalColor != Color.white;
                var state = (button != null && !button.IsInteractable() ? " (off)" : "") + (selected ? " (selected)" : "");
                output.WriteLine((row != null ? "  " + row + ". " : "  chat: ") + Texts(go) + state);
                return;
            }
            // The first matching kind wins, in the order button, input, toggle, slider, non-empty
            // text, enabled image with a sprite, audio source; a multi-line text continues on
            // lines indented by four spaces.
            var line = go.GetComponent<Button>() is Button pressable ? $"[{go.name}{Caption(go)}] " + (pressable.IsInteractable() ? "on" : "off")
                : go.GetComponent<TMP_InputField>() is TMP_InputField input ? $"{go.name}: \"{input.text}\"" + (input.IsInteractable() ? "" : " (off)")
                : go.GetComponent<Toggle>() is Toggle toggle ? $"{go.name}: " + (toggle.isOn ? "on" : "off") + (toggle.IsInteractable() ? "" : " (off)")
                : go.GetComponent<Slider>() is Slider slider ? $"{go.name}: {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}"
                : go.GetComponent<TMP_Text>() is TMP_Text text && !string.IsNullOrEmpty(text.text) ? $"{go.name}: {text.text.Replace("\n", "\n    ")}"
                : go.GetComponent<Image>() is Image image && image.sprite != null && image.enabled ? $"{go.name}: {image.sprite.name}"
                : go.GetComponent<AudioSource>() is AudioSource source ? $"{go.name}: volume {source.volume.ToString("0.##", CultureInfo.InvariantCulture)}" +
                    (source.isPlaying ? $", playing {source.clip.name}" : "") + (source.lastOneShotClip != null ? $", last sound {source.lastOneShotClip.name} x{source.lastOneShotVolume.ToString("0.##", CultureInfo.InvariantCulture)}" : "")
                : null;
            if (line != null) output.WriteLine(line);
            // LayoutElement uses a negative preferred height when none is set, so only a set
            // height is printed.
            if (go.GetComponent<LayoutElement>() is LayoutElement layout && layout.preferredHeight >= 0)
                output.WriteLine($"{go.name} layout height {layout.preferredHeight:0}");
            // A printed button stops here, since its label already shows in the caption.
            if (line != null && go.GetComponent<Button>() != null) return;
            var index = 0;
            // Row numbers start at 0 and count only active children that are list items or
            // conclusion options; other children print without a number.
            foreach (Transform child in node)
                Print(child, output, false, child.gameObject.activeSelf && (child.GetComponent<ListItemView>() != null || child.GetComponent<ConclusionOptionView>() != null) ? (index++).ToString() : null);
        }

        /// <summary>
        /// The card's texts, followed by '(opens)' when its open button, read by reflection, is
        /// interactable.
        /// </summary>
        private static string Notice(NotificationToast toast) =>
            "notice: " + Texts(toast.gameObject) + (((Button)Scenes.Get(toast, "_openButton")).IsInteractable() ? " (opens)" : "");

        private static string Caption(GameObject button)
        {
            // Only the first active text below the button is used, and an empty label adds
            // nothing.
            var label = button.GetComponentInChildren<TMP_Text>();
            return label == null || string.IsNullOrEmpty(label.text) ? "" : " \"" + label.text + "\"";
        }

        /// <summary>
        /// The shown, non-empty texts under a row, bubble or card, joined by " | ".
        /// </summary>
        private static string Texts(GameObject node) =>
            string.Join(" | ", node.GetComponentsInChildren<TMP_Text>().Where(text => !string.IsNullOrEmpty(text.text)).Select(text => text.text.Replace("\n", " / ")));
    }
}
