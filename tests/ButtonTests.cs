/*
 * Drives the three plug buttons and the click filter. Most tests add a button as the example does,
 * step frames until every coroutine ends, then assert on what the button shows, prints and keeps.
 * The static constructor starts PlugServer once and points PLUG_BASE_URI at it before the first
 * test instance exists. Tests run one at a time because MonoBehaviour's coroutine and start lists,
 * PlayerPrefs and Console.Out are shared by the whole process. Output captures printed warnings
 * and OpenURL lines, and _loads counts onLoad calls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DORDANOR.ShamelessPlug;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The buttons joined as the example joins them, against the plug service stand-in started on a
/// free loopback port before DataLoader is first touched.
/// </summary>
public class ButtonTests
{
    static ButtonTests()
    {
        // Port 0 lets the system pick a free port; stopping the probe releases it for the
        // HttpListener started next.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        PlugServer.Start(port);
        Environment.SetEnvironmentVariable("PLUG_BASE_URI", $"http://127.0.0.1:{port}/");
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so this count starts at zero in every test.
    /// </summary>
    int _loads;

    T Load<T>(string gameTag, GameObject go) where T : ButtonBase
    {
        var button = Scene.AddButton<T>(go, gameTag, () => ++_loads);
        Scene.RunFrames();
        return button;
    }

    /// <summary>
    /// The finally restores the real console even if the action throws, so later output is not
    /// swallowed.
    /// </summary>
    static string Output(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    static Vector2[] Points(ButtonBase button) => button.GetComponent<PolygonCollider2D>().points;

    [Fact]
    public void LinkButtonShowsTitleAfterLoadAndOpensUrlOnClick()
    {
        var button = Scene.AddButton<LinkUIButton>(Scene.UIObject("Link", true), "castle", () => ++_loads);
        var image = button.GetComponent<Button>().image;
        var text = button.GetComponentInChildren<Text>();
        // AddComponent has only run Awake and no frame has been stepped, so the hiding must
        // already have happened before Start runs.
        Assert.False(image.enabled);
        Assert.False(text.gameObject.activeSelf);

        Scene.RunFrames();

        Assert.Equal("Castle Siege", text.text);
        Assert.True(image.enabled);
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal(1, _loads);
        // Trim drops the newline Console.WriteLine adds.
        Assert.Equal("OpenURL: https://castle.example/", Output(button.GetComponent<Button>().onClick.Invoke).Trim());
    }

    [Fact]
    public void FancySpriteButtonSwapsSpritesOnPointerAndOpensUrlOnClick()
    {
        var button = Load<FancySpriteButton>("castle", new GameObject("Sprite"));
        var renderer = button.GetComponent<SpriteRenderer>();
        Assert.True(renderer.enabled);
        Assert.Equal("FancyButton idle sprite", renderer.sprite.name);
        Assert.True(button.GetComponent<PolygonCollider2D>().isTrigger);
        // With the default pivot the diamond is centred on the origin: 2 wide and 1 high.
        Assert.Equal(new[] { new Vector2(0, 0.5f), new Vector2(1, 0), new Vector2(0, -0.5f), new Vector2(-1, 0) }, Points(button));

        button.gameObject.SendMessage("OnMouseEnter");
        Assert.Equal("FancyButton hover sprite", renderer.sprite.name);
        button.gameObject.SendMessage("OnMouseExit");
        Assert.Equal("FancyButton idle sprite", renderer.sprite.name);
        Assert.Equal("OpenURL: https://castle.example/", Output(() => button.gameObject.SendMessage("OnMouseUpAsButton")).Trim());

        Assert.Null(Load<FancySpriteButton>("comet", new GameObject("Sprite")).GetComponent<PolygonCollider2D>());
    }

    [Fact]
    public void FancyUIButtonTakesSizeAndSpritesAndCountsClicksOnlyInsidePolygon()
    {
        var button = Load<FancyUIButton>("castle", Scene.UIObject("UI", false));
        var uiButton = button.GetComponent<Button>();
        Assert.Equal(new Vector2(200, 100), uiButton.image.rectTransform.sizeDelta);
        Assert.Equal(Selectable.Transition.SpriteSwap, uiButton.transition);
        Assert.Equal("FancyButton idle sprite", uiButton.image.sprite.name);
        // Disabled shows the idle sprite and pressed shows the hover sprite, as the very same
        // instances.
        Assert.Same(uiButton.image.sprite, uiButton.spriteState.disabledSprite);
        Assert.Equal("FancyButton hover sprite", uiButton.spriteState.highlightedSprite.name);
        Assert.Same(uiButton.spriteState.highlightedSprite, uiButton.spriteState.pressedSprite);

        var filter = button.GetComponent<Collider2DFilter>();
        // (10, 10) lies near the centre of the 200 by 100 rect and (90, 45) near a corner; only
        // the first may pass.
        Assert.True(filter.IsRaycastLocationValid(new Vector2(10, 10), null));
        Assert.False(filter.IsRaycastLocationValid(new Vector2(90, 45), null));
    }

    [Fact]
    public void ClickFilterAcceptsOnlyPointsInsideTheObjectsColliders()
    {
        var go = new GameObject("Area");
        go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4) };
        var filter = go.AddComponent<Collider2DFilter>();
        Assert.True(filter.IsRaycastLocationValid(new Vector2(2, 2), null));
        Assert.False(filter.IsRaycastLocationValid(new Vector2(5, 2), null));
        // The 800 by 600 camera puts the origin at (400, 300), so (402, 302) maps to the inside
        // point (2, 2).
        Assert.True(filter.IsRaycastLocationValid(new Vector2(402, 302), new Camera { pixelWidth = 800, pixelHeight = 600 }));

        var bare = new GameObject("Bare").AddComponent<Collider2DFilter>();
        // With no collider on the object, no point is accepted.
        Assert.False(bare.IsRaycastLocationValid(new Vector2(2, 2), null));
    }

    [Fact]
    public void StartLoadDataStopsTheRunningLoadAndShowsTheOtherGame()
    {
        var button = Scene.AddButton<LinkUIButton>(Scene.UIObject("Link", true), "castle", () => ++_loads);
        // One Step runs Start before StartLoadData switches to comet; the _loads of 1 below means
        // only one load reached onLoad.
        MonoBehaviour.Step();
        button.StartLoadData("comet");
        Scene.RunFrames();
        Assert.Equal("Comet Run", button.GetComponentInChildren<Text>().text);
        Assert.Equal(1, _loads);

        button.StartLoadData("castle");
        // The new load hides the image at once, before any frame.
        Assert.False(button.GetComponent<Button>().image.enabled);
        Scene.RunFrames();
        Assert.Equal("Castle Siege", button.GetComponentInChildren<Text>().text);
        Assert.True(button.GetComponent<Button>().image.enabled);
    }

    [Fact]
    public void OptOutKeyKeepsButtonHiddenWithoutRequest()
    {
        // PlayerPrefs is one static dictionary for the whole process, so the finally resets the
        // key for later tests.
        PlayerPrefs.SetInt(DataLoader.DisableKey, 1);
        try
        {
            LinkUIButton button = null;
            // No output at all: neither a warning nor anything else is printed.
            Assert.Empty(Output(() => button = Load<LinkUIButton>("castle", Scene.UIObject("Link", true))));
            Assert.False(button.GetComponent<Button>().image.enabled);
            Assert.Equal(0, _loads);
        }
        finally
        {
            PlayerPrefs.SetInt(DataLoader.DisableKey, 0);
        }
    }

    [Theory]
    [InlineData("unknown", "Failed to get plug data: HTTP/1.1 404")]
    [InlineData("notjson", "JsonException")]
    [InlineData("nourl", "")]
    public void FailedLoadKeepsButtonHidden(string gameTag, string warning)
    {
        LinkUIButton button = null;
        Assert.Contains(warning, Output(() => button = Load<LinkUIButton>(gameTag, Scene.UIObject("Link", true))));
        Assert.False(button.GetComponent<Button>().image.enabled);
        Assert.Equal(0, _loads);
    }

    [Fact]
    public void MissingImageLogsWarningAndLeavesNoSprite()
    {
        FancySpriteButton button = null;
        Assert.Contains("Failed to get idle texture: HTTP/1.1 404", Output(() => button = Load<FancySpriteButton>("noimage", new GameObject("Sprite"))));
        Assert.Null(button.GetComponent<SpriteRenderer>().sprite);
    }

    [Fact]
    public void DestroyingButtonDestroysItsSprites()
    {
        var button = Load<FancySpriteButton>("castle", new GameObject("Sprite"));
        var renderer = button.GetComponent<SpriteRenderer>();
        var idle = renderer.sprite;
        // The hover sprite can only be reached by showing it, so the pointer enters first.
        button.gameObject.SendMessage("OnMouseEnter");
        var hover = renderer.sprite;
        Assert.True(idle && hover);

        UnityEngine.Object.Destroy(button.gameObject);

        // Destroyed objects test false through the implicit bool, so all four must be destroyed
        // along with the GameObject.
        Assert.False(idle || hover || idle.texture || hover.texture);
    }

    [Fact]
    public void ColliderPointsFollowAPivotOffCentre()
    {
        var sprite = Scene.AddButton<FancySpriteButton>(new GameObject("Sprite"), "castle", () => { });
        // Set after Awake but before any frame is stepped.
        typeof(FancySpriteButton).GetField("_pivot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sprite, new Vector2(0, 0));
        var ui = Scene.AddButton<FancyUIButton>(Scene.UIObject("UI", false), "castle", () => { });
        ui.GetComponent<Button>().image.rectTransform.pivot = new Vector2(0, 0);
        Scene.RunFrames();

        // Against the centred diamond of the first sprite test, pivot (0, 0) shifts each point by
        // half the size: (0, 0.5) + (1, 0.5) = (1, 1). The 200 by 100 UI diamond likewise moves by
        // (100, 50).
        Assert.Equal(new[] { new Vector2(1, 1), new Vector2(2, 0.5f), new Vector2(1, 0), new Vector2(0, 0.5f) }, Points(sprite));
        Assert.Equal(new[] { new Vector2(100, 100), new Vector2(200, 50), new Vector2(100, 0), new Vector2(0, 50) }, Points(ui));
    }

    [Fact]
    public void FancyUIButtonReloadWithoutPolygonRemovesColliderAndFilter()
    {
        var button = Load<FancyUIButton>("castle", Scene.UIObject("UI", false));
        Assert.NotNull(button.GetComponent<Collider2DFilter>());

        // Reloading with comet, which gives no collider, must remove the collider and filter the
        // castle load added.
        button.StartLoadData("comet");
        Scene.RunFrames();

        Assert.Null(button.GetComponent<PolygonCollider2D>());
        Assert.Null(button.GetComponent<Collider2DFilter>());
    }
}
