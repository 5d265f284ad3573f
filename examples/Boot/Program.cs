// The host's part of the start, in place of Unity loading the boot scene: it creates the scene's
// object with its inspector values (art as blank placeholders), calls Awake as the engine does,
// and runs frames until the menu level is loaded.
using UnityEngine;

public static class Scene
{
    public static readonly string[] colorNames = { "Blue", "Red", "Green", "Yellow", "Orange", "Purple", "Grey", "Black", "Cyan", "Pink" };

    /// <summary>The boot scene's object: _NetworkManager, its PhotonView and AudioSource.</summary>
    public static _NetworkManager Build()
    {
        GameObject boot = new GameObject("_NetworkManager");
        boot.AddComponent<AudioSource>();
        boot.AddComponent<PhotonView>();
        _NetworkManager manager = boot.AddComponent<_NetworkManager>();
        manager.splash = new GameObject("Splash").AddComponent<GUITexture>();
        manager.emptyFlag = new Texture2D(32, 32);
        manager.platforms = new[] { new Texture2D(32, 32), new Texture2D(32, 32), new Texture2D(32, 32) };
        manager.unitColorNames = colorNames;
        manager.unitColorSwatches = new[]
        {
            new Color(0, 0, 1), new Color(1, 0, 0), new Color(0, 1, 0), new Color(1, 1, 0), new Color(1, .5f, 0),
            new Color(.5f, 0, 1), new Color(.5f, .5f, .5f), new Color(0, 0, 0), new Color(0, 1, 1), new Color(1, .5f, .7f),
        };
        return manager;
    }

    public static void Main()
    {
        _NetworkManager manager = Build();
        manager.SendMessage("Awake");
        while (Application.loadedLevelName == null) Engine.Frame();
        System.Console.WriteLine("Level loaded: " + Application.loadedLevelName + ", state: " + GameManager.GameState);
    }
}
