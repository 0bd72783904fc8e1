// The engine's part, which no registry serves: builds the scene as the editor would have saved it
// and popups as their prefabs would be, runs the frame loop, and turns typed commands into what a
// player's taps and the rest of the game would do.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using strange.extensions.context.impl;

/// <summary>
/// Each command runs, then one frame, then the screen is printed again; a command that fails to
/// parse prints the usage instead.
/// </summary>
public static class Example
{
    /// <summary>
    /// Printed in place of a frame and a print when a command fails to parse. ALIGN is a
    /// PopupView.AlignType name, and CENTER is used when it is left out.
    /// </summary>
    const string Usage = "commands: lifeshop N [ALIGN] | booster TYPE [ALIGN] | bundle AMOUNT GEMS"
        + " | tap buy|ask|connect|invite|bundle|cancel | timer SECONDS_AGO | loading on|off | screen W H | scene | wait SECONDS";

    /// <summary>
    /// root is the "Game" object that carries GameContextView, and canvas is its "MainCanvas"
    /// child. LoadScene replaces both, so context, Database and Print always read the current ones.
    /// </summary>
    public static GameObject root, canvas;

    /// <summary>
    /// Built under a root of its own rather than under Game, so Print walks it as a second tree.
    /// </summary>
    public static LoadingView loading;

    /// <summary>
    /// The tile made by the last bundle command, which "tap bundle" uses. Once the scene command
    /// destroys it, it compares equal to null, so that tap prints the usage.
    /// </summary>
    public static LifeItemView bundle;

    /// <summary>
    /// Looked up on each use, so after a scene reload it is the new root's context, with fresh
    /// bindings.
    /// </summary>
    public static Context context => root.GetComponent<GameContextView>().context;

    /// <summary>
    /// The optional arguments are the starting lives and gems, 5 and 0 when absent. A non-numeric
    /// argument throws here, outside Execute's catch.
    /// </summary>
    public static void Main(string[] args)
    {
        LoadScene(args.Length > 0 ? int.Parse(args[0]) : 5, args.Length > 1 ? int.Parse(args[1]) : 0);
        Print();
        for (string line; (line = Console.ReadLine()) != null;)
            Execute(line);
    }

    /// <summary>
    /// Loads the scene, saved as the editor would have, with the player's saved lives and gems,
    /// and runs its first frame.
    /// </summary>
    public static void LoadScene(int lives, int gems)
    {
        // Destroys the previous Game and Loading roots; objects kept by DontDestroyOnLoad, such as
        // DOTween's, survive.
        Engine.LoadScene();
        root = Node("Game", null);
        // Built inactive so that no Awake runs while parts are missing. SetActive(true) below
        // wakes the root's GameContextView before any child, so the context is bound when the
        // views below wake.
        root.SetActive(false);
        root.AddComponent<GameContextView>();
        var camera = Node("Main Camera", root);
        // Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        canvas = Node("MainCanvas", root, Screen.width, Screen.height);
        canvas.tag = "MainCanvas";
        canvas.AddComponent<Canvas>();
        var shroud = Node("Shroud", canvas).AddComponent<Image>();
        shroud.color = new Color(0, 0, 0, 0.6f);
        shroud.gameObject.AddComponent<HDShroudView>();
        var lifeMeter = Node("LifeMeter", canvas).AddComponent<LifeMeterView>();
        // Set fills the meters' text fields by reflection, whatever their access, as loading a
        // saved scene would.
        Set(lifeMeter, "txtTime", Label("Time", lifeMeter.gameObject));
        var gemMeter = Node("GemMeter", canvas).AddComponent<GemMeterView>();
        Set(gemMeter, "txtGem", Label("Gems", gemMeter.gameObject));
        var audio = Node("Audio", canvas).AddComponent<AudioManager>();
        // One clip per SFX.Type, in enum order and named after it, because AudioManager.Play
        // indexes clips by (int)type: POPUP_OUT, the second, plays clips[1] and logs "sound:
        // POPUP_OUT".
        Set(audio, "clips", Array.ConvertAll(Enum.GetNames(typeof(SFX.Type)), name => new AudioClip { name = name }));
        root.SetActive(true);
        // The DatabaseManager exists only after GameContextView's Awake has bound it, so the
        // balances are set after activation. The gem meter reads them in its Start, during the
        // first frame below.
        Database().SetLife(lives);
        Database().SetGem(gems);

        // Kept inactive until both image fields are set, so LoadingView wakes with them in place.
        var loadingRoot = Node("Loading", null);
        loadingRoot.SetActive(false);
        loading = loadingRoot.AddComponent<LoadingView>();
        foreach (var image in new[] { "backdrop", "ring" })
        {
            var node = Node(image, loadingRoot);
            // Each image starts inactive, so Print skips it until something turns it on.
            node.SetActive(false);
            Set(loading, image, node.AddComponent<Image>());
        }
        loadingRoot.SetActive(true);
        // Runs one frame, so every Start has run before the first print.
        Engine.Run(0);
    }

