/*
 * Drives the game's HUD and scene components inside the running game. Each test brings the game to
 * the Targeting state, then moves scene objects or clicks UI paths with TestGame.Do, and lets
 * frames run with Program.Wait before checking state. The helpers share one sequence: Targeting
 * starts the game, ShowBox opens a confirmation box through the UIController, and Box finds that
 * box by its path, returning null once it is gone. Scene tests end by requiring Scene.Errors to be
 * empty, so a logged error fails a test even when every assert passed.
 */
using UnityEngine;
using Xunit;

/// The HUD and scene components the game rests on: CastingCursor, ActionButton,
/// MessageBoxController and ColorButton, in the game as the example starts it.
public class ComponentTests
{
    /// <summary>
    /// Path of the HUD button that casts; Press clicks it.
    /// </summary>
    const string ActionButtonPath = "UIController(Clone)/ActionButton";

    /// Holds what a message box or a ColorButton reported to it.
    class Listener : MonoBehaviour
    {
        /// <summary>
        /// Ids in the order the box delivered them, so a test checks both which button fired and
        /// how many times.
        /// </summary>
        public System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
        public int colorClicks;
        void OnMessageBoxClick(int id) { ids.Add(id); }
        void OnColorButtonClick(ColorButton cb) { colorClicks++; }
    }

    /// <summary>
    /// The cursor and the cast button are checked only from the aiming state, so every scene test
    /// starts here.
    /// </summary>
    static GameController Targeting()
    {
        TestGame.Start();
        GameController gc = GameController.GetInstance();
        Assert.Equal(GameController.State.Targeting, gc.state);
        return gc;
    }

    static void Press()
    {
        // The press must be accepted even when the cast is refused; the release follows so the
        // button is not left held for later steps.
        Assert.StartsWith("pressed", TestGame.Do("press", ActionButtonPath));
        TestGame.Do("release", ActionButtonPath);
    }

    static void ShowBox(int[] ids, GameObject listener)
    {
        // Button types stay at the enum's default value, and there is one caption per id so all
        // the arrays have the same length.
        var types = new MessageBoxController.ButtonType[ids.Length];
        var captions = new string[ids.Length];
        for (int i = 0; i < ids.Length; i++) captions[i] = "ok_UC";
        UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.CONFIRMATION, "text", ids, types, captions, listener);
        // Gives the box time to appear before a test looks it up by path.
        Program.Wait(0.2f);
    }

    static GameObject Box() { return Program.Find("UIController(Clone)/MESSAGEBOX(Clone)"); }

    [Fact]
    public void CursorIsValidOnlyOverOpenWaterInsideTheSpotsSectorAndWithinReach()
    {
        GameController gc = Targeting();
        CastingCursor cursor = gc.castingCursor;
        Transform spot = gc.CurrentSpotTransform;
        Assert.Equal(CastingCursor.State.Valid, cursor.state);
        float distance = Vector3.Distance(cursor.transform.position, spot.position);
        // The 0.01 margin absorbs float rounding at both ends of the cursor's reach.
        Assert.InRange(distance, cursor.minDistance - 0.01f, cursor.maxDistance + 0.01f);
        // Compared to three decimals: the cursor sits on the water plane.
        Assert.Equal(cursor.waterLevel, cursor.transform.position.y, 3);

        // Land above the surface under the aim: invalid, and the button doesn't cast.
        Transform terrain = GameObject.Find("Terrain").transform;
        Vector3 ground = terrain.position;
        // Lifting the terrain one unit above the water turns the ground under the aim into dry
        // land.
        terrain.position = new Vector3(ground.x, cursor.waterLevel + 1f, ground.z);
        Program.Wait(0.1f);
        Assert.Equal(CastingCursor.State.Invalid, cursor.state);
        // With the cursor invalid, pressing must leave the game in Targeting rather than casting.
        Assert.False(gc.CanCast());
        Press();
        Assert.Equal(GameController.State.Targeting, gc.state);

        // Restoring the terrain makes the cursor valid again, so the sector check below starts
        // from a valid cursor.
        terrain.position = ground;
        Program.Wait(0.1f);
        Assert.Equal(CastingCursor.State.Valid, cursor.state);

        // The spot turned away from the aim: outside its fishing sector.
        spot.Rotate(0f, 180f, 0f);
        Program.Wait(0.1f);
        Assert.Equal(CastingCursor.State.Invalid, cursor.state);
        // A second 180° turn brings the spot back to its starting heading.
        spot.Rotate(0f, 180f, 0f);
        Program.Wait(0.1f);
        Assert.Equal(CastingCursor.State.Valid, cursor.state);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void MessageBoxClickClosesTheBoxAndDeliversThatButtonsIdToTheListener()
    {
        Targeting();
        Listener listener = new GameObject("listener").AddComponent<Listener>();
        ShowBox(new[] { 7, 9 }, listener.gameObject);
        // Button_1 is the second button, so the delivered id must be 9, not 7.
        Assert.StartsWith("clicked", TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_1"));
        Assert.Equal(new[] { 9 }, listener.ids);
        // The box is checked only after half a second has passed since the click.
        Program.Wait(0.5f);
        Assert.Null(Box());
        Assert.False(UIController.GetInstance().IsModalViewVisible());

        // A later box holds only its own buttons; without a listener a click just closes it.
        ShowBox(new[] { 4 }, null);
        // The new box holds one id, so no Button_1 may remain from the first box.
        Assert.Null(Program.Find("MESSAGEBOX(Clone)/buttonGrid/Button_1"));
        Assert.StartsWith("clicked", TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0"));
        Program.Wait(0.5f);
        Assert.Null(Box());
        // With a null listener the click reaches no one, so the list still holds only the first
        // box's 9.
        Assert.Equal(new[] { 9 }, listener.ids);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ColorButtonReachesOnlyTheNearestWindowAndNotWhenDisabled()
    {
        Targeting();
        Listener listener = new GameObject("listener").AddComponent<Listener>();
        // A handler further up, on the HUD root that holds the box, must not hear the box's buttons.
        Listener outer = GameObject.Find("UIController(Clone)").AddComponent<Listener>();
        ShowBox(new[] { 1, 2 }, listener.gameObject);

        GameObject first = Program.Find("MESSAGEBOX(Clone)/buttonGrid/Button_0");
        // A disabled button's click must neither report its id nor close the box.
        first.GetComponent<ColorButton>().SetEnabled(false);
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Program.Wait(0.2f);
        Assert.Empty(listener.ids);
        Assert.NotNull(Box());

        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_1");
        Assert.Equal(new[] { 2 }, listener.ids);
        // The outer Listener on UIController(Clone) counts OnColorButtonClick, and 0 shows the
        // click went only to the nearest handler.
        Assert.Equal(0, outer.colorClicks);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ScreenDimensionsOfWidgetsUnderNoAnchorSumPositionsUpToTheRoot()
    {
        GameObject root = new GameObject("panel");
        UIWidget widget = new GameObject("widget").AddComponent<UIWidget>();
        widget.transform.parent = root.transform;
        root.transform.localPosition = new Vector3(10f, 20f, 0f);
        widget.width = 100;
        widget.height = 40;
        // The root's dimensions come from its child widget. Example: x is the pivot offset's x
        // times the width of 100, plus the root's offset of 10, plus half the screen width,
        // rounded.
        Rect r = root.AddComponent<UIComponent>().GetScreenDimensions();
        Assert.Equal((100f, 40f), (r.width, r.height));
        Assert.Equal(Mathf.Round(widget.pivotOffset.x * 100 + 10 + Screen.width / 2), r.x);
    }
}
