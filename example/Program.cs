// The start: it plays the engine's part. It creates what a scene would hold, sets the fields as the
// scene would, runs frames, clicks as a player would, and prints what shows.
using System;
using System.Linq;
using System.Reflection;
using Topology;
using TSGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	// What the scene file would set on a serialized field.
	static void Set(object target, string field, object value)
	{
		// GetField with NonPublic does not find private fields declared on a base class, so the
		// search climbs the base types until one declares the field.
		Type type = target.GetType();
		while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
			type = type.BaseType;
		type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	// A component on an object that wakes only once its fields are set, as in a loaded scene.
	static T Inactive<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		// The object is switched off before the component is added, so the component's Awake and
		// OnEnable wait until the caller has set its fields and activates the object.
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static string Shown(params GameObject[] objects)
	{
		// Lists only objects that are active themselves, going by activeSelf and not the
		// hierarchy; the result is an empty string when none are active.
		return string.Join(", ", objects.Where(o => o.activeSelf).Select(o => o.name));
	}

	static void Main()
	{
		// Reading Instance creates the controller when none is live. Its Awake loads the data
		// sheet and a new PlayerData, which the later lines read.
		GameController game = GameController.Instance;
		TSLocalization localization = TSLocalization.Instance;
		// Frames run until localization reports that it is ready, so CurrentLanguage is read only
		// after that.
		EngineHost.RunUntil(() => localization.isInitialized);
		Console.WriteLine("Language: " + localization.CurrentLanguage.name);

		TSLabelLocalization label = Inactive<TSLabelLocalization>("Play label");
		Set(label, "key", "menu_play");
		Set(label, "forceUppercase", true);
		label.gameObject.SetActive(true);
		EngineHost.RunFrame();
		Text text = label.GetComponent<Text>();
		// A label with no font assigned prints as the default font.
		Console.WriteLine("Label: " + text.text + " in " + (text.font == null ? "the default font" : text.font.name));

		TabBarMenuHandler tabBar = Inactive<TabBarMenuHandler>("Tab bar");
		GameObject[] tabImages = { new GameObject("Play tab"), new GameObject("Store tab"), new GameObject("Settings tab") };
		// Each tab entry carries only its selected image, and the list is set before the bar
		// wakes.
		Set(tabBar, "selectionList", tabImages.Select(i => new TabBarMenuHandler.TabBarObject { selectedImage = i }).ToList());
		tabBar.gameObject.SetActive(true);
		// The handler is attached before Select(1), so it is in place when the second entry, the
		// Store tab, is selected.
		tabBar.onTabBarSelectionChanged += (int index) => Console.WriteLine("Tab selected: " + index);
		tabBar.Select(1);
		Console.WriteLine("Tab images shown: " + Shown(tabImages));

		SelectionStartController start = Inactive<SelectionStartController>("Level selection");
		// Each name is a field on SelectionStartController, and each one gets a StartButton that
		// wraps the object of the same name.
		string[] buttonNames = { "startGreenNormal", "startGreenVideo", "startRedNormal", "startRedVideo", "startDailyChallengeGold" };
		GameObject[] buttons = buttonNames.Select(n => new GameObject(n)).ToArray();
		for (int i = 0; i < buttons.Length; ++i)
			Set(start, buttonNames[i], new SelectionStartController.StartButton { gameObject = buttons[i] });
		// This view's Awake calls startController.Init(this). On the inactive object, Awake waits
		// for the activation below, after startController has been set; activating first would
		// leave it null.
		SelectionViewController selection = start.gameObject.AddComponent<SelectionViewController>();
		GameObject characterPopup = new GameObject("Try-out character popup");
		// The popup starts hidden, so the tap below shows whether it opened it.
		characterPopup.SetActive(false);
		Set(selection, "startController", start);
		Set(selection, "tryOutRecommendedCharacterPopup", characterPopup);
		start.gameObject.SetActive(true);
		start.UpdateDisplay(LevelSelectionType.Normal, false);
		Console.WriteLine("Start button shown: " + Shown(buttons));
		start.OnStartLevelButtonNormalClicked();
		Console.WriteLine("After a tap: " + Shown(characterPopup));
		// The try-out popup marks the try-out as used for today.
		GameController.PlayerData.HasUsedForcedTryoutToday = true;
		// This is the second tap, made once the try-out counts as used.
		start.OnStartLevelButtonNormalClicked();
		Console.WriteLine("Game mode: " + game.GameMode + ", scene: " + SceneManager.GetActiveScene().name + ", free starts used: " + GameController.PlayerData.normalFreeStartCounter);

		LimitedTimeOfferView offers = Inactive<LimitedTimeOfferView>("Limited offers");
		string[] viewNames = { "packButtonView1", "packButtonView2", "fallbackPackbuttonView", "packItemPopup" };
		IAPPackView[] packViews = viewNames.Select(n => new GameObject(n).AddComponent<IAPPackView>()).ToArray();
		for (int i = 0; i < packViews.Length; ++i)
			Set(offers, viewNames[i], packViews[i]);
		Set(offers, "storeButtonView", new GameObject("storeButtonView").AddComponent<IAPStoreView>());
		Set(offers, "storeItemPopup", new GameObject("storeItemPopup").AddComponent<IAPStoreView>());
		// Index 3 is packItemPopup. It is hidden before the view wakes, so the printout shows
		// whether opening a pack brings it up.
		packViews[3].Hide();
		offers.gameObject.SetActive(true);
		EngineHost.RunFrame();
		// keys and endTimes are parallel lists. Adding to both at the same position puts this key
		// on cooldown for one hour, because IsOnCooldown compares UtcNow ticks with the end time
		// at the key's index.
		GameController.PlayerData.CooldownTimes.keys.Add("limited_offer_pack_1");
		GameController.PlayerData.CooldownTimes.endTimes.Add(DateTime.UtcNow.AddHours(1).Ticks);
		offers.ShowButtons();
		EngineHost.RunFrame();
		Console.WriteLine("Offers shown: " + Shown(packViews.Select(v => v.gameObject).ToArray()));
		offers.OnOpenPack1PopupClicked();
		Console.WriteLine("Pack popup opened for pack " + packViews[3].PackId + ": " + new StoreProductData(GameController.DataSheet.IAPPacks.GetById(packViews[3].PackId)).title);

		// The game scene: its track, and the player on it.
		new GameObject("Track").AddComponent<TrackManager>();
		LevelManager level = new GameObject("Level").AddComponent<LevelManager>();
		// PhysicalPlayer requires a Rigidbody, so adding it also adds the body that is moved
		// below.
		level.PhysicalPlayer = new GameObject("Player").AddComponent<PhysicalPlayer>();
		TrackPiece first = TrackPieceAt(new Vector3(0, 0, 0));
		// The first piece's curve ends at local (10, 1, 0), which is world (10, 1, 0) with the
		// piece at the origin. This piece therefore starts 0.5 further along X and 0.5 higher.
		TrackPiece second = TrackPieceAt(new Vector3(10.5f, 1.5f, 0));
		// A frame runs before Snap, so both pieces have had their first Update.
		EngineHost.RunFrame();
		second.Snap();
		EngineHost.RunFrame();
		foreach (TrackPiece piece in new[] { first, second })
		{
			// Nodes[1] is in the piece's local space; it is moved into world space to print the
			// end.
			Vector3 end = piece.transform.localToWorldMatrix.MultiplyPoint3x4(piece.Nodes[1]);
			// The line ends with ", linked" when any neighbour slot is filled.
			Console.WriteLine(piece.name + ": " + piece.GetComponent<MeshFilter>().sharedMesh.vertexCount + " vertices, " + piece.SegmentCount + " segments, from " + piece.transform.position + " to " + end + (piece.Neighbors.Any(n => n != null) ? ", linked" : ""));
		}

		UREvents.TrackLevelStartEvent(game.GameMode);
		level.PhysicalPlayer.Rigidbody.position = new Vector3(14.2f, 1.5f, 0);
		UREvents.TrackLevelFailedEvent();
	}

	// A piece 10 long with a one-quad segment set, as a level scene would hold it.
	static TrackPiece TrackPieceAt(Vector3 position)
	{
		// The name number is the count in TrackPiece.Pieces plus one, read before this piece
		// wakes.
		TrackPiece piece = Inactive<TrackPiece>("Track piece " + (TrackPiece.Pieces.Count + 1));
		piece.transform.position = position;
		// P0 stays at zero, so the curve runs from the piece's origin to (10, 1, 0) in local
		// space.
		piece.Curve = ScriptableObject.CreateInstance<Curve3D>();
		piece.Curve.P1 = new Vector3(4, 0, 0);
		piece.Curve.P2 = new Vector3(6, 1, 0);
		piece.Curve.P3 = new Vector3(10, 1, 0);
		Mesh quad = new Mesh();
		// The quad is flat at y = 0, 2.5 wide along X and 2 deep along Z.
		quad.vertices = new[] { new Vector3(-1.25f, 0, -1), new Vector3(1.25f, 0, -1), new Vector3(-1.25f, 0, 1), new Vector3(1.25f, 0, 1) };
		quad.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
		quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		quad.SetIndices(new[] { 0, 2, 1, 1, 2, 3 }, MeshTopology.Triangles, 0);
		piece.SegmentSet = ScriptableObject.CreateInstance<TrackSegmentSet>();
		piece.SegmentSet.Materials = new[] { new Material((Shader)null) };
		// All 16 segments share the same quad for collider and mesh, and none has fixtures.
		piece.SegmentSet.Segments = Enumerable.Range(0, 16).Select(i => new TrackSegment { ColliderMesh = quad, SubMeshes = new[] { quad }, Fixtures = new Fixture[0] }).ToArray();
		piece.WorldSettings.Add(new TrackPiece.WorldSpecificSettings { Knots = { TrackSegmentKnot.Default } });
		// The piece is activated last, so it wakes with its curve, segment set and world settings
		// already in place.
		piece.gameObject.SetActive(true);
		return piece;
	}
}
