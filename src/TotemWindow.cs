using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ShrinkTotem;

/// Drawn like the game's own windows - the fonts, colours and backgrounds are taken from the
/// game's inventory window, so the totem window fits the screen instead of floating over it
/// with a fixed size in pixels. The plain window (OnGUI) is the fall-back.
internal static class TotemWindow
{
  /// The frame the window closed on - input of that frame still belongs to the window
  internal static int ClosedFrame = -1;
  /// <summary>
  /// Also true on the frame the window closed, so the key press that closed it is not handled by
  /// the game on that same frame.
  /// </summary>
  internal static bool Blocks => Open || Time.frameCount == ClosedFrame;

  internal static Totem Of;
  /// <summary>
  /// Open follows Of's truth test, so once Of no longer tests true, Tick hides the canvas.
  /// </summary>
  internal static bool Open => Of;

  /// Rows of one page.
  const int PerPage = 10;

  /// A failed build falls back to the plain window.
  static bool failed;

  static int page;

  /// The window's canvas and its parts.
  static RectTransform root, panel, rows;
  static CanvasScaler scaler, gameScaler;
  static TMP_FontAsset font;
  static Material fontMaterial;
  static Sprite white;

  static TMP_Text title, status, pageText, zoneText;
  static Button zoneReset, prev, next, modeButton;

  /// The game's own colours, fonts and materials, taken off the inventory window when built.
  static Color Gold = new(1f, 0.718f, 0.361f), Label = Color.white, Dim = Color.white, Item = new(1f, 0.808f, 0f);
  static TMP_FontAsset titleFont, sansFont;
  static Material titleMaterial, sansMaterial;

  static Image boardSample, rowSample;
  /// <summary>
  /// Each shown line paired with the text that displays its size.
  /// </summary>
  static readonly List<(List<Character> Members, TMP_Text Amount)> shownRows = [];

  static List<Character> list = [];
  static List<List<Character>> lines = [];

  /// Values just set from the window, shown until the creature carries them or they expire.
  static readonly Dictionary<Character, (float Factor, float Expires)> pending = new();

  static string shownKey;
  static float nextRefresh;
  /// <summary>
  /// Permission as of the last refresh.
  /// </summary>
  static bool may;

  /// The plain window's place - 0 until it is first shown.
  static Rect plain = new(0, 0, 600, 10);
  static GUIStyle label, button, small;
  static int openedFrame;

  /// One above the game's own canvases, and never below 60.
  static int AboveGame()
  {
    int top = 0;
    void Scan(Component c)
    {
      if (!c)
        return;
      // Parents and children, including inactive ones, because the game's canvases can be nested
      // or hidden at the moment.
      foreach (Canvas canvas in c.GetComponentsInParent<Canvas>(true))
        top = Mathf.Max(top, canvas.sortingOrder);
      foreach (Canvas canvas in c.GetComponentsInChildren<Canvas>(true))
        top = Mathf.Max(top, canvas.sortingOrder);
    }

    Scan(Hud.instance);
    Scan(InventoryGui.instance);
    // The result is at least 60 and never beyond the largest canvas sorting order. A top order of
    // 5 gives 60; 100 gives 101.
    return Mathf.Clamp(top + 1, 60, 32767);
  }

  /// <summary>
  /// Off until the config entry exists.
  /// </summary>
  static bool ByKind => Module.ByKind is not null && Module.ByKind.Value;

