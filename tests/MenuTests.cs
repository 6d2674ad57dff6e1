using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu and its configuration box: the chooser, the game types and their stored
/// preference, the tracer list and the audio mode. Offline: the test-client login that
/// GUIMainConfig.Start runs opens the box, finds no server, makes the player computer-controlled
/// (qualified up to TOI-Cycle V0.1, muted) and fades the box back in.
/// </summary>
public class MenuTests
{
    static GUIMainConfig Menu { get { return GUIMainConfig.Instance; } }
    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }

    static void BootToMenu(string prefsFile = null)
    {
        Harness.Boot(prefsFile: prefsFile);
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found") && Menu.AllAnimationsDone, 15f), GUIHost.Screen());
    }

    /// <summary>Clicks a chooser page and waits for it: the page changes only after the box faded out.</summary>
    static void OpenPage(string toggle, string pageText)
    {
        Harness.Click(toggle);
        Assert.False(Harness.Screen(pageText), "the page switched before the fade");
        Assert.True(Harness.RunUntil(() => Harness.Screen(pageText), 2f), GUIHost.Screen());
    }

    [Fact]
    public void TheLoginOpensTheBoxWithItsPagesAndADisabledButtonIgnoresClicks()
    {
        BootToMenu();
        Assert.True(Harness.Screen("toggle [x] \"[M]ultiplayer\""), GUIHost.Screen());
        Assert.True(Harness.Screen("Game Configuration") && Harness.Screen("Individualization"), GUIHost.Screen());
        Assert.False(Harness.Screen("[C]onfigure"), GUIHost.Screen());

        // offline multiplayer: [P]lay is drawn disabled and a click starts nothing
        Assert.True(Harness.Screen("(disabled) button \"[P]lay\""), GUIHost.Screen());
        Harness.Click("[P]lay");
        Engine.Frames(10);
        Assert.False(GameManager.Instance.CurrentGameGroup.IsLoading);
        Assert.Equal("AStartup", Application.loadedLevelName);

        OpenPage("System Settings", "Screen Resolution");
        Assert.False(Harness.Screen("Individualization"), GUIHost.Screen());
        OpenPage("Game Configuration", "Individualization");
        Assert.True(Harness.Screen("textfield \"Tux\""), GUIHost.Screen());
    }

    [Fact]
    public void GameTypeTeamsAndNameAreStoredAndReloadedUntilCtrlXDeletesThePreferences()
    {
        string prefs = Path.Combine(Path.GetTempPath(), "game-menu-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        BootToMenu(prefs);
        Harness.Click("P[r]actice");
        Assert.True(Harness.Screen("Configuration for Practice Session"), GUIHost.Screen());
        Assert.Equal((int)GUIMainConfig.GameType.Practice, PlayerPrefs.GetInt("SelectedGameType", -1));
        // sliders of the Game page: wall colour r, g, b, then team count and size (difficulty, proactivity)
        GUIHost.Slide(1, 0.5f);
        GUIHost.Slide(3, 1f);
        GUIHost.Slide(4, 1f);
        GUIHost.Type(Self.PlayerName, "Neo");
        Engine.Frames(2);
        Assert.True(Harness.Screen("You'll be playing alone!"), GUIHost.Screen());
        Color wall = Self.WallColor;

        // the next run of the program: a fresh engine on the same preferences file; Start of a
        // new process loads them (the test-client login then forces Multiplayer again)
        BootToMenu(prefs);
        Menu.LoadPreferences();
        Engine.Frames(2);
        Assert.True(Harness.Screen("toggle [x] \"P[r]actice\""), GUIHost.Screen());
        Assert.Equal(wall, Self.WallColor);
        Assert.Equal("Neo", Self.PlayerName);
        Assert.Equal(1, GameManager.Instance.TeamCount);
        Assert.Equal(1, GameManager.Instance.TeamSize);
        Assert.True(Harness.Screen("You'll be playing alone!"), GUIHost.Screen());

        // ctrl+x deletes the preferences, and the menu stores no game type for the rest of the session
        Harness.Key("ctrl+x");
        Assert.Equal(-1, PlayerPrefs.GetInt("SelectedGameType", -1));
        Harness.Click("[S]ingle-Player");
        Assert.True(Harness.Screen("Single-Player Game"), GUIHost.Screen());
        Assert.Equal(-1, PlayerPrefs.GetInt("SelectedGameType", -1));
        File.Delete(prefs);
    }

    [Fact]
    public void SelectTracersListsTheQualifiedCyclesAndRefusesOthers()
    {
        BootToMenu();
        Assert.Equal(PlayerData.VehicleType.TRaceONCycleV08, Self.MaxQualifiedVehicleType);
        // offline multiplayer has no tracer page: the disabled toggle ignores the click
        Assert.True(Harness.Screen("(disabled) toggle [ ] \"Select Tracers\""), GUIHost.Screen());
        Harness.Click("Select Tracers");
        Assert.False(Harness.RunUntil(() => Harness.Screen("Your Tracer"), 1f));

        Harness.Click("P[r]actice");
        OpenPage("Select Tracers", "Your Tracer");
        Assert.True(Harness.Screen("toggle [x] \"TOI-Cycle V0.1\""), GUIHost.Screen());
        Assert.True(Harness.Screen("\"The AirTurn Cycle\""), GUIHost.Screen());
        Assert.False(Harness.Screen("TOI-Cycle V0.88") || Harness.Screen("Airborne"), GUIHost.Screen());

        Harness.Click("The AirTurn Cycle");
        Assert.Equal(PlayerData.VehicleType.AirTurnCycle, Self.CurrentVehicleType);
        Assert.True(Menu.PlayerModels[(int)PlayerData.VehicleType.AirTurnCycle].gameObject.active);
        Assert.False(Menu.PlayerModels[(int)PlayerData.VehicleType.TRaceONCycleV08].gameObject.active);
        Assert.True(Harness.Screen("toggle [x] \"The AirTurn Cycle\""), GUIHost.Screen());

        // a cycle above the qualification is not offered: clicking its name changes nothing
        Harness.Click("TOI-Cycle V0.88");
        Assert.Equal(PlayerData.VehicleType.AirTurnCycle, Self.CurrentVehicleType);
    }

    [Fact]
    public void AudioModeChangeReachesSoundManager()
    {
        BootToMenu();
        SoundManager sound = SoundManager.Instance;
        Assert.Equal(SoundManager.AudioMode.Mute, sound.CurrentAudioMode);
        OpenPage("System Settings", "Mute (Total Silence)");
        Assert.True(Harness.Screen("toggle [x] \"Mute (Total Silence)\"") && Harness.Screen("JC says: WHAT?"), GUIHost.Screen());
        Assert.False(sound.lobbyLoop.isPlaying);

        Harness.Click("Music & Effects");
        Assert.Equal(SoundManager.AudioMode.AllSound, sound.CurrentAudioMode);
        Assert.True(Harness.Screen("JC says: Good choice!!!"), GUIHost.Screen());
        Assert.True(Harness.RunUntil(() => sound.lobbyLoop.isPlaying, 1f), "no lobby music");
        Assert.True(Menu.soundBump.isPlaying, "no bump effect");

        Harness.Click("No Music - but Effects");
        Assert.Equal(SoundManager.AudioMode.OnlyEffects, sound.CurrentAudioMode);
        Assert.True(Harness.Screen("JC says: Are you sure?"), GUIHost.Screen());
        Assert.True(Harness.RunUntil(() => !sound.lobbyLoop.isPlaying, 1f), "the music plays on");
        Assert.True(Menu.soundBump.isPlaying, "effects are off");

        Harness.Click("Mute (Total Silence)");
        Assert.Equal(SoundManager.AudioMode.Mute, sound.CurrentAudioMode);
        // muted, the page switch plays no fade sound
        OpenPage("Game Configuration", "Individualization");
        Engine.Frames(15);
        Assert.False(Menu.soundFadeOut.isPlaying || Menu.soundFadeIn.isPlaying, "an effect plays while muted");
    }

    [Fact]
    public void TextWithANumberClicksTheNthControlWithThatText()
    {
        BootToMenu();
        OpenPage("System Settings", "Fancy Image Effects");
        bool autoAdaptionOff = QualityManager.Instance.DisableAutoAdaption;
        Assert.True(QualityManager.Instance.DisableAllImageEffects);
        Harness.Click("On#2");
        Assert.False(QualityManager.Instance.DisableAllImageEffects);
        Assert.Equal(autoAdaptionOff, QualityManager.Instance.DisableAutoAdaption);
    }

    [Fact]
    public void DraggingTheMouseTurnsTheModelViewer()
    {
        BootToMenu();
        Transform viewer = GameObject.Find("ModelViewer").transform;
        float yaw = viewer.eulerAngles.y;
        Program.Execute("drag 400 300 100 0");
        Assert.Equal(yaw + 10f, viewer.eulerAngles.y, 2);   // 0.1 degrees a pixel
    }
}
