// Plain stand-in for the sprite library's node tree (nodes, containers, sprites, labels, meshes, shaders): nothing is rendered, nodes only hold values.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a tree of nodes holding position, scale, rotation, colour and visibility; containers list
/// children in draw order, sprites take their size from an atlas element, and meshes get their
/// vertex count from their triangles, but nothing is drawn.
/// </summary>
public class FNode
{
    public float x;
    public float y;
    public float scaleX = 1f;
    public float scaleY = 1f;
    public float rotation;
    public float alpha = 1f;
    public Color color = Color.white;
    public bool isVisible = true;
    public FContainer container;

    public float scale
    {
        get => scaleX;
        set => scaleX = scaleY = value;
    }

    public Vector2 GetPosition() => new Vector2(x, y);

    public void SetPosition(Vector2 position)
    {
        x = position.x;
        y = position.y;
    }

    public void RemoveFromContainer() => container?.RemoveChild(this);

    public void MoveToBack()
    {
        if (container == null)
            return;
        container.children.Remove(this);
        container.children.Insert(0, this);
    }
}

public class FContainer : FNode
{
    public readonly List<FNode> children = new();

    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }

    public void RemoveChild(FNode node)
    {
        if (children.Remove(node))
            node.container = null;
    }

    public void RemoveAllChildren()
    {
        foreach (var child in children)
            child.container = null;
        children.Clear();
    }
}

public class FShader
{
    /// <summary>
    /// Basic holds no engine shader here, whereas the library's Basic wraps a loaded one.
    /// </summary>
    public static readonly FShader Basic = new("Basic", null);

    public string name;
    public Shader shader;

    private FShader(string name, Shader shader)
    {
        this.name = name;
        this.shader = shader;
    }

    public static FShader CreateShader(string name, Shader shader) => new(name, shader);
}

/// <summary>The layer a placed sprite draws on: one per shader, its material shared by the sprites using it.</summary>
public class FFacetRenderLayer
{
    private static readonly Dictionary<FShader, FFacetRenderLayer> layers = new();

    public Material _material;

    public static FFacetRenderLayer For(FShader shader)
    {
        if (!layers.TryGetValue(shader, out var layer))
            layers[shader] = layer = new FFacetRenderLayer { _material = new Material(shader.shader) };
        return layer;
    }
}

public class FSprite : FNode
{
    public FAtlasElement element;
    public FShader shader = FShader.Basic;
    public float anchorX = 0.5f;
    public float anchorY = 0.5f;

    public FSprite(string elementName, bool quadType = true)
    {
        // quadType is ignored here; the library uses it to choose the facet type.
        element = Futile.atlasManager.GetElementWithName(elementName);
    }

    /// <summary>Only placed sprites (in a container) have a render layer, as in the real library.</summary>
    public FFacetRenderLayer _renderLayer => container == null ? null : FFacetRenderLayer.For(shader);

    public float width
    {
        get => scaleX * element.sourceSize.x;
        set => scaleX = value / element.sourceSize.x;
    }

    public float height
    {
        get => scaleY * element.sourceSize.y;
        set => scaleY = value / element.sourceSize.y;
    }
}

public class FLabel : FNode
{
    public string text;

    public FLabel(string fontName, string text)
    {
        // fontName is ignored and no text is laid out, unlike the library, which looks the font
        // up.
        this.text = text;
    }
}

public class TriangleMesh : FSprite
{
    public struct Triangle
    {
        public int a;
        public int b;
        public int c;

        public Triangle(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }

    public Vector2[] vertices;
    public Vector2[] UVvertices;
    public Color[] verticeColors;

    public TriangleMesh(string elementName, Triangle[] triangles, bool customColor, bool atlasedImage = false) : base(elementName)
    {
        int count
 = 0;
        foreach (var t in triangles)
            count = Mathf.Max(count, Mathf.Max(t.a, Mathf.Max(t.b, t.c)) + 1);
        vertices = new Vector2[count];
        UVvertices = new Vector2[count];
        if (customColor)
        {
            verticeColors = new Color[count];
            for (int i = 0; i < count; i++)
                verticeColors[i] = Color.white;
        }
    }

    public void MoveVertice(int index, Vector2 position) => vertices[index] = position;

    /// <summary>A strip of quads, four vertices a segment (pairs across it), each quad joined to the next; a pointy tip ends in one vertex.</summary>
    public static TriangleMesh MakeLongMesh(int segments, bool pointyTip, bool customColor, string elementName = "Futile_White")
    {
        var list = new List<Triangle>();
        for (int i = 0; i < segments; i++)
        {
            int v = i * 4;
            bool tip = pointyTip && i == segments - 1;
            list.Add(new Triangle(v, v + 1, v + 2));
            if (tip)
                break;
            list.Add(new Triangle(v + 1, v + 2, v + 3));
            if (i < segments - 1)
            {
                list.Add(new Triangle(v + 2, v + 3, v + 4));
                list.Add(new Triangle(v + 3, v + 4, v + 5));
            }
        }
        return new TriangleMesh(elementName, list.ToArray(), customColor);
    }
}