  /// Opens on this totem - built the first time needed, switched to the new one otherwise.
  internal static void Show(Totem totem)
  {
    if (!totem)
      return;
    Of = totem;
    openedFrame = Time.frameCount;
    page = 0;
    shownKey = null;

    // A failed build is never retried: failed stays set and every later opening uses the plain
    // window.
    if (!failed && !root)
      try
      {
        Build();
      }
      catch (Exception error)
      {
        Module.Warn("totem window: " + error + " - the plain window is used");
        failed = true;
        if (root)
          UnityEngine.Object.Destroy(root.gameObject);
        // Destroy only takes effect at the end of the frame, so root is cleared here at once;
        // Fallback draws only while root tests false.
        root = null;
      }

    if (root)
    {
      // The game's canvases can change while the window is hidden, so the order is worked out
      // again on every opening.
      root.GetComponent<Canvas>().sortingOrder = AboveGame();
      root.gameObject.SetActive(true);
    }

    // Runs even without the styled window, because the plain window draws from list, lines and
    // may.
    Refresh(now: true);
  }

  internal static void Close()
  {
    // ClosedFrame is set only when a window was really open, so closing a closed window never
    // blocks that frame's input.
    if (Of)
      ClosedFrame = Time.frameCount;
    Of = null;
    // Dropped so values set on another totem or an earlier opening cannot override stored sizes.
    pending.Clear();
    if (root)
      root.gameObject.SetActive(false);
  }

  /// Every frame: follows the game's own scaling, closes when the player stops being close to
  /// the totem or presses the interact key again, and refreshes from time to time.
  internal static void Tick()
  {
    if (gameScaler && scaler)
      scaler.scaleFactor = gameScaler.scaleFactor;
    if (!Open)
    {
      if (root && root.gameObject.activeSelf)
        root.gameObject.SetActive(false);
      return;
    }

    // stepping away from the totem closes the window, like any of the game's own
    Player player = Player.m_localPlayer;
    // Closes 10 units past the totem's reach; with a reach of 20 the window closes beyond 30.
    if (!Of || !player || player.IsDead() || Vector3.Distance(player.transform.position, Of.Center) > Of.Reach + 10)
    {
      Close();
      return;
    }

    // closes on the second press of the interact key
    if (Time.frameCount > openedFrame && ZInput.GetButtonDown("Use"))
    {
      Close();
      return;
    }

    // Refresh sets the next time 0.3 s ahead; a step pushes it to 0.6 s.
    if (Time.unscaledTime >= nextRefresh)
      Refresh(now: false);
  }

  /// What the window shows - one row per kind while showing by kinds, every creature when off.
  static void Collect()
  {
    List<ShrinkMath.Row> rows = [];
    foreach (Character creature in Of.Tamed())
    {
      ZNetView view = creature.GetComponent<ZNetView>();
      ZDOID uid = view && view.IsValid() ? view.GetZDO().m_uid : ZDOID.None;
      rows.Add(new() { Kind = KindOf(creature), KindKey = Utils.GetPrefabName(creature.gameObject), Name = OwnName(creature), User = uid.UserID, Id = uid.ID, Factor = Value(creature), Tag = creature });
    }

    // Tag carries each creature back out of ShrinkMath's ordering. Filled in place: the "all at
    // once" row holds this same list between rebuilds.
    list.Clear();
    list.AddRange(ShrinkMath.Ordered(rows).Select(row => (Character)row.Tag));
    // Both views come from the same rows: one list per group when showing by kinds, otherwise one
    // single-creature list each.
    lines = ByKind ? [.. ShrinkMath.Groups(rows).Select(group => group.Rows.Select(row => (Character)row.Tag).ToList())] : [.. list.Select(c => new List<Character> { c })];
  }

