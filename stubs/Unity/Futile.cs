// Plain stand-in for the sprite library's entry point and atlas manager: it registers element names read from atlas files.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Futile
{
    private static FAtlasManager manager;

    public static FAtlasManager atlasManager => manager ??= new FAtlasManager();
}

public class FAtlasElement
{
    public string name;
    public Vector2 uvBottomLeft = new(0f, 0f);
    public Vector2 uvTopRight = new(1f, 1f);
    public Vector2 sourceSize;

    public FAtlasElement(string name, Vector2 sourceSize)
    {
        this.name = name;
        this.sourceSize = sourceSize;
    }
}

public class FAtlasManager
{
    // Atlas files list names only, so their elements get one plain size.
    private static readonly Vector2 DefaultSize = new(16f, 16f);
    private readonly Dictionary<string, FAtlasElement> elements = new();

    public FAtlasManager()
    {
        // The game's own elements; the list is optional.
        var gameList = AssetManager.ResolveFilePath("atlases/game.txt");
        if (File.Exists(gameList))
            RegisterNames(gameList);
    }

    /// <summary>Reads the atlas's name list (path + ".txt", one element name a line, # for comments).</summary>
    public void LoadAtlas(string atlasPath)
    {
        var listPath = AssetManager.ResolveFilePath(atlasPath + ".txt");
        if (!File.Exists(listPath))
            throw new FileNotFoundException("Atlas not found: " + atlasPath, listPath);
        RegisterNames(listPath);
    }

    /// <summary>Registers one image (path + ".png") as the element named by the path; its size comes from the PNG header.</summary>
    public void LoadImage(string imagePath)
    {
        var file = AssetManager.ResolveFilePath(imagePath + ".png");
        if (!File.Exists(file))
            throw new FileNotFoundException("Image not found: " + imagePath, file);
        var header = new byte[24];
        using (var stream = File.OpenRead(file))
            stream.ReadExactly(header, 0, (int)System.Math.Min(24, stream.Length));
        var size = header[12] == 'I' && header[13] == 'H' && header[14] == 'D' && header[15] == 'R'
            ? new Vector2(ReadBigEndian(header, 16), ReadBigEndian(header, 20))
            : DefaultSize;
        elements[imagePath] = new FAtlasElement(imagePath, size);
    }

    public FAtlasElement GetElementWithName(string elementName)
    {
        if (elementName != null && elements.TryGetValue(elementName, out var element))
            return element;
        throw new KeyNotFoundException("Couldn't find element named '" + elementName + "'");
    }

    private void RegisterNames(string listPath)
    {
        foreach (var raw in File.ReadAllLines(listPath))
        {
            var line = raw.Trim();
            if (line.Length > 0 && !line.StartsWith("#"))
                elements[line] = new FAtlasElement(line, DefaultSize);
        }
    }

    private static int ReadBigEndian(byte[] bytes, int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
}
