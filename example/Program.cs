// The start: does the engine's part, as a scene would. It builds the three plug buttons for the
// game tag given as the first argument, steps frames until the loads end, then prints what each
// button shows and moves the pointer over them and clicks.
using System;
using System.Reflection;
using System.Threading;
using DORDANOR.ShamelessPlug;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

var gameTag = args.Length > 0 ? args[0] : string.Empty;
var link = Scene.AddButton<LinkUIButton>(Scene.UIObject("Link", true), gameTag, () => Console.WriteLine("Link: onLoad"));
var fancySprite = Scene.AddButton<FancySpriteButton>(new GameObject("FancySprite"), gameTag, () => Console.WriteLine("FancySprite: onLoad"));
var fancyUI = Scene.AddButton<FancyUIButton>(Scene.UIObject("FancyUI", false), gameTag, () => Console.WriteLine("FancyUI: onLoad"));
Scene.RunFrames();

var linkButton = link.GetComponent<Button>();
var linkText = link.GetComponentInChildren<Text>();
Console.WriteLine("Link: shown {0}, title {1}", linkButton.targetGraphic.enabled && linkText.gameObject.activeSelf, linkText.text);

var renderer = fancySprite.GetComponent<SpriteRenderer>();
var spriteCollider = fancySprite.GetComponent<PolygonCollider2D>();
Console.WriteLine("FancySprite: shown {0}, sprite {1}, collider {2}", renderer.enabled, Scene.Describe(renderer.sprite), Scene.Describe(spriteCollider));
if (spriteCollider)
{
    fancySprite.gameObject.SendMessage("OnMouseEnter");
    Console.WriteLine("FancySprite: pointer on, sprite {0}", Scene.Describe(renderer.sprite));
    fancySprite.gameObject.SendMessage("OnMouseExit");
    Console.WriteLine("FancySprite: pointer off, sprite {0}", Scene.Describe(renderer.sprite));
    Console.WriteLine("FancySprite: click");
    fancySprite.gameObject.SendMessage("OnMouseUpAsButton");
}

var uiButton = fancyUI.GetComponent<Button>();
var uiImage = uiButton.image;
Console.WriteLine("FancyUI: shown {0}, size {1}, sprite {2}, hover {3}, collider {4}", uiImage.enabled, uiImage.rectTransform.sizeDelta,
    Scene.Describe(uiImage.sprite), Scene.Describe(uiButton.spriteState.highlightedSprite), Scene.Describe(fancyUI.GetComponent<PolygonCollider2D>()));
// A click on the image's rect: the centre, inside a polygon, and a corner, outside it.
var filter = fancyUI.GetComponent<ICanvasRaycastFilter>();
foreach (var point in new[] { new Vector2(0, 0), uiImage.rectTransform.sizeDelta * 0.45f })
{
    var accepted = uiImage.enabled && (filter == null || filter.IsRaycastLocationValid(point, null));
    Console.WriteLine("FancyUI: click at {0} {1}", point, accepted ? "accepted" : "rejected");
    if (accepted)
    {
        uiButton.onClick.Invoke();
    }
}
// A disabled graphic receives no clicks.
Console.WriteLine("Link: click {0}", linkButton.targetGraphic.enabled ? "accepted" : "rejected");
if (linkButton.targetGraphic.enabled)
{
    linkButton.onClick.Invoke();
}

/// <summary>Joins the buttons as a scene and the engine's scene loader would.</summary>
public static class Scene
{
    /// <summary>A UI object: a Button whose target graphic is an Image, and a child Text if asked.</summary>
    public static GameObject UIObject(string name, bool withText)
    {
        var go = new GameObject(name);
        go.AddComponent<Button>().targetGraphic = go.AddComponent<Image>();
        if (withText)
        {
            new GameObject(name + " Text").AddComponent<Text>().transform.SetParent(go.transform);
        }
        return go;
    }

    /// <summary>Adds the button and sets its serialized gameTag and onLoad, as the scene loader would.</summary>
    public static T AddButton<T>(GameObject go, string gameTag, UnityAction onLoad) where T : ButtonBase
    {
        var button = go.AddComponent<T>();
        var fields = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(ButtonBase).GetField("gameTag", fields).SetValue(button, gameTag);
        ((UnityEvent)typeof(ButtonBase).GetField("onLoad", fields).GetValue(button)).AddListener(onLoad);
        return button;
    }

    /// <summary>Steps frames until no coroutine runs.</summary>
    public static void RunFrames()
    {
        while (MonoBehaviour.Step())
        {
            Thread.Sleep(1);
        }
    }

    public static string Describe(Sprite sprite) => sprite ? $"{sprite.name} {sprite.rect.width}x{sprite.rect.height}" : "none";

    public static string Describe(PolygonCollider2D collider) => collider ? string.Join(" ", collider.points) : "none";
}