  static void Refresh(bool now)
  {
    // Set before the check for a missing totem, so even that case waits 0.3 s before trying again.
    nextRefresh = Time.unscaledTime + .3f;
    if (!Of)
      return;
    Collect();
    may = Of.MayChange();
    // Clamped again with the new line count, so paging follows a list that grew or shrank since
    // the last refresh.
    page = ShrinkMath.Page(page, lines.Count, PerPage);

    // Without the styled window, the refresh stops after the data.
    if (!root)
      return;

    List<List<Character>> visible = [.. lines.Skip(page * PerPage).Take(PerPage)];
    // The rows are rebuilt only when the page, the permission, the mode or the visible creatures
    // and their order change, e.g. "0:True:False:101,102;103". Sizes alone are written into the
    // existing texts below.
    string key = page + ":" + may + ":" + ByKind + ":" + string.Join(";", visible.Select(line => string.Join(",", line.Select(c => c.GetInstanceID()))));
    if (key != shownKey)
    {
      shownKey = key;
      Rows(visible);
    }

    foreach (var (members, amount) in shownRows)
      if (amount)
        amount.text = SizeText(members);

    title.text = Module.T("Тотем уменьшения", "Shrinking totem");
    zoneText.text = Module.T("Зона: ", "Zone: ") + Of.ZoneText() + Module.T(". Своя зона: E на метке «радиус» или «угол 1» / «угол 2», затем E на тотеме.", ". Own zone: E on a radius or corner 1 / corner 2 mark, then E on the totem.");
    // Only shown to those allowed to change sizes, and only while the totem has its own zone.
    zoneReset.gameObject.SetActive(may && Of.Zone.Shape is not ShrinkMath.Shape.Default);
    status.text = list.Count is 0 ? Module.T("Ручных зверей в зоне тотема нет.", "No tamed creatures in the totem's zone.") : Module.T($"Ручных зверей в зоне: {list.Count}. Размер действует, пока зверь в зоне тотема.", $"Tamed creatures in the zone: {list.Count}. The size holds while a creature is in a totem's zone.") + (may ? "" : Module.T("\nМенять размеры может поставивший тотем или те, кому можно у оберега над ним.", "\nSizes are changed by who built the totem or the ones a ward over it lets in.")) + (Module.Active ? "" : Module.T("\nТотемы выключены в настройках.", "\nTotems are off in the settings."));

    int pages = ShrinkMath.Pages(lines.Count, PerPage);
    pageText.text = $"{page + 1}/{pages}";
    // prev's parent is the pager row, so with a single page the whole pager is hidden.
    prev.transform.parent.gameObject.SetActive(pages > 1);

    foreach (TMP_Text text in modeButton.GetComponentsInChildren<TMP_Text>(true))
      text.text = ModeText;
  }

  static string ModeText => ByKind ? Module.T("Показать по одному", "Show one by one") : Module.T("Показать по видам", "Show by kinds");

  /// 1 without a stored value; a stored value is clamped to the configured range.
  internal static float Stored(Character c)
  {
    ZNetView view = c ? c.GetComponent<ZNetView>() : null;
    // A stored value is read from the ZDO with 1 as the default, then clamped. With Min 0.5 and
    // Max 2, a stored 3 reads as 2.
    return view && view.IsValid() ? (float)ShrinkMath.Clamp(view.GetZDO().GetFloat(Shrunk.KScale, 1), Module.Min.Value, Module.Max.Value) : 1;
  }

  /// The window's value of a line - its own ahead of the totem's recalculation for it.
  static float Value(Character c)
  {
    float value = Stored(c);
    if (c && pending.TryGetValue(c, out var own))
    {
      // The window's own value wins only while it is under 2 s old and the stored value still
      // differs; otherwise the entry is dropped.
      if (Time.unscaledTime < own.Expires && !Mathf.Approximately(own.Factor, value))
        return own.Factor;
      pending.Remove(c);
    }

    return value;
  }

  static string SizeText(List<Character> members)
  {
    // Destroyed creatures are skipped; a line with none left shows an empty size.
    List<Character> existing = [.. members.Where(c => c)];
    return existing.Count is 0 ? "" : ShrinkMath.FormatRange(existing.Min(Value), existing.Max(Value));
  }

  /// One creature of a line, stepped through the component the totem works on, and onto the
  /// window at once: the totem's own recalculation runs on a timer.
  static void StepOne(Character c, int dir)
  {
    if (!c)
      return;
    Shrunk shrunk = c.GetComponent<Shrunk>();
    if (!shrunk)
      return;
    // Steps from the window's value rather than the stored one, so quick repeated clicks add up
    // before the totem catches up.
    float value = (float)ShrinkMath.Step(Value(c), dir, Module.Step.Value, Module.Min.Value, Module.Max.Value);
    shrunk.Set(value);
    pending[c] = (value, Time.unscaledTime + 2);
  }

