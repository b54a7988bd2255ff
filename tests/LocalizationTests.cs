/*
 * Tests TSLocalization: choosing a language at start-up, loading tables through a coroutine, key
 * lookup, label components, OS fonts and the language list. EngineHost drives frames, so each load
 * is awaited with RunUntil, either on isInitialized or on the load callback. Each test resets the
 * engine and clears the static currentLocalizationIdentifier, which outlives test instances and,
 * when set, wins over the system language at start-up. Settings and labels are changed by writing
 * private fields through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
	public LocalizationTests()
	{
		EngineHost.Reset();
		SetStatic("currentLocalizationIdentifier", null);
	}

	static void Set(object o, string f, object v) { o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v); }
	static void SetStatic(string f, object v) { typeof(TSLocalization).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, v); }

	static TSLocalization Loaded()
	{
		Application.systemLanguage = SystemLanguage.English;
		var loc = TSLocalization.Instance;
		// RunUntil returns whether the condition came true, so a table that never loads fails here
		// rather than later.
		Assert.True(EngineHost.RunUntil(() => loc.isInitialized));
		return loc;
	}

	static bool Load(TSLocalization loc, string language)
	{
		bool? ok = null;
		// The callback receives whether the load succeeded, and ok stays null until the callback
		// runs.
		loc.StartCoroutine(loc.LoadLocalization(language, r => ok = r));
		EngineHost.RunUntil(() => ok != null);
		// If RunUntil gave up before the callback ran, ok is still null and Value throws
		// InvalidOperationException.
		return ok.Value;
	}

	static Text Label(string key, bool upper = false)
	{
		var label = new GameObject("label").AddComponent<TSLabelLocalization>();
		Set(label, "key", key);
		Set(label, "forceUppercase", upper);
		// Adding the label component must leave a Text on the same object, and the tests read that
		// Text.
		return label.GetComponent<Text>();
	}

	[Fact]
	public void StartUpLoadsTheSystemLanguage()
	{
		Application.systemLanguage = SystemLanguage.Dutch;
		var loc = TSLocalization.Instance;
		int updates = 0;
		loc.OnLocalizationUpdated += () => updates++;
		Assert.True(EngineHost.RunUntil(() => loc.isInitialized));
		// The Dutch system language picks nl-NL, counts as a real match rather than a fallback,
		// and raises OnLocalizationUpdated once.
		Assert.Equal("nl-NL", loc.CurrentLanguage.languageString);
		Assert.False(loc.IsFallbackLanguage);
		Assert.Equal(1, updates);
		Assert.Equal("Kopen", TSLocalization.GetTranslation("common_buy_btn"));
	}

	[Theory]
	[InlineData(SystemLanguage.Unknown, SystemLanguage.Dutch, null, "en-US", false)]
	[InlineData(SystemLanguage.French, SystemLanguage.Dutch, null, "en-US", true)]
	[InlineData(SystemLanguage.Chinese, SystemLanguage.ChineseSimplified, null, "nl-NL", false)]
	[InlineData(SystemLanguage.English, SystemLanguage.Dutch, "nl-NL", "nl-NL", false)]
	public void StartUpChoosesLanguage(SystemLanguage system, SystemLanguage dutchFor, string earlier, string expected, bool fallback)
	{
		Application.systemLanguage = system;
		SetStatic("currentLocalizationIdentifier", earlier);
		var go = new GameObject("loc");
		// The object starts inactive so the settings and entry 1 can be changed before Awake runs
		// on SetActive(true).
		go.SetActive(false);
		var loc = go.AddComponent<TSLocalization>();
		loc.settings = Resources.Load<LocalizationSettings>("Localization/LocalizationSettings");
		loc.settings.languageSettings[1].unityRepresentative = dutchFor;
		go.SetActive(true);
		Assert.True(EngineHost.RunUntil(() => loc.isInitialized));
		Assert.Equal(expected, loc.CurrentLanguage.languageString);
		Assert.Equal(fallback, loc.IsFallbackLanguage);
	}

	[Fact]
	public void TranslateGivesTheValueOfAKey()
	{
		Loaded();
		// Keys are matched after lowercasing and removing spaces, so " MENU_ play" becomes
		// "menu_play".
		Assert.Equal("Play", TSLocalization.GetTranslation(" MENU_ play"));
	}

	[Fact]
	public void TranslateFallsBackCutsAndMasks()
	{
		var loc = TSLocalization.Instance;
		// Before the table has loaded, the normalized key itself comes back.
		Assert.Equal("menu_play", TSLocalization.GetTranslation("Menu_Play"));
		EngineHost.RunUntil(() => loc.isInitialized);
		Assert.Equal("nosuchkey", TSLocalization.GetTranslation("No Such Key"));
		// Passing true asks for an empty string instead of the key when nothing is found.
		Assert.Equal("", TSLocalization.GetTranslation("No Such Key", true));
		// A row with an empty value returns its key, or "" when asked; a set lengthRestriction
		// cuts the value, so "Instellingen" becomes its first 5 characters, "Inste".
		Assert.Equal("k", new ParsedLocalizationRow { translationKey = "k", value = "" }.Get());
		Assert.Equal("", new ParsedLocalizationRow { translationKey = "k", lengthRestriction = 5 }.Get(true));
		Assert.Equal("Inste", new ParsedLocalizationRow { translationKey = "k", lengthRestriction = 5, value = "Instellingen" }.Get());
		// The static switch is reset in finally so it cannot leak into later tests.
		SetStatic("useTestLocalization", true);
		try { Assert.Equal("*********", TSLocalization.GetTranslation("menu_play")); }
		finally { SetStatic("useTestLocalization", false); }
	}

	[Fact]
	public void SwitchLanguageAtRunTime()
	{
		var loc = Loaded();
		var text = Label("menu_store");
		EngineHost.RunFrame();
		Assert.Equal("Store", text.text);
		// Loading another language refreshes labels that already exist, here from "Store" to
		// "Winkel".
		Assert.True(Load(loc, "nl-NL"));
		Assert.Equal("Winkel", text.text);
		Assert.Equal("Nederlands", loc.CurrentLanguage.name);
	}

	[Fact]
	public void LabelShowsItsKeyInItsFont()
	{
		var loc = Loaded();
		// true forces uppercase, and the font comes from GetFont for the label's size of 30.
		var text = Label("menu_play", true);
		text.fontSize = 30;
		EngineHost.RunFrame();
		Assert.Equal("PLAY", text.text);
		Assert.Same(loc.GetFont(30), text.font);
	}

	[Fact]
	public void EarlyLabelTranslatesOnceLoadedManualKeepsItsText()
	{
		// This label is created before the table loads, and it translates once the table loads,
		// with no further calls.
		var early = Label("menu_play");
		EngineHost.RunFrame();
		var loc = TSLocalization.Instance;
		EngineHost.RunUntil(() => loc.isInitialized);
		Assert.Equal("Play", early.text);
		Assert.Same(loc.GetFont(early.fontSize), early.font);
		var manual = Label("menu_play");
		manual.text = "x";
		// With automatic localization off, the text stays as set across a language switch, though
		// the font is still replaced.
		Set(manual.GetComponent<TSLabelLocalization>(), "localizeAutomatically", false);
		EngineHost.RunFrame();
		Load(loc, "nl-NL");
		Assert.Equal("Spelen", early.text);
		Assert.Equal("x", manual.text);
		Assert.Same(loc.GetFont(manual.fontSize), manual.font);
	}

	[Fact]
	public void FontsComeFromTheOSPerSize()
	{
		var loc = Loaded();
		string installed = Font.GetOSInstalledFontNames()[0];
		// A name that is not installed is skipped, so the second name is used.
		loc.CurrentLanguage.useDefaultStandard = new List<string> { "No Such Font", installed };
		var font = loc.GetFont(20);
		Assert.Equal(installed, font.name);
		// Fonts are cached per size: the same size returns the same object, and another size
		// returns a new one.
		Assert.Same(font, loc.GetFont(20));
		Assert.NotSame(font, loc.GetFont(30));
	}

	[Fact]
	public void FontsFollowPlatformElseLanguageFont()
	{
		var loc = Loaded();
		var own = new Font("Own");
		loc.CurrentLanguage.font = own;
		loc.CurrentLanguage.useDefaultAndroidFonts = new List<string> { "No Such Font" };
		// On Android the only listed name is missing, so the language's own font is used; on
		// iPhone the iOS list is read instead.
		Application.platform = RuntimePlatform.Android;
		Assert.Same(own, loc.GetFont(12));
		string installed = Font.GetOSInstalledFontNames()[0];
		loc.CurrentLanguage.useDefaultiOSFonts = new List<string> { installed };
		Application.platform = RuntimePlatform.IPhonePlayer;
		Assert.Equal(installed, loc.GetFont(14).name);
	}

	[Fact]
	public void LanguageListWrapsBothWays()
	{
		var loc = Loaded();
		// Two languages are listed, English at 0 and Nederlands at 1; next and previous wrap at
		// both ends, and -1 moves to 0.
		Assert.Equal(1, loc.GetLanguageIndex("Nederlands"));
		Assert.Equal(-1, loc.GetLanguageIndex("Klingon"));
		Assert.Equal("Nederlands", loc.GetNextLanguage(0));
		Assert.Equal("English", loc.GetNextLanguage(1));
		Assert.Equal("English", loc.GetNextLanguage(-1));
		Assert.Equal("English", loc.GetPreviousLanguage(1));
		Assert.Equal("Nederlands", loc.GetPreviousLanguage(0));
	}

	[Fact]
	public void RowGivesTheLanguageColumn()
	{
		var row = new DaltavikLocalizationRow { stringName = "menu_play", lengthRestriction = 5, nlnl = "Spelen" };
		// The nlnl column is used for nl-NL and cut to the restriction of 5.
		Assert.Equal("Spele", row.Get(new LanguageSetting { languageString = "nl-NL" }));
	}

	[Fact]
	public void RowFallsBackToItsName()
	{
		var row = new DaltavikLocalizationRow { stringName = "menu_play", lengthRestriction = 5, enus = "", nlnl = "Spelen" };
		// An unknown language string and fr-FR give the row name, or "" when asked, while the
		// empty enus column gives "" rather than the name.
		Assert.Equal("menu_play", row.Get(new LanguageSetting { languageString = "xx-XX" }));
		Assert.Equal("menu_play", row.Get(new LanguageSetting { languageString = "fr-FR" }));
		Assert.Equal("", row.Get(new LanguageSetting { languageString = "fr-FR" }, true));
		Assert.Equal("", row.Get(new LanguageSetting { languageString = "en-US" }));
	}

	[Fact]
	public void URResourcesLoadsThroughTRResources()
	{
		const string table = "Localization/enus", asset = "Localization/LocalizationSettings";
		var t = ResourceType.SHARED;
		// Each ResourceType value used here, including NONE, reaches the same table.
		Assert.Contains("common_buy_btn", ((TextAsset)URResources.Load(ResourceType.NONE, table)).text);
		Assert.Contains("menu_play", URResources.Load<TextAsset>(t, table).text);
		Assert.IsType<LocalizationSettings>(URResources.Load(ResourceType.IP_SPECIFIC, asset, typeof(LocalizationSettings)));
		var requests = new[] { URResources.LoadAsync(t, table), URResources.LoadAsync<TextAsset>(t, table), URResources.LoadAsync(t, asset, typeof(LocalizationSettings)) };
		// The async requests finish only as frames run.
		Assert.True(EngineHost.RunUntil(() => requests.All(r => r.isDone)));
		Assert.IsType<TextAsset>(requests[0].asset);
		Assert.IsType<TextAsset>(requests[1].asset);
		Assert.IsType<LocalizationSettings>(requests[2].asset);
	}

	[Fact]
	public void FailedLoadsKeepTheLanguage()
	{
		// An unknown stored identifier leaves the instance uninitialized even after five frames.
		SetStatic("currentLocalizationIdentifier", "xx-XX");
		var loc = TSLocalization.Instance;
		EngineHost.RunFrames(5);
		Assert.False(loc.isInitialized);
		Assert.True(Load(loc, "en-US"));
		// An empty identifier, an unknown identifier, a missing folder and null settings each
		// report false and keep the en-US table loaded before them.
		Assert.False(Load(loc, ""));
		Assert.False(Load(loc, "xx-XX"));
		loc.localizationFileName = "Missing/";
		Assert.False(Load(loc, "nl-NL"));
		var settings = loc.settings;
		loc.settings = null;
		Assert.False(Load(loc, "nl-NL"));
		loc.settings = settings;
		Assert.Equal("en-US", loc.CurrentLanguage.languageString);
		Assert.Equal("Buy", TSLocalization.GetTranslation("common_buy_btn"));
	}

	[Fact]
	public void RowsWithoutKeyOrTwiceAreSkipped()
	{
		var loc = Loaded();
		string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "LocalizationTest");
		Directory.CreateDirectory(dir);
		// The table has a row without a key, a row with an empty key, "Menu Play" and "menuplay".
		// The first two are skipped, and "menuplay" repeats the normalized "Menu Play", so the
		// earlier value "c" is kept.
		File.WriteAllText(Path.Combine(dir, "nlnl.json"), "{\"CONTENT\":[{\"value\":\"a\"},{\"translationKey\":\"\",\"value\":\"b\"},{\"translationKey\":\"Menu Play\",\"value\":\"c\"},{\"translationKey\":\"menuplay\",\"value\":\"d\"}]}");
		try
		{
			loc.localizationFileName = "LocalizationTest/";
			Assert.True(Load(loc, "nl-NL"));
			Assert.Equal("c", TSLocalization.GetTranslation("menu play"));
			// menu_play is not in this table, so the key comes back.
			Assert.Equal("menu_play", TSLocalization.GetTranslation("menu_play"));
		}
		finally { Directory.Delete(dir, true); }
	}
}