    /// <summary>
    /// Resolved through the current context on every call; the binding is a singleton, so all calls
    /// within one scene give the same instance.
    /// </summary>
    public static DatabaseManager Database() => context.injectionBinder.GetInstance<DatabaseManager>();

    public static PopupView Top()
    {
        var popups = context.injectionBinder.GetInstance<Stack<PopupView>>();
        return popups.Count > 0 ? popups.Peek() : null;
    }

    /// <summary>
    /// Runs one command, then a frame, and prints the screen.
    /// </summary>
    public static void Execute(string line)
    {
        // A blank line splits into no words, so a[0] throws IndexOutOfRangeException and the usage
        // is printed.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (a[0])
            {
                case "lifeshop":
                    var needed = int.Parse(a[1]);
                    // The word after the count, if present, names the alignment.
                    var shop = Popup<LifeShopView>("LifeShop", Align(a, 2));
                    shop.textAmount = Label("Amount", shop.gameObject);
                    shop.textPrice = Label("Price", shop.gameObject);
                    shop.textDescription = Label("Description", shop.gameObject, "Get lives to play on!");
                    shop.lifeItem = Node("LifeItem", shop.gameObject);
                    shop.lifeItem.AddComponent<SFX>();
                    shop.lifeItem.AddComponent<ButtonClickEffect>();
                    shop.lifeItem.AddComponent<Button>();
                    shop.button = Node("Buy", shop.gameObject);
                    shop.gButtonAsk = Node("Ask", shop.gameObject);
                    shop.gButtonConnect = Node("Connect", shop.gameObject);
                    shop.gButtonInvite = Node("Invite", shop.gameObject);
                    // Ask and Invite start hidden, while Buy and Connect start shown.
                    shop.gButtonAsk.SetActive(false);
                    shop.gButtonInvite.SetActive(false);
                    // The popup wakes and inits before Show, as it does when the game opens one.
                    Open(shop);
                    shop.Show(needed);
                    break;
                // Types that begin with PRE_LEVEL_ go to the pre-level shop; any other name falls
                // through to the general booster shop below. An unknown name makes Enum.Parse
                // throw ArgumentException, which prints the usage.
                case "booster" when a[1].StartsWith("PRE_LEVEL_"):
                    var type = Enum.Parse<BoosterType>(a[1]);
                    var preShop = Popup<PreBoosterShopView>("PreBoosterShop", Align(a, 2));
                    preShop.imgIcon = Node("Icon", preShop.gameObject).AddComponent<Image>();
                    preShop.txtDescription = Label("Description", preShop.gameObject);
                    preShop.sprExtraMoves = new Sprite(120, 100);
                    preShop.sprStripeBombs = new Sprite(140, 90);
                    preShop.sprSuperColors = new Sprite(100, 110);
                    preShop.boosterItemView = Item(preShop.gameObject);
                    Open(preShop);
                    preShop.Show(type);
                    break;
                case "booster":
                    // Reuses the variable declared in the case above, because every section of a
                    // switch shares one scope.
                    type = Enum.Parse<BoosterType>(a[1]);
                    var boosterShop = Popup<NewBoosterShopView>("BoosterShop", Align(a, 2));
                    Set(boosterShop, "txtDescription", Label("Description", boosterShop.gameObject));
                    foreach (var icon in new[] { "Hammer", "Brush", "SuperColor" })
                        Set(boosterShop, "gIcon" + icon, Node(icon, boosterShop.gameObject));
                    Set(boosterShop, "boosterItemView", Item(boosterShop.gameObject));
                    Open(boosterShop);
                    boosterShop.Show(type);
                    break;
                case "bundle":
                    var amount = int.Parse(a[1]);
                    var gemAmount = int.Parse(a[2]);
                    // The tile stays inactive while its fields are set, so activating it at the
                    // end runs Awake with them in place; "bundle 3 90" makes a tile for 3 lives at
                    // 90 gems.
                    bundle = Prefab("LifeBundle").AddComponent<LifeItemView>();
                    bundle.amount = amount;
                    bundle.gemAmount = gemAmount;
                    bundle.txtLifeAmount = Label("Amount", bundle.gameObject);
                    bundle.txtGemAmount = Label("Price", bundle.gameObject);
                    bundle.gameObject.SetActive(true);
                    break;
                case "tap":
                    Tap(a[1]);
                    break;
                case "timer":
                    // Starts the refill as if it had begun that many seconds ago: "timer 30"
                    // passes a start time 30 seconds before now.
                    context.injectionBinder.GetInstance<PlayerLifeTimer>().Start(DateTime.Now.AddSeconds(-double.Parse(a[1])));
                    break;
                // Any other word falls through to default and prints the usage.
                case "loading" when a[1] == "on" || a[1] == "off":
                    LoadingView.SetVisible(a[1] == "on");
                    break;
                case "screen":
                    // The canvas is resized to match and any open popup is laid out again: "screen
                    // 1920 1080" is wider than tall, so the top popup takes its landscape layout.
                    Screen.SetResolution(int.Parse(a[1]), int.Parse(a[2]), true);
                    canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
                    var top = Top();
                    if (top != null && Utils.IsLandscape())
                        top.UseLandscapeLayout();
                    else if (top != null)
                        top.UsePortraitLayout();
                    break;
                case "scene":
                    // Reloads with the current balances, because a fresh DatabaseManager would
                    // start at five lives and no gems.
                    LoadScene(Database().GetLife(), Database().GetGem());
                    break;
                case "wait":
                    // Runs frames on the real clock for that long, so timers, coroutines and
                    // tweens advance.
                    Engine.Run(float.Parse(a[1]));
                    break;
                default:
                    throw new ArgumentException(line);
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine(Usage);
            // No frame runs and nothing is printed after a failed command.
            return;
        }
        // This frame lets Awake, Start and Update react to the command before the print.
        Engine.Run(0);
        Print();
    }