  internal static void Step(List<Character> members, int dir)
  {
    // Permission is checked again at click time; may only holds the value from the last refresh.
    if (!Of || !Of.MayChange())
      return;
    foreach (Character c in members.ToList())
      StepOne(c, dir);
    Shown();
  }

  /// <summary>
  /// Covers every creature in the zone, not only the shown page.
  /// </summary>
  internal static void StepAll(int dir) => Step(list, dir);

  internal static void ResetAll()
  {
    if (!Of || !Of.MayChange())
      return;
    foreach (Character c in list.ToList())
    {
      Shrunk shrunk = c ? c.GetComponent<Shrunk>() : null;
      if (!shrunk)
        continue;
      shrunk.Set(1);
      pending[c] = (1, Time.unscaledTime + 2);
    }

    Shown();
  }

  /// Brings the window back into line with what the creatures show (the totem's own
  /// recalculation runs on a timer and the window checks from time to time).
  static void Shown()
  {
    foreach (var (members, amount) in shownRows)
      if (amount)
        amount.text = SizeText(members);
    // Gives the totem's timed recalculation time to land before the next refresh reads the stored
    // values.
    nextRefresh = Time.unscaledTime + .6f;
  }

  // ---------------------------------------------------------------- names

  static string KindOf(Character c) => Localization.instance.Localize(c.m_name);

  /// A creature's own name, empty when it has none besides the kind's.
  static string OwnName(Character c)
  {
    Tameable tame = c.GetComponent<Tameable>();
    string own = tame ? tame.GetText() : "";
    // A tame text equal to the kind's name counts as no own name; null becomes "".
    return own == KindOf(c) ? "" : own ?? "";
  }

  internal static string NameOf(Character c)
  {
    string kind = KindOf(c), own = OwnName(c);
    return string.IsNullOrEmpty(own) ? kind : $"{own} ({kind})";
  }

  static string LineName(List<Character> members)
  {
    Character first = members.FirstOrDefault(c => c);
    // When showing by kinds, this reads "kind — count".
    return !first ? "" : !ByKind ? NameOf(first) : $"{KindOf(first)} — {members.Count}";
  }

  // ------------------------------------------------------------- the parts of the window

  static RectTransform Rect(Transform parent, string name)
  {
    GameObject go = new(name, typeof(RectTransform));
    go.transform.SetParent(parent, false);
    return (RectTransform)go.transform;
  }

  /// A fixed width and height where given - a negative value leaves it to the layout
  static void Fit(GameObject go, float width, float height)
  {
    LayoutElement layout = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
    if (width >= 0)
    {
      layout.preferredWidth = width;
      layout.minWidth = width;
    }

    if (height >= 0)
    {
      layout.preferredHeight = height;
      layout.minHeight = height;
    }
  }

  /// Vertically centered columns, some buttons taller than the text
  static RectTransform Row(Transform parent, float spacing = 8)
  {
    RectTransform rect = Rect(parent, "row");
    HorizontalLayoutGroup row = rect.gameObject.AddComponent<HorizontalLayoutGroup>();
    row.spacing = spacing;
    row.childAlignment = TextAnchor.MiddleLeft;
    row.childControlWidth = row.childControlHeight = true;
    row.childForceExpandWidth = row.childForceExpandHeight = false;
    return rect;
  }

