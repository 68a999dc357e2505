// Stand-in for the game's language, input, cursor, menu and on-screen parts, written for this
// project from the plugin's callers. The host presses keys through ZInput and reads what the
// hud, the message hud and the menu show.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public interface Hoverable
{
    string GetHoverText();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public sealed class Localization
{
    public static Localization instance { get; internal set; }

    private static readonly Dictionary<string, Dictionary<string, string>> Words = new Dictionary<string, Dictionary<string, string>>
    {
        ["English"] = new Dictionary<string, string>
        {
            ["enemy_boar"] = "Boar", ["enemy_wolf"] = "Wolf", ["enemy_lox"] = "Lox",
            ["piece_guardstone"] = "Ward", ["piece_woodpole2"] = "Wood pole", ["piece_workbench"] = "Workbench"
        },
        ["Russian"] = new Dictionary<string, string>
        {
            ["enemy_boar"] = "Кабан", ["enemy_wolf"] = "Волк", ["enemy_lox"] = "Локс",
            ["piece_guardstone"] = "Оберег", ["piece_woodpole2"] = "Деревянный столб", ["piece_workbench"] = "Верстак"
        }
    };

    private readonly Dictionary<string, string> words = new Dictionary<string, string>();
    private string language = "English";

    public string GetSelectedLanguage() => language;

    // The player picks a language: its words replace the table's, and the choice is saved.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        this.language = Words.ContainsKey(language) ? language : "English";
        PlayerPrefs.SetString("language", this.language);
        words.Clear();
        foreach (var pair in Words[this.language])
        {
            words[pair.Key] = pair.Value;
        }
        words["KEY_Use"] = "E";
    }

    private void AddWord(string key, string word) => words[key] = word;

    // Each $token becomes its word; an unknown token stays as it is.
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$(\w+)", m => words.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
}

public static class ZInput
{
    private static readonly Dictionary<string, int> pressed = new Dictionary<string, int>();

    // The host presses a button or key: it is down in the next frame.
    public static void Press(string button) => pressed[button] = Time.frameCount + 1;
    public static void Press(KeyCode key) => Press(key.ToString());

    public static bool GetButtonDown(string name) => pressed.TryGetValue(name, out var frame) && frame == Time.frameCount;
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => GetButtonDown(key.ToString());
}

public static class ZCursor
{
    public static CursorLockMode LockState { get; set; }
    public static bool Visible { get; private set; } = true;

    public static void Show() => Visible = true;
    public static void Hide() => Visible = false;
}

// Each frame the camera takes the mouse while the player plays, and lets it go in the menu.
public sealed class GameCamera : MonoBehaviour
{
    private void Update()
    {
        UpdateMouseCapture();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        if (Player.m_localPlayer && !Menu.IsVisible())
        {
            ZCursor.LockState = CursorLockMode.Locked;
            ZCursor.Hide();
        }
        else
        {
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }
    }
}

public sealed class PlayerController : MonoBehaviour
{
    // True while the player's controls reach the character.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !Menu.IsVisible();
}

// Escape opens the game's menu, and again shuts it.
public sealed class Menu : MonoBehaviour
{
    public static Menu instance;
    private bool visible;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible() => instance && instance.visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape, false))
        {
            visible = !visible;
        }
    }
}

// Shows what the local player looks at.
public sealed class Hud : MonoBehaviour
{
    public static Hud instance;
    public string m_hoverText = "";

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        Hoverable hover = player && player.m_hovering ? player.m_hovering.GetComponentInParent<Hoverable>() : null;
        m_hoverText = hover?.GetHoverText() ?? "";
    }
}

public sealed class MessageHud : MonoBehaviour
{
    public static MessageHud instance;
    public string m_lastMessage = "";

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    private void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text) => m_lastMessage = text;
}

public sealed class UITooltip : MonoBehaviour
{
}

// The inventory window's parts, in the game's font and colours.
public sealed class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Button m_craftButton;
    public Button m_takeAllButton;
    public Button m_qualityLevelDown;
    public RectTransform m_crafting;
    public TMP_Text m_recipeDecription;
    public TMP_Text m_craftingStationName;
    public TMP_Text m_recipeName;

    private static readonly TMP_FontAsset Font = new TMP_FontAsset { name = "game_serif" };
    private static readonly Material FontMaterial = new Material("_FaceColor") { name = "game_serif_outline" };

    private void Awake()
    {
        instance = this;
        m_craftButton = Button("Craft", "Craft");
        m_takeAllButton = Button("TakeAll", "Take all");
        m_qualityLevelDown = Button("QualityDown", "-");
        m_crafting = Part(transform, "Crafting");
        Part(m_crafting, "Bkg").gameObject.AddComponent<Image>().sprite = new Sprite { name = "crafting_panel_bkg" };
        var description = Part(m_crafting, "Description");
        description.gameObject.AddComponent<Image>().sprite = new Sprite { name = "item_row_bkg" };
        m_recipeDecription = Text(description, "", new Color(0.9f, 0.9f, 0.85f));
        m_craftingStationName = Text(m_crafting, "", new Color(1f, 0.72f, 0.36f));
        m_recipeName = Text(m_crafting, "", new Color(1f, 0.81f, 0f));
    }

    private static RectTransform Part(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    private static TMP_Text Text(Transform parent, string text, Color color)
    {
        var label = Part(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
        label.font = Font;
        label.fontSharedMaterial = FontMaterial;
        label.color = color;
        label.text = text;
        return label;
    }

    // A button with its image, a caption and a tooltip.
    private Button Button(string name, string caption)
    {
        var go = Part(transform, name).gameObject;
        var button = go.AddComponent<Button>();
        button.image = go.AddComponent<Image>();
        go.AddComponent<UITooltip>();
        Text(go.transform, caption, Color.white);
        return button;
    }
}
