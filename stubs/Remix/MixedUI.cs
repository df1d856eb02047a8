// Plain stand-in for the game's settings UI elements: they hold their values, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Menu.Remix.MixedUI
{
    public delegate void OnSignalHandler(UIfocusable trigger);

    public class UIelement
    {
        public Vector2 size;

        public bool Hidden { get; private set; }

        public UIelement(Vector2 pos, Vector2 size)
        {
            this.size = size;
        }

        public void Hide() => Hidden = true;

        public void Show() => Hidden = false;

        /// <summary>
        /// One menu frame of the element.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// The element's kind and what it shows, for the host's listing.
        /// </summary>
        public override string ToString() => GetType().Name + (Hidden ? " (hidden)" : "");
    }

    public class UIfocusable : UIelement
    {
        public UIfocusable(Vector2 pos, Vector2 size) : base(pos, size)
        {
        }
    }

    /// <summary>
    /// An element bound to a setting; it holds the setting's value as text.
    /// </summary>
    public class UIconfig : UIfocusable
    {
        public ConfigurableBase cfgEntry;
        protected string _value;

        public UIconfig(ConfigurableBase config, Vector2 pos, Vector2 size) : base(pos, size)
        {
            cfgEntry = config;
            _value = config.ValueString;
        }

        public virtual string value => _value;

        public override string ToString() => $"{base.ToString()} {cfgEntry.key}={value}";
    }

    public class OpTab
    {
        public string name;
        public readonly List<UIelement> items = new();
        public Color colorButton = Color.white;

        public OpTab(OptionInterface owner, string name)
        {
            this.name = name;
        }

        public Vector2 CanvasSize => new Vector2(600f, 600f);

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }

    public class OpScrollBox : UIelement
    {
        public readonly List<UIelement> items = new();

        public OpScrollBox(Vector2 pos, Vector2 size, float contentSize, bool horizontal = false) : base(pos, size)
        {
        }

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);

        public override void Update()
        {
            foreach (var item in items)
                item.Update();
        }
    }

    public class OpLabel : UIelement
    {
        public string text;
        public Color color = Color.white;

        public OpLabel(Vector2 pos, Vector2 size, string text, FLabelAlignment alignment, bool bigText = false)
            : base(pos, size)
        {
            this.text = text;
        }

        public override string ToString() => $"{base.ToString()} \"{text}\"";
    }

    public class OpRect : UIelement
    {
        public OpRect(Vector2 pos, Vector2 size, float alpha) : base(pos, size)
        {
        }
    }

    public class OpKeyBinder : UIconfig
    {
        public OpKeyBinder(Configurable<KeyCode> config, Vector2 pos, Vector2 size, bool collisionCheck)
            : base(config, pos, size)
        {
        }
    }

    /// <summary>
    /// An int slider; its range comes from the setting's accepted range, its label shows the value.
    /// </summary>
    public class OpSlider : UIconfig
    {
        public int min, max;
        protected OpLabel _label;

        public OpSlider(ConfigurableBase config, Vector2 pos, int length, bool vertical = false)
            : base(config, pos, vertical ? new Vector2(30f, length) : new Vector2(length, 30f))
        {
            if (config.info?.acceptable is ConfigAcceptableRange<int> range)
            {
                min = range.MinValue;
                max = range.MaxValue;
            }
            _label = new OpLabel(pos, size, value, FLabelAlignment.Center);
        }

        public override void Update()
        {
            base.Update();
            _label.text = value;
        }

        public override string ToString() => $"{base.ToString()} [{min}..{max}] \"{_label.text}\"";
    }

    public class OpFloatSlider : UIconfig
    {
        public OpFloatSlider(Configurable<float> config, Vector2 pos, int length) : base(config, pos, new Vector2(length, 30f))
        {
        }
    }

    public class OpCheckBox : UIconfig
    {
        public OpCheckBox(Configurable<bool> config, Vector2 pos) : base(config, pos, new Vector2(24f, 24f))
        {
        }
    }

    public class OpColorPicker : UIconfig
    {
        public OpColorPicker(Configurable<Color> config, Vector2 pos) : base(config, pos, new Vector2(150f, 150f))
        {
        }
    }

    /// <summary>
    /// A button that must be held; when the hold completes it raises <see cref="OnPressDone"/>.
    /// </summary>
    public class OpHoldButton : UIfocusable
    {
        public string text;
        public Color colorEdge = Color.white;

        public event OnSignalHandler OnPressDone;

        public OpHoldButton(Vector2 pos, Vector2 size, string displayText, float fillTime) : base(pos, size)
        {
            text = displayText;

        }

        /// <summary>
        /// The hold completes (the host calls this in place of a player holding the button).
        /// </summary>
        public void PressDone() => OnPressDone?.Invoke(this);

        public override string ToString() => $"{base.ToString()} \"{text}\"";
    }
}