    // The taps that the editor wires to the buttons of the top popup and of the bundle tile.
    static void Tap(string button)
    {
        var top = Top();
        var shop = top as LifeShopView;
        // The bundle tile is checked first, and cancel works on any popup; the other buttons need
        // a LifeShopView on top. For example, "tap buy" over a booster shop finds shop null and
        // prints the usage.
        Action tap = button == "bundle" && bundle != null ? bundle.OnItemSelected
            : button == "cancel" && top != null ? top.OnCancel
            : shop == null ? null
            : button == "buy" ? shop.OnItemSelected
            : button == "ask" ? shop.OnAskForLife
            : button == "connect" ? shop.OnConnect
            : button == "invite" ? shop.OnInvite
            : null;
        if (tap == null)
            throw new ArgumentException(button);
        tap();
    }

    /// <summary>
    /// Prints each active object with its text, its image's alpha, and its position and scale
    /// where they are not the default; then the lives and gems.
    /// </summary>
    public static void Print()
    {
        // Walks the Game tree first, then the loading screen's separate tree.
        foreach (var top in new[] { root, LoadingView.instance.gameObject })
        {
            // Yields only objects that are active in the hierarchy, each parent before its
            // children.
            foreach (var t in top.transform.GetComponentsInChildren<Transform>())
            {
                var line = t.gameObject.name;
                // Two spaces are added per ancestor: the Time label under LifeMeter, MainCanvas
                // and Game gets six.
                for (var p = t.parent; p != null; p = p.parent)
                    line = "  " + line;
                var text = t.GetComponent<TextMeshProUGUI>();
                // Empty or null texts are left off, and newlines become spaces so that each object
                // stays on one line.
                if (text != null && !string.IsNullOrEmpty(text.text))
                    line += " \"" + text.text.Replace("\n", " ") + "\"";
                var image = t.GetComponent<Image>();
                // The shroud, for example, prints "Shroud alpha 0.6".
                if (image != null && image.enabled)
                    line += " alpha " + image.color.a.ToString("0.##");
                if (t.localPosition != Vector3.zero)
                    line += " at " + t.localPosition;
                if (t.localScale != Vector3.one)
                    line += " scale " + t.localScale;
                Console.WriteLine(line);
            }
        }
        Console.WriteLine("lives " + Database().GetLife() + ", gems " + Database().GetGem());
    }