  /// A text with the game window's own font, colour and scale.
  static TMP_Text Text(Transform parent, string text, float size, Color colour, float width, TextAlignmentOptions align = TextAlignmentOptions.MidlineLeft, bool wrap = false, TMP_FontAsset face = null, Material faceMaterial = null)
  {
    GameObject go = new("text", typeof(RectTransform));
    // Created inactive and only activated once font and material are set, so the text first comes
    // up with the chosen face.
    go.SetActive(false);
    go.transform.SetParent(parent, false);
    // a text with another font takes that window's own material, the others the game font's
    TMP_Text label = go.AddComponent<TextMeshProUGUI>();
    label.font = face ?? font;
    // A given face takes the material passed with it. Without one, the game font's material is
    // used. A null material leaves the font's default in place.
    Material material = face ? faceMaterial : fontMaterial;
    if (material)
      label.fontSharedMaterial = material;
    go.SetActive(true);
    label.fontSize = size;
    label.color = colour;
    label.alignment = align;
    label.raycastTarget = false;
    label.richText = true;
    label.textWrappingMode = wrap ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
    // Widths are fixed, so text longer than its column is cut off rather than pushing the layout.
    label.overflowMode = TextOverflowModes.Truncate;
    label.text = text;
    Fit(go, width, -1);
    return label;
  }

  /// A fresh copy of a game button, stripped of its tooltips and listeners - active, interactable.
  static Button Copy(Button source, Transform parent, string name)
  {
    GameObject go = UnityEngine.Object.Instantiate(source.gameObject, parent);
    go.name = name;
    go.SetActive(true);
    // DestroyImmediate removes the copied tooltips before the button is used in this same frame.
    foreach (Component tip in go.GetComponentsInChildren<UITooltip>(true))
      UnityEngine.Object.DestroyImmediate(tip);
    Button button = go.GetComponent<Button>();
    // A fresh event drops every listener the copy brought from the game's button.
    button.onClick = new Button.ButtonClickedEvent();
    button.interactable = true;
    return button;
  }

  /// A strip behind a line - the game's own row texture, dark where there is no texture
  static RectTransform Strip(RectTransform row)
  {
    Image image = row.gameObject.AddComponent<Image>();
    if (rowSample)
    {
      image.sprite = rowSample.sprite;
      image.type = rowSample.type;
      image.color = rowSample.color;
      image.material = rowSample.material;
    }
    else
    {
      image.sprite = white;
      image.color = new(0, 0, 0, .56f);
    }

    image.raycastTarget = false;
    HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
    if (layout)
      layout.padding = new(10, 6, 3, 3);
    return row;
  }

  /// A button copied from the game's take-all (or craft) button, with its caption put on it
  /// directly, its own width and a height of 36.
  static Button Wide(Transform parent, string text, float width, Action click)
  {
    InventoryGui gui = InventoryGui.instance;
    Button button = Copy(gui.m_takeAllButton ? gui.m_takeAllButton : gui.m_craftButton, parent, "ShrinkTotem " + text);
    foreach (TMP_Text label in button.GetComponentsInChildren<TMP_Text>(true))
    {
      label.text = text;
      label.fontSize = 18;
      label.textWrappingMode = TextWrappingModes.NoWrap;
      label.alignment = TextAlignmentOptions.Center;
    }

    Fit(button.gameObject, width, 36);
    // Every wide button refreshes the window right after its action.
    button.onClick.AddListener(() => { click(); Refresh(now: true); });
    return button;
  }

  /// A small button copied from the game's quality button - its caption replaces the copy's
  /// own, and is added where the copy carries none.
  static Button Small(Transform parent, string text, Action click)
  {
    Button button = Copy(InventoryGui.instance.m_qualityLevelDown, parent, "ShrinkTotem small");
    foreach (Image image in button.GetComponentsInChildren<Image>(true))
      if (image != button.image)
        image.enabled = false;
    TMP_Text[] labels = button.GetComponentsInChildren<TMP_Text>(true);
    for (int i = 0; i < labels.Length; i++)
      labels[i].text = i == 0 ? text : "";
    if (labels.Length == 0)
    {
      RectTransform caption = Text(button.transform, text, 22, Gold, -1, TextAlignmentOptions.Center).rectTransform;
      caption.anchorMin = Vector2.zero;
      caption.anchorMax = Vector2.one;
      caption.offsetMin = caption.offsetMax = Vector2.zero;
    }

    Fit(button.gameObject, 34, 34);
    // No refresh here: Step calls Shown, and the page buttons refresh themselves.
    button.onClick.AddListener(() => { click(); });
    return button;
  }

