/*
 * Builds a mod's options menu. The constructor creates five pages and fills each with parts, and
 * each part binds its configurables to the owner's config as it is constructed. Each part
 * registers itself with the page passed in, so a part must be created right after its page is
 * added, while pages.Last() still points at it. Initialize later turns each page into a tab. Each
 * tab gets a scroll box, and a shared position moves down by each part's height. The typed getters
 * read settings back by index, so reordering settings changes what they return.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Menu.Remix.MixedUI;
using UnityEngine;

namespace TheCosmospectre;

public class Options : OptionInterface {
	/// <summary>
	/// List order is tab order. Initialize reads these pages by index: 0 Key Bind, 1 Ability, 2
	/// Visual, 3 Cheat, 4 Experimental.
	/// </summary>
	private readonly List<OptionPage> pages = [];

	public Options() {
		pages.Add(new(this, "Key Bind"));

		// Only one default key is passed, so player 1 gets C and players 2 to 4 default to
		// KeyCode.None.
		gravityKey = new(pages.Last(), "GravityCol", "Gravity Control Bind", KeyCode.C);

		warpKey = new(pages.Last(), "warpKey", "Warp Ability Bind", KeyCode.A);

		setHomeKey = new(pages.Last(), "SetHomeCol", "Set Warp Position Bind", KeyCode.S);

		reverseKey = new(pages.Last(), "reverseKey", "Reverse Ability Bind", KeyCode.LeftControl);

		pages.Add(new(this, "Ability"));

		gravityCol = new(
			pages.Last(),
			"Gravity Ability",
			new OtherOption.ComSetting<int>(pages.Last(), "GravityLimit", "Gravity Ability Time", 30, 10, 120) {
				key = AbilityKey.TimeLimit
			},
			new OtherOption.ComSetting<int>(pages.Last(), "GravityCost", "Gravity Cost", 1, 0, 5) {
				key = AbilityKey.Cost
			},
			new OtherOption.ComSetting<float>(pages.Last(), "GravitySensitivity", "Gravity Slider Sensitivity", 1f,
				0.5f, 3f)
		);

		// The Times range starts at -1, so the int factory picks OpInfSlider, which shows -1 as
		// "Infinite".
		warpCol = new(
			pages.Last(),
			"Warp Ability",
			new OtherOption.ComSetting<int>(pages.Last(), "WarpCd", "Warp Cd", 30, 10, 120) {key = AbilityKey.Cd},
			new OtherOption.ComSetting<int>(pages.Last(), "WarpTimes", "Warp Times (One Cycle)", -1, -1, 10) {
				key = AbilityKey.Times
			}
		);

		timeStopCol = new(
			pages.Last(),
			"Time Stop Ability",
			new OtherOption.ComSetting<int>(pages.Last(), "TimeStopCd", "Time Stop Cd", 30, 10, 120) {key = AbilityKey.Cd
			},
			new OtherOption.ComSetting<int>(pages.Last(), "TimeStopTimes", "Time Stop Times (One Cycle)", 3, -1, 10) {
				key = AbilityKey.Times
			},
			new OtherOption.ComSetting<int>(pages.Last(), "TimeStopLimit", "Time Stop Ability Time", 6, 3, 12) {
				key = AbilityKey.TimeLimit
			}
		);

		// Its minimum of -114514 is below zero, so this setting also gets an OpInfSlider. That
		// slider resets its minimum to 0, so the control spans 0 to 10.
		reverseCol = new(pages.Last(),
			"Time Reverse Ability",
			new OtherOption.ComSetting<int>(pages.Last(), "TimeReverseCd", "Time Reverse Additive Times (One Cycle)", 0,
				-114514, 10) { key = AbilityKey.Times }
		);

		pages.Add(new(this, "Visual"));

		// The 120 extra height on each color setting leaves room for its picker. Both the part's
		// TotalHeight and the row spacing include it.
		visualCol = new OtherOption(
			pages.Last(),
			"Visual",
			new OtherOption.Setting<Color>(pages.Last(), "GravityColor", "Gravity Cd Bar Color",
				Color.Lerp(Color.white, Color.red, 0.5f)) { additiveHeight = 120f },
			new OtherOption.Setting<Color>(pages.Last(), "WarpColor", "Warp Cd Bar Color",
				Color.Lerp(Color.white, Color.green, 0.5f)) { additiveHeight = 120f },
			new OtherOption.Setting<Color>(pages.Last(), "TimeStopColor", "Time Stop Cd Bar Color",
				Color.Lerp(Color.white, Color.blue, 0.5f)) { additiveHeight = 120f },
			new OtherOption.Setting<bool>(pages.Last(), "ShowGlyph", "Show Glyph", true),
			new OtherOption.Setting<bool>(pages.Last(), "ShowGlyphGhost", "Add Glyph For Ghost", false));

		pages.Add(new(this, "Cheat"));

		cheatCol = new(
			pages.Last(),
			"Cheat",
			new OtherOption.Setting<bool>(pages.Last(), "PermanentStarSpear", "Permanent Star Spear", false),
			new OtherOption.Setting<bool>(pages.Last(), "UnlockedAllToken", "Unlocked All Token", false),
			new OtherOption.Setting<bool>(pages.Last(), "UnlockAll", "Unlock All Ability", false));

		pages.Add(new(this, "Experimental"));

		// A record length below 1 keeps nothing to rewind, so its range starts at 1.
		experimentalCol = new(
			pages.Last(),
			"Experimental",
			new OtherOption.ComSetting<int>(pages.Last(), "ReverseLength", "Reverse Time Record Length", 60, 1, 600));

		// This value is bound to config but belongs to no page, so no tab shows a control for it.
		lastAble = config.Bind("lastAble", false);
	}

	public KeyCodeOption gravityKey, warpKey, setHomeKey, reverseKey;
	public AbilityOption gravityCol, warpCol, timeStopCol, reverseCol;
	public OtherOption visualCol, experimentalCol, cheatCol;
	public Configurable<bool> lastAble;

	public override void Initialize() {
		base.Initialize();

		// The cheat page is built first so its tab color can be set. It still goes into Tabs at
		// position 3, in page order.
		var cheat = pages[3].Initialize();
		cheat.colorButton = Color.Lerp(Color.white, Color.red, 0.5f);

		Tabs = new[] {
			pages[0].Initialize(),
			pages[1].Initialize(),
			pages[2].Initialize(),
			cheat,
			pages[4].Initialize()
		};

		var size = cheat.CanvasSize;
		// The 100-wide button sits at the canvas centre: half the canvas size minus half its
		// width.
		cheat.AddItems(enableCheatButton = new(size / 2f - new Vector2(50f, 0f), new(100f, 50f),
			Translate("Enable Cheat"), 80f) {
			colorEdge = Color.Lerp(Color.red, Color.white, 0.5f)
		});
		// The scroll only exists after pages[3].Initialize, so this must come after that call. It
		// stays hidden until OnHoldDone reveals it.
		pages[3].scroll.Hide();
		Bind(enableCheatButton, OnHoldDone, nameof(enableCheatButton.OnPressDone));
	}

	/// <summary>
	/// Attaches the handler through reflection by invoking the add accessor of the named public
	/// instance event. The name must match an event on the element's runtime type, or GetEvent
	/// returns null and the chain throws.
	/// </summary>
	private void Bind(UIelement ele, OnSignalHandler handler, string name) => ele
		.GetType().GetEvent(name, BindingFlags.Instance | BindingFlags.Public)
		.GetAddMethod().Invoke(ele, new[] { handler });

	private OpHoldButton enableCheatButton = default!;

	private IEnumerable<UIelement> AddSingleLine(OpTab box, string name, Vector2 pos,
		UIelement? ele, float height) {
		var re = new OpLabel(pos + new Vector2(0, height), new(235f, 30f), Translate(name), FLabelAlignment.Left);
		box.AddItems(re);
		yield return re;
		if (ele is not null) {
			box.AddItems(ele);
			yield return ele;
		}
	}

	/// <summary>
	/// Runs once the hold completes: it reveals the cheat settings and removes the button.
	/// </summary>
	private void OnHoldDone(UIfocusable trigger) {
		pages[3].scroll.Show();
		enableCheatButton.Hide();
	}

	/// <summary>
	/// These indexes follow the order of the settings passed to cheatCol's constructor.
	/// </summary>
	public bool PermanentStarSpear => cheatCol.Get<bool>(0);

	public bool UnlockedAllToken => cheatCol.Get<bool>(1);

	public bool UnlockedAll => cheatCol.Get<bool>(2);

	public int BackLength => experimentalCol.Get<int>(0);
	/// <summary>
	/// Index 3 is ShowGlyph and index 4 is ShowGlyphGhost in visualCol's setting order.
	/// </summary>
	public bool EnableSin => visualCol.Get<bool>(3);
	public bool GhostSin => visualCol.Get<bool>(4);

	public class OptionPart {
		/// <summary>
		/// Set in Initialize, so it is unset until the page is built.
		/// </summary>
		protected OpRect container = default!;

		public string name;

		public const int LengthHeight = 40;
		public string displayName;

		public OptionPart(OptionPage page, string name, string displayName) {
			this.name = name;
			this.displayName = displayName;

			page.AddPart(this);
		}

		/// <summary>
		/// Draws a frame 50 left of pos that extends TotalHeight below it, then moves pos down by
		/// TotalHeight + 100. A 240-high key part therefore lowers pos.y by 340.
		/// </summary>
		public virtual void Initialize(OpScrollBox box, ref Vector2 pos) {
			box.AddItems(container = new(pos - new Vector2(50f, TotalHeight), new(450f, TotalHeight + 50f), 0.3f));
			pos -= (TotalHeight + 100f) * Vector2.up;
		}

		public virtual float TotalHeight => 50f;

		/// <summary>
		/// A null element marks a title row, drawn as a big white label. Otherwise a plain label is
		/// added next to the element. Either way the caller's height drops by 40 per row.
		/// </summary>
		public void AddSingleLine(OpScrollBox box, string name, Vector2 pos,
			UIelement? ele, ref float height) {
			if (ele is null)
				box.AddItems(new OpLabel(pos + new Vector2(0, height), new(235f, 30f), Translate(name),
					FLabelAlignment.Left, true) {
					color = Menu.MenuColorEffect.rgbWhite
				});
			else
				box.AddItems(new OpLabel(pos + new Vector2(0, height), new(235f, 30f), Translate(name),
					FLabelAlignment.Left));
			if (ele is not null) box.AddItems(ele);
			height -= LengthHeight;
		}
	}

	public class KeyCodeOption : OptionPart {
		/// <summary>
		/// Holds one binding per player, stored under "{name}_0" to "{name}_3".
		/// </summary>
		public Configurable<KeyCode>[] codes = new Configurable<KeyCode>[4];

		public KeyCodeOption(OptionPage page, string name, string displayName,
			params KeyCode[]? defaultKeys) : base(page, name, displayName) {
			for (var i = 0; i < 4; i++)
				codes[i] = page.owner.config.Bind($"{name}_{i}",
					defaultKeys is not null && i < defaultKeys.Length ? defaultKeys[i] : KeyCode.None);
		}

		public override void Initialize(OpScrollBox box, ref Vector2 pos) {
			var height = 0f;
			AddSingleLine(box, Translate(displayName), pos, null, ref height);
			// After the title row, height is -40 and becomes -70. The player rows land at -70,
			// -110, -150 and -190, which fits inside TotalHeight 240.
			height -= LengthHeight - 10f;
			for (var i = 0; i < 4; i++)
				AddSingleLine(box, Translate($"Player {i + 1}"), pos, new OpKeyBinder(
					codes[i], pos + new Vector2(235f, height), new(125f, 25f), false), ref height);

			base.Initialize(box, ref pos);
		}

		public override float TotalHeight => 240f;

		/// <summary>
		/// Indexes 4 and up return None; a negative index throws.
		/// </summary>
		public KeyCode this[int index] => index < codes.Length ? codes[index].Value : KeyCode.None;
	}

	public class OtherOption : OptionPart {
		protected SettingBase[] settings;

		public OtherOption(OptionPage page, string displayName, params SettingBase[] settings) : base(page,
			displayName, displayName) {
			this.settings = settings;
		}

		/// <summary>
		/// T must match the type the setting was bound with, or the cast throws
		/// InvalidCastException.
		/// </summary>
		public T Get<T>(int index) => ((Configurable<T>)settings[index].config).Value;

		public override void Initialize(OpScrollBox box, ref Vector2 pos) {
			var height = 0f;

			AddSingleLine(box, Translate(displayName), pos, null, ref height);
			height -= LengthHeight - 10f;

			foreach (var setting in settings) {
				// The control is placed using height before AddSingleLine lowers it. The label is
				// shifted down by half the extra height, so it lines up with the middle of a tall
				// control.
				AddSingleLine(box, Translate(setting.displayName), pos - new Vector2(0, setting.additiveHeight / 2),
					setting.AddPart(pos + new Vector2(210, height - setting.additiveHeight)), ref height);

				height -= setting.additiveHeight;
			}

			base.Initialize(box, ref pos);
		}

		/// <summary>
		/// For the visual part: 60 + 5 × 40 + 3 × 120 = 620.
		/// </summary>
		public override float TotalHeight => 60f + settings.Sum(i => LengthHeight + i.additiveHeight);

		public abstract class SettingBase {
			protected SettingBase(string name, string displayName) {
				this.name = name;
				this.displayName = displayName;
			}

			public string name;
			public string displayName;
			/// <summary>
			/// Only AbilityOption reads this, as its lookup key.
			/// </summary>
			public AbilityKey key;
			public ConfigurableBase config = default!;
			public float additiveHeight = 0;

			public abstract UIelement AddPart(Vector2 pos);

			protected static Dictionary<Type, Func<ConfigurableBase, Vector2, UIelement>> funcMaps;

			/// <summary>
			/// Maps each value type to a control factory. An int gets OpInfSlider when its
			/// acceptable range starts below zero, otherwise OpSlider. Sliders are 150 long.
			/// </summary>
			static SettingBase() {
				funcMaps = new();
				funcMaps.Add(typeof(int),
					(config, pos) => ((config as Configurable<int>)?.info!.acceptable as ConfigAcceptableRange<int>)?.MinValue < 0
						? new OpInfSlider(config, pos, 150)
						: new OpSlider(config, pos, 150));
				funcMaps.Add(typeof(float), (config, pos) => new OpFloatSlider(config as Configurable<float>, pos, 150));
				funcMaps.Add(typeof(bool), (config, pos) => new OpCheckBox(config as Configurable<bool>, pos));
				funcMaps.Add(typeof(Color), (config, pos) => new OpColorPicker(config as Configurable<Color>, pos));
			}
		}

		public class SettingBase<T> : SettingBase {
			public SettingBase(string name, string displayName) : base(name, displayName) { }

			/// <summary>
			/// Returns null for a type with no factory. OtherOption.Initialize then draws that
			/// setting's row as a title-style label with no control.
			/// </summary>
			public override UIelement? AddPart(Vector2 pos) =>
				funcMaps.ContainsKey(typeof(T)) ? funcMaps[typeof(T)](config, pos) : null;

			protected T defaultValue = default!;
		}
		public class ComSetting<T> : SettingBase<T> where T : IComparable {
			public ComSetting(OptionPage page, string name, string displayName, T defaultValue, T min, T max) : base(name, displayName) {
				config = page.owner.config.Bind(name, defaultValue, new ConfigAcceptableRange<T>(min, max));
				this.defaultValue = defaultValue;
			}
		}

		public class Setting<T> : SettingBase<T> where T : new() {
			public Setting(OptionPage page, string name, string displayName, T defaultValue) : base(name, displayName) {
				config = page.owner.config.Bind(name, defaultValue);
				this.defaultValue = defaultValue;
			}
		}

	}

	public class AbilityOption : OtherOption {
		public AbilityOption(OptionPage page, string displayName, params SettingBase[] settings) : base(page,
			displayName, settings) {
			// Keys must be distinct within one part, since Add throws on a duplicate. A setting
			// that is not int-backed is stored as null because the as cast fails.
			foreach (var i in settings) abilityMap.Add(i.key, (i.config as Configurable<int>)!);
		}

		/// <summary>
		/// Field initializers run before the base constructor, so this map exists when the
		/// constructor body fills it.
		/// </summary>
		private Dictionary<AbilityKey, Configurable<int>> abilityMap = new();

		public int this[AbilityKey key] => abilityMap[key].Value;
	}


	public class OptionPage {
		private readonly string tabName;
		public OptionInterface owner;

		public OpScrollBox scroll = default!;

		public OptionPage(OptionInterface owner, string name) {
			this.owner = owner;
			tabName = name;
		}

		public void AddPart(OptionPart part) {
			parts.Add(part);
		}

		private readonly List<OptionPart> parts = new();

		public OpTab Initialize() {
			OpTab? box = new OpTab(owner, Translate(tabName));

			// Content height is the sum of (TotalHeight + 100) over all parts, plus 150, but never
			// less than canvas height - 50. Four 240-high key parts give 4 × 340 + 150 = 1510.
			var height = Mathf.Max(parts.Sum(i => i.TotalHeight + 100f) + 150, box.CanvasSize.y - 50f);
			box.AddItems(scroll = new(new Vector2(25f, 30f), new(550f, 550f), height, false));

			// Parts start 150 below the top, under the title label placed at height - 75.
			var pos = new Vector2(100f, height - 150f);

			var label = new OpLabel(new Vector2(175f, height - 75), new(200f, 30f),
				Translate("The Cosmospectre"), FLabelAlignment.Center, true) {
				color = Menu.MenuColorEffect.rgbWhite
			};
			scroll.AddItems(label);
			foreach (var part in parts) part.Initialize(scroll, ref pos);

			return box;
		}
	}

	public class OpInfSlider : OpSlider {
		public OpInfSlider(ConfigurableBase configIntegral, Vector2 pos, int length, bool vertical = false) : base(
			configIntegral, pos, length, vertical) {
			// A stored minimum of -114514 is treated as 0; any other minimum is kept, so -1
			// (Infinite) stays the slider's low end.
			if (min == -114514) min = 0;
		}

		public override void Update() {
			base.Update();
			// Parses the displayed value, so -1 shows "Infinite" and any other value shows its
			// usual text.
			_label.text = int.Parse(_value) == -1 ? "Infinite" : value;
		}
	}
}