    /// <summary>
    /// The RectTransform replaces the plain Transform and carries the size. The parent is set last,
    /// which wakes the node if that parent is active.
    /// </summary>
    static GameObject Node(string name, GameObject parent, float width = 0, float height = 0)
    {
        var node = new GameObject(name);
        node.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        node.transform.parent = parent?.transform;
        return node;
    }

    static TextMeshProUGUI Label(string name, GameObject parent, string text = null)
    {
        var label = Node(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    // An instance of a prefab, under the MainCanvas, not yet woken.
    static GameObject Prefab(string name, float width = 0, float height = 0)
    {
        // Made as a root, deactivated, and only then moved under the canvas, so nothing in it
        // wakes until Open or SetActive(true).
        var node = Node(name, null, width, height);
        node.SetActive(false);
        node.transform.parent = canvas.transform;
        return node;
    }

    /// <summary>
    /// A missing word gives CENTER; an unknown name throws ArgumentException.
    /// </summary>
    static PopupView.AlignType Align(string[] a, int index) =>
        a.Length > index ? Enum.Parse<PopupView.AlignType>(a[index]) : PopupView.AlignType.CENTER;

    // A popup prefab: a panel with a background holding side panels and a scroll view.
    static T Popup<T>(string name, PopupView.AlignType alignType) where T : PopupView
    {
        // The popup and its background are 800 by 1000, with a 700 by 900 viewport inside the
        // scroll view.
        var popup = Prefab(name, 800, 1000);
        var background = Node("Background", popup, 800, 1000);
        Node("Left Side", background);
        Node("Right Side", background);
        var scroll = Node("Scroll", background).AddComponent<ScrollRect>();
        scroll.viewport = Node("Viewport", scroll.gameObject, 700, 900).GetComponent<RectTransform>();
        var view = popup.AddComponent<T>();
        // Set before the popup wakes, so Awake and init see the chosen alignment.
        Set(view, "alignType", alignType);
        return view;
    }

    static BoosterItemView Item(GameObject parent)
    {
        var item = Node("Bundle", parent).AddComponent<BoosterItemView>();
        item.txtAmount = Label("Amount", item.gameObject);
        item.txtGemAmount = Label("Price", item.gameObject);
        return item;
    }

    // Opens a popup as the game does: the prefab's instance wakes, then init.
    static void Open(PopupView popup)
    {
        // Activation sends Awake first, so init runs on an awake view.
        popup.gameObject.SetActive(true);
        popup.init();
    }

    // Sets a serialized field, private ones too, as Unity's loading does.
    static void Set(object target, string field, object value)
    {
        // Without DeclaredOnly, GetField finds inherited public fields but not a base class's
        // private ones, hence the walk up the chain. A name that no class in the chain declares
        // leaves type null, and the next GetField throws NullReferenceException.
        for (var type = target.GetType(); ; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
    }
}