  /// Built the first time the window opens, from the game's inventory window: its fonts,
  /// colours, backgrounds and buttons.
  static void Build()
  {
    InventoryGui gui = InventoryGui.instance;
    // Any exception in Build makes Show fall back to the plain window for good.
    if (!gui || !gui.m_craftButton || !gui.m_qualityLevelDown)
      throw new Exception("no inventory window yet");
    TMP_Text anything = gui.m_craftButton.GetComponentInChildren<TMP_Text>(true);
    font = anything ? anything.font : null;
    fontMaterial = anything ? anything.fontSharedMaterial : null;
    if (!font)
      throw new Exception("no game font");

    // A 4×4 white sprite for the plain-colour fallbacks. HideAndDontSave keeps it out of scenes
    // and unloads.
    Texture2D texture = new(4, 4) { hideFlags = HideFlags.HideAndDontSave };
    Color32[] texels = new Color32[16];
    for (int i = 0; i < 16; i++)
      texels[i] = new(255, 255, 255, 255);
    texture.SetPixels32(texels);
    texture.Apply();
    white = Sprite.Create(texture, new(0, 0, 4, 4), new(.5f, .5f), 100);

    GameObject canvas = new("ShrinkTotem window", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
    // Built once and kept across scene loads.
    UnityEngine.Object.DontDestroyOnLoad(canvas);
    // drawn above the game's own canvases
    Canvas overlay = canvas.GetComponent<Canvas>();
    overlay.renderMode = RenderMode.ScreenSpaceOverlay;
    overlay.sortingOrder = AboveGame();
    scaler = canvas.GetComponent<CanvasScaler>();
    // The scale settings are copied from the inventory window's canvas so sizes match the game's
    // windows; Tick keeps the factor in step.
    gameScaler = gui.GetComponentInParent<CanvasScaler>();
    if (gameScaler)
    {
      scaler.uiScaleMode = gameScaler.uiScaleMode;
      scaler.referenceResolution = gameScaler.referenceResolution;
      scaler.screenMatchMode = gameScaler.screenMatchMode;
      scaler.matchWidthOrHeight = gameScaler.matchWidthOrHeight;
      scaler.scaleFactor = gameScaler.scaleFactor;
    }

    root = (RectTransform)canvas.transform;
    panel = Rect(root, "panel");
    Image board = panel.gameObject.AddComponent<Image>();
    boardSample = gui.m_crafting ? gui.m_crafting.Find("Bkg")?.GetComponent<Image>() : null;
    rowSample = gui.m_recipeDecription ? gui.m_recipeDecription.transform.parent.GetComponent<Image>() : null;
    if (gui.m_craftingStationName)
    {
      titleFont = gui.m_craftingStationName.font;
      titleMaterial = gui.m_craftingStationName.fontSharedMaterial;
      Gold = gui.m_craftingStationName.color;
    }

    if (gui.m_recipeDecription)
    {
      sansFont = gui.m_recipeDecription.font;
      sansMaterial = gui.m_recipeDecription.fontSharedMaterial;
      Label = Dim = gui.m_recipeDecription.color;
    }

    if (gui.m_recipeName)
      Item = gui.m_recipeName.color;

    // prefer the crafting panel's background; a plain colour as a final fallback
    if (boardSample)
    {
      board.sprite = boardSample.sprite;
      board.type = boardSample.type;
      board.color = boardSample.color;
      board.material = boardSample.material;
    }
    else
    {
      board.sprite = white;
      board.color = new(.12f, .09f, .06f, .96f);
    }

    panel.anchorMin = panel.anchorMax = panel.pivot = new(.5f, .5f);
    panel.anchoredPosition = Vector2.zero;
    VerticalLayoutGroup stack = panel.gameObject.AddComponent<VerticalLayoutGroup>();
    stack.padding = new(28, 28, 18, 22);
    stack.spacing = 6;
    stack.childControlWidth = true;
    stack.childControlHeight = true;
    stack.childForceExpandWidth = stack.childForceExpandHeight = false;
    ContentSizeFitter sizer = panel.gameObject.AddComponent<ContentSizeFitter>();
    sizer.horizontalFit = sizer.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

    title = Text(panel, "", 32, Gold, 640, TextAlignmentOptions.Center, face: titleFont, faceMaterial: titleMaterial);
    // Text only fixes the width; this also fixes the title's height at 44.
    Fit(title.gameObject, 640, 44);
    status = Text(panel, "", 17, Dim, 640, TextAlignmentOptions.TopLeft, wrap: true, face: sansFont, faceMaterial: sansMaterial);

    // zone information and the zone reset
    RectTransform zone = Row(panel, 10);
    zoneText = Text(zone, "", 17, Label, 390, TextAlignmentOptions.MidlineLeft, true, sansFont, sansMaterial);
    zoneReset = Wide(zone, Module.T("Зона по умолчанию", "Default zone"), 240, () => Of?.ResetZone());

    // one row per line with its one-step controls
    rows = Rect(panel, "rows");
    VerticalLayoutGroup lineStack = rows.gameObject.AddComponent<VerticalLayoutGroup>();
    lineStack.spacing = 4;
    lineStack.childControlWidth = lineStack.childControlHeight = true;
    lineStack.childForceExpandWidth = lineStack.childForceExpandHeight = false;

    // paging
    RectTransform pager = Row(panel);
    Text(pager, Module.T("Страница", "Page"), 17, Label, 100, face: sansFont, faceMaterial: sansMaterial);
    // page may leave its range here; Refresh clamps it. Clearing shownKey forces the rows to be
    // rebuilt.
    prev = Small(pager, "<", () => { page--; shownKey = null; Refresh(now: true); });
    pageText = Text(pager, "1/1", 17, Label, 60, TextAlignmentOptions.Center, face: sansFont, faceMaterial: sansMaterial);
    next = Small(pager, ">", () => { page++; shownKey = null; Refresh(now: true); });

    // the way the lines are shown, and closing
    RectTransform mode = Row(panel, 10);
    Fit(mode.gameObject, 640, 40);
    // The refresh after this click comes from Wide's own listener.
    modeButton = Wide(mode, "", 260, () => { Module.ByKind.Value = !Module.ByKind.Value; page = 0; shownKey = null; });
    // An empty text that serves as a 180-wide gap.
    Text(mode, "", 18, Label, 180);
    Wide(mode, Module.T("Закрыть", "Close"), 170, Close);

    Module.Debug("totem window: font " + font.name + ", board " + (boardSample && boardSample.sprite ? boardSample.sprite.name : "none") + ", rows " + (rowSample && rowSample.sprite ? rowSample.sprite.name : "none"));
  }

  static void Rows(List<List<Character>> visible)
  {
    for (int i = rows.childCount - 1; i >= 0; i--)
      UnityEngine.Object.Destroy(rows.GetChild(i).gameObject);
    shownRows.Clear();
    foreach (List<Character> members in visible)
    {
      RectTransform row = Strip(Row(rows));
      Text(row, LineName(members), 19, Label, 360);
      TMP_Text amount = Text(row, "", 20, Item, 110, TextAlignmentOptions.Center);
      if (may)
      {
        List<Character> who = members;
        Small(row, "-", () => Step(who, -1));
        Small(row, "+", () => Step(who, 1));
      }

      shownRows.Add((members, amount));
    }

    // The "all at once" row needs permission and at least two creatures. Its size spans the whole
    // list, not just the page.
    if (may && list.Count > 1)
    {
      RectTransform row = Strip(Row(rows));
      Text(row, Module.T("Все сразу", "All at once"), 20, Gold, 360);
      TMP_Text amount = Text(row, "", 20, Item, 110, TextAlignmentOptions.Center);
      Small(row, "-", () => StepAll(-1));
      Small(row, "+", () => StepAll(1));
      Wide(row, "×1", 70, ResetAll);
      shownRows.Add((list, amount));
    }
  }

  /// The plain window, built in OnGUI - for when the game window cannot be built.
  internal static void Fallback()
  {
    // Drawn only while the window is open and no styled window exists.
    if (!Open || root)
      return;
    label ??= new(GUI.skin.label) { fontSize = 15, richText = true, wordWrap = false };
    small ??= new(GUI.skin.label) { fontSize = 13, wordWrap = true };
    button ??= new(GUI.skin.button) { fontSize = 15 };
    // x of 0 means the window has not been placed yet. It is centred across and set a fifth of the
    // way down; on a 1920-wide screen x becomes 660.
    if (plain.x is 0)
    {
      plain.x = (Screen.width - plain.width) / 2;
      plain.y = Screen.height * .2f;
    }

    // Reset on every draw so GUILayout.Window shrinks the window to its current rows.
    plain.height = 10;
    // The id must stay the same from frame to frame for IMGUI to treat this as the same window.
    plain = GUILayout.Window(23063, plain, PlainBody, Module.T("Тотем уменьшения", "Shrinking totem"));
  }

  static void PlainBody(int id)
  {
    if (Of)
      GUILayout.Label(Module.T("Зона: ", "Zone: ") + Of.ZoneText(), small);
    GUILayout.Label(Module.T($"Ручных зверей в зоне: {list.Count}", $"Tamed creatures in the zone: {list.Count}") + (may ? "" : Module.T(" (менять может поставивший тотем или разрешённые у оберега)", " (changed by who built the totem or the ward's permitted)")), small);
    foreach (List<Character> members in lines.Skip(page * PerPage).Take(PerPage).ToList())
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(LineName(members), label, GUILayout.Width(330));
      GUILayout.Label(SizeText(members), label, GUILayout.Width(90));
      if (may && GUILayout.Button("−", button, GUILayout.Width(34)))
        Step(members, -1);
      if (may && GUILayout.Button("+", button, GUILayout.Width(34)))
        Step(members, 1);
      GUILayout.EndHorizontal();
    }
    if (may && list.Count > 1)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(Module.T("Все сразу", "All at once"), label, GUILayout.Width(330));
      GUILayout.Label(SizeText(list), label, GUILayout.Width(90));
      if (GUILayout.Button("−", button, GUILayout.Width(34)))
        StepAll(-1);
      if (GUILayout.Button("+", button, GUILayout.Width(34)))
        StepAll(1);
      if (GUILayout.Button("×1", button, GUILayout.Width(44)))
        ResetAll();
      GUILayout.EndHorizontal();
    }
    int pages = ShrinkMath.Pages(lines.Count, PerPage);
    GUILayout.BeginHorizontal();
    if (pages > 1)
    {
      if (GUILayout.Button("‹", button, GUILayout.Width(34)))
        page = ShrinkMath.Page(page - 1, lines.Count, PerPage);
      GUILayout.Label($"{page + 1}/{pages}", label, GUILayout.Width(60));
      if (GUILayout.Button("›", button, GUILayout.Width(34)))
        page = ShrinkMath.Page(page + 1, lines.Count, PerPage);
    }
    if (GUILayout.Button(ModeText, button))
    {
      Module.ByKind.Value = !Module.ByKind.Value;
      page = 0;
      Refresh(now: true);
    }

    GUILayout.EndHorizontal();
    if (GUILayout.Button(Module.T("Закрыть", "Close"), button))
      Close();
    // Called last so the buttons above get their clicks before the drag area does.
    GUI.DragWindow();
  }
}
