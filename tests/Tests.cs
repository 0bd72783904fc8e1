/*
 * Xunit tests drive the game's shroud, loading overlay, popups, life meter and shops through the
 * Example scene helpers and the Engine clock, then check scene objects, texts, and the player's
 * lives and gems. Xunit builds a new instance for every test, so the constructor's reset runs
 * before each one. Engine.Run advances time, which lets fades, slides and countdowns be checked
 * part-way through. String commands passed to Example.Execute open popups, tap buttons, resize the
 * screen or reload the scene, and the helpers below reach UI objects by their child names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;
using Xunit;

// The engine stand-in is one world: tests run one at a time, each from a freshly loaded scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests
{
    /// <summary>
    /// Logging out and going back to a 1080 by 1920 portrait screen keep one test's login or
    /// rotation from reaching the next. The sums in these tests read LoadScene's two numbers as
    /// lives and gems, so every test starts at 5 lives and 0 gems unless it loads again.
    /// </summary>
    public Tests()
    {
        FB.LogOut();
        Screen.SetResolution(1080, 1920, true);
        Example.LoadScene(5, 0);
    }

    /// <summary>
    /// Walks the given child names in order, each one relative to the last child found, so a path
    /// can name a nested object such as Background then Left Side.
    /// </summary>
    static Transform Find(Component from, params string[] path)
    {
        var t = from.transform;
        foreach (var name in path)
            t = t.Find(name);
        return t;
    }

    static string Text(Component from, params string[] path) => Find(from, path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Reads activeSelf, the object's own flag, so a child counts as shown even while one of its
    /// parents is inactive.
    /// </summary>
    static bool Shown(Component from, string name) => Find(from, name).gameObject.activeSelf;

    static Image Shroud => HDShroudView.instance.GetComponent<Image>();

    /// <summary>
    /// The tests expect null from this text at full lives in the starting scene, but an empty
    /// string once lives have just become full.
    /// </summary>
    static string LifeTime => Text(Example.canvas.transform, "LifeMeter", "Time");

    static void AssertLivesAndGems(int lives, int gems)
    {
        Assert.Equal(lives, Example.Database().GetLife());
        Assert.Equal(gems, Example.Database().GetGem());
    }

    [Fact]
    public void ShroudFadesInAndOutAndCallsBackWithNoShroud()
    {
        var calls = 0;
        HDShroudView.FadeIn(() => calls++);
        // After 0.4 s the fade-in has reached the plain FadeIn opacity of 0.6, checked to three
        // decimals.
        Engine.Run(0.4f);
        Assert.True(Shroud.enabled);
        Assert.Equal(0.6f, Shroud.color.a, 3);
        HDShroudView.FadeOut(() => calls++);
        Engine.Run(0.4f);
        Assert.False(Shroud.enabled);
        // Once the Example scene is gone there is no shroud, yet both fades must still call back
        // at once, which takes the count from 2 to 4 with no Engine.Run.
        Engine.LoadScene();
        HDShroudView.FadeIn(() => calls++);
        HDShroudView.FadeOut(() => calls++);
        Assert.Equal(4, calls);
    }

    [Fact]
    public void ShroudCountsNestedFadesAndKeepsACustomOpacityForOneFadeIn()
    {
        HDShroudView.FadeIn();
        Engine.Run(0.1f);
        // A fade-out started 0.1 s into a fade-in must still end hidden.
        HDShroudView.FadeOut(null);
        Engine.Run(0.4f);
        Assert.False(Shroud.enabled);
        HDShroudView.FadeIn();
        Engine.Run(0.4f);
        var innerShown = false;
        // A second fade-in while the shroud is shown calls back at once and is counted: the first
        // fade-out leaves the shroud at 0.6, and only the second one hides it.
        HDShroudView.FadeIn(() => innerShown = true);
        Assert.True(innerShown);
        HDShroudView.FadeOut(null);
        Engine.Run(0.4f);
        Assert.True(Shroud.enabled);
        Assert.Equal(0.6f, Shroud.color.a, 3);
        HDShroudView.FadeOut(null);
        Engine.Run(0.4f);
        // The 0.9 opacity holds for this fade-in only; the next plain FadeIn goes back to 0.6.
        HDShroudView.FadeIn(null, 0.9f);
        Engine.Run(0.4f);
        Assert.Equal(0.9f, Shroud.color.a, 3);
        HDShroudView.FadeOut(null);
        Engine.Run(0.4f);
        HDShroudView.FadeIn();
        Engine.Run(0.4f);
        Assert.Equal(0.6f, Shroud.color.a, 3);
    }

    [Fact]
    public void LoadingShowsSpinsAndHidesAndSurvivesSceneLoads()
    {
        var loading = LoadingView.instance;
        var ring = Find(loading, "ring");
        Example.Execute("loading on");
        Engine.Run(0.3f);
        var angle = ring.eulerAngles.z;
        Engine.Run(0.1f);
        Assert.True(Shown(loading, "backdrop"));
        Assert.Equal(1f, ring.GetComponent<Image>().color.a);
        // The two samples taken 0.1 s apart must differ in the ring's z angle, which is how the
        // test sees the spin.
        Assert.NotEqual(angle, ring.eulerAngles.z);
        Example.Execute("scene");
        // Reloading the scene must keep the very same LoadingView instance.
        Assert.Same(loading, LoadingView.instance);
        Example.Execute("loading off");
        Engine.Run(0.1f);
        // Showing again 0.1 s into a hide must bring the ring back.
        Example.Execute("loading on");
        Engine.Run(0.5f);
        Assert.True(Shown(loading, "ring"));
        Example.Execute("loading off");
        Engine.Run(0.5f);
        Assert.False(Shown(loading, "backdrop"));
        Assert.False(Shown(loading, "ring"));
    }

    [Fact]
    public void LoadingIgnoresARepeatedShowAndTheNewSceneCopyHandsOverItsCamera()
    {
        var ring = Find(LoadingView.instance, "ring").GetComponent<Image>();
        LoadingView.SetVisible(true);
        Engine.Run(0.15f);
        // A second show 0.15 s in must not restart the fade, so the alpha is still above 0.5 after
        // a zero-length step.
        LoadingView.SetVisible(true);
        Engine.Run(0);
        Assert.True(ring.color.a > 0.5f);
        Example.Execute("scene");
        // The copy in the newly loaded scene is gone, which Unity's overloaded == reports as null,
        // and the kept instance's canvas now renders with that scene's main camera.
        Assert.True(Example.loading == null);
        Assert.Same(Camera.main, LoadingView.instance.GetComponent<Canvas>().worldCamera);
        LoadingView.SetVisible(false);
        Engine.Run(0.5f);
    }

    [Fact]
    public void PopupSlidesInOverTheShroudAndCancelSlidesOutDestroysAndCallsBack()
    {
        Example.Execute("lifeshop 1");
        var popup = Example.Top();
        // The popup starts one screen width, -1080, to the left and after 1 s rests at x 0 with z
        // 1.
        Assert.Equal(-1080f, popup.transform.localPosition.x);
        Engine.Run(1);
        Assert.Equal(new Vector3(0, 0, 1), popup.transform.localPosition);
        Assert.True(Shroud.enabled);
        var cancelled = false;
        popup.SetOnCancel(() => cancelled = true);
        Example.Execute("tap cancel");
        Engine.Run(1);
        // The == null test catches a destroyed Unity object, which Assert.Null on the reference
        // would not.
        Assert.True(popup == null);
        Assert.True(cancelled);
        Assert.False(Shroud.enabled);
        Assert.Null(Example.Top());
    }

    [Fact]
    public void PopupShowEndsAndScalesPerAlignType()
    {
        // These are the x, y and uniform scale that each align type must reach on the 1080 by 1920
        // screen, checked to 2 or 3 decimals.
        var expected = new Dictionary<string, (float x, float y, float scale)>
        {
            ["CENTER"] = (0, 0, 1.536f), ["ONE"] = (0, 0, 1), ["LEFT"] = (228, 0, 1.92f), ["RIGHT"] = (-228, 0, 1.92f),
            ["LEFT_AND_RIGHT"] = (0, 0, 0.768f), ["STRETCH_HORIZONTALLY"] = (0, -50, 0.768f), ["MAIN_MENU"] = (228, 0, 1.92f),
        };
        var popups = new Dictionary<string, PopupView>();
        // All seven popups open before a single Engine.Run, so they stack and finish their slides
        // together.
        foreach (var align in expected.Keys)
        {
            Example.Execute("lifeshop 1 " + align);
            popups[align] = Example.Top();
        }
        Engine.Run(1);
        foreach (var (align, (x, y, scale)) in expected)
        {
            var t = popups[align].transform;
            Assert.Equal(x, t.localPosition.x, 2);
            Assert.Equal(y, t.localPosition.y, 2);
            Assert.Equal(scale, t.localScale.x, 3);
        }
        var sides = popups["LEFT_AND_RIGHT"];
        Assert.Equal(303.125f, Find(sides, "Background", "Left Side").GetComponent<RectTransform>().sizeDelta.x, 2);
        Assert.Equal(551.5625f, Find(sides, "Background", "Right Side").localPosition.x, 2);

        Example.Execute("lifeshop 1 STRETCH_HORIZONTALLY");
        Engine.Run(0.6f);
        // Narrowing the screen re-lays the open popup: at scale 0.75, an 800-wide background spans
        // exactly the 600 screen pixels.
        Example.Execute("screen 600 1920");
        Assert.Equal(0.75f, Example.Top().transform.localScale.x, 3);
        Assert.Equal(800f, Find(Example.Top(), "Background").GetComponent<RectTransform>().sizeDelta.x, 2);
        Example.Execute("lifeshop 1 MAIN_MENU");
        Example.Execute("screen 1920 1080");
        // In landscape a MAIN_MENU popup scales to 1.62, and its viewport height of 1080 / 1.62
        // fills the 1080-pixel screen height.
        Assert.Equal(1.62f, Example.Top().transform.localScale.x, 3);
        Assert.Equal(1080 / 1.62f, Find(Example.Top(), "Background", "Scroll", "Viewport").GetComponent<RectTransform>().sizeDelta.y, 2);
    }

    [Fact]
    public void PopupRelaysOutOnRotationAndDrivesTheGemMeter()
    {
        Example.Execute("lifeshop 1");
        Example.Execute("screen 1920 1080");
        // Rotating after the popup is open must re-lay it, giving the default align type a scale
        // of 0.864.
        Assert.Equal(0.864f, Example.Top().transform.localScale.x, 3);
        var gemMeter = UnityEngine.Object.FindObjectOfType<GemMeterView>();
        Example.Database().SetGem(7);
        // These private methods are found by reflection through their names, so renaming one
        // breaks this test only at run time: GetMethod then returns null and Invoke throws.
        typeof(PopupView).GetMethod("GemMeterExecutePendingAnimationIfAny", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Example.Top(), null);
        Assert.Equal("7", Text(gemMeter, "Gems"));
        typeof(PopupView).GetMethod("SetGemMeterVisible", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Example.Top(), new object[] { false });
        Assert.False(gemMeter.gameObject.activeSelf);
    }

    [Fact]
    public void PopupHideRules()
    {
        Example.Execute("lifeshop 1 GEM_SHOP");
        var gemShop = Example.Top();
        var called = false;
        gemShop.Hide(() => called = true);
        // Hiding a GEM_SHOP popup destroys it within a zero-length step and never runs the
        // callback.
        Engine.Run(0);
        Assert.True(gemShop == null);
        Assert.False(called);

        Example.Execute("lifeshop 1");
        var below = Example.Top();
        Example.Execute("lifeshop 2");
        var top = Example.Top();
        Engine.Run(1);
        var hides = 0;
        // Hiding the lower of two popups twice runs one callback and removes only that popup, so
        // the top one stays Example.Top().
        below.Hide(() => hides++);
        below.Hide(() => hides++);
        Engine.Run(1.2f);
        Assert.Equal(1, hides);
        Assert.True(below == null);
        Assert.Same(top, Example.Top());
        top.Hide();
        Engine.Run(1.2f);
        // The Stack<PopupView> binding must hold a stored value, because in the stub's binder a
        // non-singleton binding hands out a fresh, empty stack.
        Assert.Single(Example.context.injectionBinder.GetInstance<Stack<PopupView>>());
    }

    [Fact]
    public void LifeShopSellsTheLivesNeeded()
    {
        Example.LoadScene(3, 20);
        Example.Execute("lifeshop 2");
        // At 3 lives and 20 gems, two lives cost 12, and buying them leaves 3 + 2 = 5 lives and 20
        // - 12 = 8 gems.
        Assert.Equal("12", Text(Example.Top(), "Price"));
        Example.Execute("tap buy");
        AssertLivesAndGems(5, 8);
    }

    [Fact]
    public void LifeShopPriceTableFullLivesAndTooFewGems()
    {
        Example.Execute("lifeshop 5");
        var shop = (LifeShopView)Example.Top();
        // Showing the open shop again for 6 lives reprices it to 25, and with 0 gems the purchase
        // leaves lives and gems at 5 and 0.
        shop.Show(6);
        Assert.Equal("25", shop.textPrice.text);
        Example.Execute("tap buy");
        AssertLivesAndGems(5, 0);
        Example.Execute("lifeshop 0");
        shop = (LifeShopView)Example.Top();
        // When no life is needed, the shop reads Max, hides the buy button and disables the life
        // item's Button.
        Assert.Equal("Max", shop.textAmount.text);
        Assert.False(shop.button.activeSelf);
        Assert.False(shop.lifeItem.GetComponent<Button>().enabled);
    }

    [Fact]
    public void LifeShopConnectsThenAsksAndInvitesThroughFacebook()
    {
        var stdout = Console.Out;
        var log = new StringWriter();
        // Console output is captured so the requests can be counted: ask and invite should each
        // write one Request sent, and splitting on that text gives one more piece than there are
        // matches.
        Console.SetOut(log);
        Example.LoadScene(3, 0);
        Example.Execute("lifeshop 2");
        var shop = (LifeShopView)Example.Top();
        Assert.True(shop.gButtonConnect.activeSelf);
        Assert.False(shop.gButtonAsk.activeSelf);
        Example.Execute("tap connect");
        Assert.True(shop.gButtonAsk.activeSelf);
        Assert.False(shop.gButtonConnect.activeSelf);
        Example.Execute("tap ask");
        Example.Execute("tap invite");
        Console.SetOut(stdout);
        Assert.Equal(2, log.ToString().Split("Request sent").Length - 1);
    }

    [Fact]
    public void LifeShopShowsTheButtonsOfALoggedInPlayer()
    {
        Example.Execute("lifeshop 2");
        // The login from connect carries into later shops in the same test: at full lives only
        // invite shows, while a shop that still needs a life shows only ask.
        Example.Execute("tap connect");
        Example.Execute("lifeshop 0");
        var full = (LifeShopView)Example.Top();
        Assert.True(full.gButtonInvite.activeSelf);
        Assert.False(full.gButtonAsk.activeSelf || full.gButtonConnect.activeSelf);
        Example.Execute("lifeshop 1");
        var needing = (LifeShopView)Example.Top();
        Assert.True(needing.gButtonAsk.activeSelf);
        Assert.False(needing.gButtonInvite.activeSelf || needing.gButtonConnect.activeSelf);
    }

    [Fact]
    public void LifeBundleTileShowsAndSellsItsBundle()
    {
        Example.LoadScene(2, 30);
        Example.Execute("bundle 3 25");
        Assert.Equal("x 3", Text(Example.bundle, "Amount"));
        Assert.Equal("25", Text(Example.bundle, "Price"));
        // Buying a 3-life bundle for 25 gems with 2 lives and 30 gems gives 2 + 3 = 5 lives and 30
        // - 25 = 5 gems.
        Example.Execute("tap bundle");
        AssertLivesAndGems(5, 5);
    }

    [Fact]
    public void LifeMeterCountsDownAndTheRunOutAddsALife()
    {
        Example.LoadScene(4, 0);
        Example.Execute("timer 10");
        // Timer 10 shows 29:50 and timer 1800.5 shows 00:00, which fits a 30:00 countdown; 1.3 s
        // later the run-out has raised 4 lives to 5 and the text is empty.
        Assert.Equal("29:50", LifeTime);
        Example.Execute("timer 1800.5");
        Assert.Equal("00:00", LifeTime);
        Engine.Run(1.3f);
        Assert.Equal(5, Example.Database().GetLife());
        Assert.Equal("", LifeTime);
    }

    [Fact]
    public void LifeMeterRules()
    {
        Example.Execute("timer 10");
        Assert.Null(LifeTime);

        Example.LoadScene(3, 20);
        Example.Execute("timer 1800.5");
        // At 3 lives a run-out adds one life, and the countdown starts again at 30:00 for the next
        // one.
        Engine.Run(1.3f);
        Assert.Equal(4, Example.Database().GetLife());
        Assert.Equal("30:00", LifeTime);

        Example.Execute("lifeshop 1");
        Example.Execute("tap buy");
        Assert.Equal("", LifeTime);
        // Buying the last missing life empties the countdown, and it is still empty 1.2 s later,
        // so the clock does not write it back.
        Engine.Run(1.2f);
        Assert.Equal("", LifeTime);
    }

    [Fact]
    public void BoosterShopShowsEachBooster()
    {
        // Each tuple gives a booster type, the one icon child that alone must be shown, the start
        // of its description and its price.
        foreach (var (type, icon, text, price) in new[] { ("HUMMER", "Hammer", "Hammer", "50"), ("BRUSH", "Brush", "Horizontal", "95"), ("SUPER_COLOR", "SuperColor", "Super color", "175") })
        {
            Example.Execute("booster " + type);
            var shop = Example.Top();
            Assert.StartsWith(text, Text(shop, "Description"));
            foreach (var other in new[] { "Hammer", "Brush", "SuperColor" })
                Assert.Equal(other == icon, Shown(shop, other));
            Assert.Equal("x 3", Text(shop, "Bundle", "Amount"));
            Assert.Equal(price, Text(shop, "Bundle", "Price"));
        }
    }

    [Fact]
    public void PreLevelBoosterShopShowsEachBoosterAtItsIconsSize()
    {
        // Pre-level shops also check the icon width for each type, for example 120 for extra moves
        // and 100 for super colors.
        foreach (var (type, amount, price, width) in new[] { ("EXTRA_MOVES", "x 3", "70", 120f), ("STRIPE_BOMBS", "x 3", "60", 140f), ("SUPER_COLORS", "x 1", "65", 100f) })
        {
            Example.Execute("booster PRE_LEVEL_" + type);
            var shop = (PreBoosterShopView)Example.Top();
            Assert.StartsWith("Start the match", shop.txtDescription.text);
            Assert.Equal(width, shop.imgIcon.GetComponent<RectTransform>().sizeDelta.x);
            Assert.Equal(amount, Text(shop, "Bundle", "Amount"));
            Assert.Equal(price, Text(shop, "Bundle", "Price"));
        }
    }

    [Fact]
    public void BoosterShopsKeepTheirTextAndPriceForATypeTheyDoNotSell()
    {
        Example.Execute("booster HUMMER");
        var shop = (NewBoosterShopView)Example.Top();
        // Showing a shop again with a type from the other shop kind must leave its current text
        // and price in place, Hammer at 50 here and extra moves at 70 below.
        shop.Show(BoosterType.PRE_LEVEL_EXTRA_MOVES);
        Assert.StartsWith("Hammer", Text(shop, "Description"));
        Assert.Equal("50", Text(shop, "Bundle", "Price"));
        Example.Execute("booster PRE_LEVEL_EXTRA_MOVES");
        var preShop = (PreBoosterShopView)Example.Top();
        preShop.Show(BoosterType.HUMMER);
        Assert.StartsWith("Start the match\nwith five", preShop.txtDescription.text);
        Assert.Equal("70", Text(preShop, "Bundle", "Price"));
    }
}
