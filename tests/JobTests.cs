/*
 * Plays the game from start to finish. The constructor clears saved preferences, launch starts the
 * game, run feeds typed commands one by one, answer scripts the replies to dialogs and videos, and
 * the checks read the scene, PlayerPrefs and the console text counted by printed. Any preference a
 * test sets between the constructor and launch acts as an earlier saved game. Console output goes
 * to one writer for each test instance and is never cleared, so counts keep adding up when a test
 * launches a second time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The jobs, played through the scene as the example builds it: typed commands in, the scene and
// the stand-ins' printed output read back.
public class JobTests {

    /// <summary>
    /// Collects everything written to the console from launch on. Only printed reads it.
    /// </summary>
    StringWriter output = new StringWriter ();
    Game game;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with no saved unlocks, sound
    /// settings or ad time.
    /// </summary>
    public JobTests () {
        PlayerPrefs.DeleteAll ();
    }

    /// <summary>
    /// The console is redirected and given empty input before the game starts, so nothing printed
    /// during loading is missed and no reply left over from another test is read.
    /// </summary>
    void launch () {
        Console.SetOut (output);
        answer ("");
        game = Game.start ();
    }

    void run (params string[] commands) {
        foreach (string command in commands) game.command (command);
    }

    /// <summary>What the player answers the next dialog or video with, a line each.</summary>
    static void answer (string lines) {
        // Replies are read line by line in the order the game asks. A test that expects two
        // prompts gives two lines.
        Console.SetIn (new StringReader (lines));
    }

    /// <summary>
    /// Counts matches by splitting: text found twice cuts the output into three pieces, so the
    /// result is 3 - 1 = 2. Output from the whole test counts, including an earlier launch.
    /// </summary>
    int printed (string text) {
        return output.ToString ().Split (text).Length - 1;
    }

    AudioSource sound (int index) {
        // Indexes the AudioSources on the manager's object in component order. The sound menu test
        // treats index 0 as music and indexes 1 to 7 as the other sounds.
        return game.manager.gameObject.GetComponents<AudioSource> () [index];
    }

    [Fact]
    public void loadingFillsTheBarThenShowsTheMainMenu () {
        launch ();
        Assert.Equal (1, printed ("loading bar 0.50"));
        Assert.Equal (1, printed ("loading bar 0.90"));
        Assert.NotNull (game.manager);
        Assert.StartsWith ("[main menu]", game.status ());
    }

    [Fact]
    public void launchStartsTheServicesAndShowsTheWazzappsAdOnce () {
        launch ();
        // Waiting 3 seconds passes the 1.5 s after which WazzappsAds reports an ad ready.
        run ("wait 3");
        Assert.Equal (1, printed ("[Unity Ads] initialized"));
        Assert.Equal (1, printed ("[analytics] session started"));
        Assert.Equal ("See also", game.manager.advText.text);
        Assert.NotNull (game.manager.advImg.sprite.texture);
        Assert.Equal (1, printed ("[Wazzapps] ad shown"));
        Assert.NotEqual ("", PlayerPrefs.GetString ("wazzad_showtime"));
        // Neither the back path nor any exception may have run during the launch.
        Assert.Equal (0, printed ("Back"));
        Assert.Equal (0, printed ("Exception"));
        Assert.StartsWith ("[main menu]", game.status ());
    }

    [Fact]
    public void startShowsTheCabinChoiceWithAnAdMobAd () {
        launch ();
        run ("StartGame");
        Assert.StartsWith ("[cabin choice]", game.status ());
        Assert.Equal (1, printed ("[AdMob]"));
    }

    [Fact]
    public void cabinTwoOpensOnlyForAVideoWatchedToTheEnd () {
        launch ();
        run ("StartGame");
        // The reply is read by the video that chooseTwo starts. Anything other than a video
        // watched to the end leaves the cabin locked.
        answer ("skipped\n");
        run ("chooseTwo");
        Assert.Equal (0, PlayerPrefs.GetInt ("choose2"));
        Assert.Equal ("choose2", game.picture (game.chooseMenu, "choose2"));
        answer ("watched\n");
        run ("chooseTwo");
        Assert.Equal (1, PlayerPrefs.GetInt ("choose2"));
        Assert.Equal ("openChoose2", game.picture (game.chooseMenu, "choose2"));
        Assert.StartsWith ("[cabin choice]", game.status ());
        // With the cabin unlocked, the same command now enters the cabin instead of offering the
        // video.
        run ("chooseTwo");
        Assert.Contains ("[cabin 2]", game.status ());
        Assert.Contains ("scenery 50 terrain 0 hints 2 ", game.status ());
        List<bool> results = new List<bool> ();
        answer ("watched\n");
        // OpenTrain.showAd reports through its callback, and the list keeps every call. Exactly
        // one call with true is expected for a watched video.
        OpenTrain.showAd (result => results.Add (result));
        Assert.Equal (new[] { true }, results);
    }

    [Fact]
    public void hintsShowOnlyTheFirstTime () {
        launch ();
        run ("StartGame", "chooseOne");
        Assert.True (game.cabin.activeSelf);
        Assert.Equal (2, Game.count (game.gameMenu, "tutor1"));
        // Prefs are not cleared between the two visits, so the hints seen on the first entry stay
        // hidden on the second.
        run ("Back", "StartGame", "chooseOne");
        Assert.Equal (0, Game.count (game.gameMenu, "tutor1"));
    }

    [Fact]
    public void bothLeversDriveToTopSpeedOneTurnsNoneCoasts () {
        launch ();
        run ("StartGame", "chooseOne", "leftCatClickDown", "rightCatClickDown", "wait 5");
        Assert.Equal (15, game.manager.speedCamera);
        Assert.True (game.manager.transform.position.z > 40);
        Assert.Equal (1, printed ("[sound] run"));
        // Scenery and terrain clones must have been spawned while driving.
        Assert.True (Game.count (game.gameScreen, "newObject(Clone)") > 55);
        Assert.True (Game.count (game.terrainGen, "terrain(Clone)") > 0);
        Assert.Contains ("speedometer 210 tacho 240", game.status ());
        run ("leftCatClickUp", "wait 1");
        // Releasing the left lever for 1 s turns by about -10°. eulerAngles reports this in 0–360,
        // so the check reads it as 350.
        Assert.InRange (game.manager.transform.rotation.eulerAngles.y, 349, 351);
        run ("rightCatClickUp", "wait 10");
        // With both levers up, 10 s of coasting must bring the speed fully to 0.
        Assert.Equal (0, game.manager.speedCamera);
        Assert.False (sound (7).isPlaying);
    }

    [Fact]
    public void keysDriveAsTheLevers () {
        launch ();
        run ("StartGame", "chooseOne", "hold w 2");
        float speed = game.manager.speedCamera;
        Assert.True (speed > 8);
        run ("hold s 0.5");
        Assert.True (game.manager.speedCamera < speed);
        run ("hold a 1");
        // Holding a for 1 s turns about +10°.
        Assert.InRange (game.manager.transform.rotation.eulerAngles.y, 9, 11);
        run ("hold d 1");
        // d undoes the turn. The range starts at 0 because a yaw just under zero would read near
        // 360.
        Assert.InRange (game.manager.transform.rotation.eulerAngles.y, 0, 1);
    }

    [Fact]
    public void cabinTwoAcceleratesTwiceAsFast () {
        float[] speeds = new float [2];
        PlayerPrefs.SetInt ("choose2", 1);
        launch ();
        foreach (string cabin in new[] { "chooseOne", "chooseTwo" }) {
            run ("StartGame", cabin, "leftCatClickDown", "rightCatClickDown", "wait 0.25");
            // The cabin number, less one, picks the slot: cabin 1 fills speeds[0] and cabin 2
            // fills speeds[1].
            speeds [game.manager.choose - 1] = game.manager.speedCamera;
            run ("Back");
        }
        // The speeds are compared to 3 decimal places after the same 0.25 s of full throttle.
        Assert.Equal (2 * speeds [0], speeds [1], 3);
    }

    [Fact]
    public void lockedEmergencyStopStopsAndOffersAVideoInTheSystemLanguage () {
        launch ();
        run ("StartGame", "chooseOne", "hold w 1");
        CultureInfo culture = CultureInfo.CurrentUICulture;
        // The UI culture is switched so the dialog is built in Russian. It is restored before any
        // assert, so a failed check cannot leave the culture changed for later tests.
        CultureInfo.CurrentUICulture = new CultureInfo ("ru-RU");
        // The first line answers the dialog's button and the second answers the video.
        answer ("Посмотреть\nwatched\n");
        run ("emergencyStopDown", "emergencyStopUp");
        CultureInfo.CurrentUICulture = culture;
        Assert.Equal (1, printed ("[dialog] Чтобы открыть"));
        Assert.Equal (1, PlayerPrefs.GetInt ("emergencystop1"));
        Assert.Equal ("cabin1StopUnlock", game.picture (game.cabin, "stop_button"));
        // Even while locked, pressing the stop must slow the train from the speed built up by 1 s
        // of w.
        Assert.True (game.manager.speedCamera < 5.5f);
    }

    [Fact]
    public void unlockedEmergencyStopBrakesHard () {
        PlayerPrefs.SetInt ("emergencystop1", 1);
        launch ();
        run ("StartGame", "chooseOne", "hold w 5", "emergencyStopDown", "wait 0.2");
        // Once unlocked, the stop brings the speed to 0 within 0.2 s.
        Assert.Equal (0, game.manager.speedCamera);
        Assert.Equal (1, printed ("[sound] brake"));
    }

    [Fact]
    public void hatchOpensWithBothLocksOpenAndFreezesThem () {
        launch ();
        run ("StartGame", "chooseOne", "cabinTopClick", "leftLockClick", "rightLockClick");
        // With both locks open, the first click on the top did nothing because it came before the
        // locks were opened.
        Assert.Contains ("locks 140/45 hatch -", game.status ());
        Assert.Equal (1, printed ("[sound] lock"));
        run ("cabinTopClick", "leftLockClick");
        // While the hatch is open, clicking the left lock leaves both locks as they were.
        Assert.Contains ("locks 140/45 hatch Cabin1TopOut", game.status ());
        Assert.Equal (1, printed ("[sound] open"));
        run ("wait 2", "cabinTopClick", "leftLockClick");
        // After the hatch closes, the left lock can be shut again.
        Assert.Contains ("locks 0/45 hatch Cabin1TopIn", game.status ());
    }

    [Fact]
    public void hornPausesTwoSecondsAndDiffersByCabin () {
        PlayerPrefs.SetInt ("choose2", 1);
        launch ();
        run ("StartGame", "chooseOne", "beepButton", "beepButton");
        // A second press right after the first plays no second beep.
        Assert.Equal (1, printed ("[sound] beep2"));
        run ("wait 2", "beepButton");
        Assert.Equal (2, printed ("[sound] beep2"));
        // Cabin 2 uses the other horn sound.
        run ("Back", "StartGame", "chooseTwo", "wait 2", "beepButton");
        Assert.Equal (1, printed ("[sound] beep1"));
    }

    [Fact]
    public void lightTogglesWithTheCabinPicture () {
        launch ();
        run ("StartGame", "chooseOne", "lightButton");
        Assert.Contains ("light on", game.status ());
        Assert.Equal ("cabin1LightOn", game.picture (game.cabin, "lighton"));
        Assert.Equal (1, printed ("[sound] light"));
        run ("wait 2", "lightButton");
        Assert.Contains ("light off", game.status ());
        Assert.Equal ("cabin1LightOff", game.picture (game.cabin, "lighton"));
    }

    [Fact]
    public void soundMenuMutesMusicAndSoundApartAndKeepsThem () {
        launch ();
        run ("SoundMenu", "EnableMusic");
        Assert.StartsWith ("[sound menu]", game.status ());
        // EnableMusic mutes only source 0 and leaves the sound sources alone.
        Assert.Equal (new[] { true, false }, new[] { sound (0).mute, sound (1).mute });
        run ("EnableMusic", "EnableSound", "SoundMenuClose");
        // A second EnableMusic unmutes the music, and EnableSound mutes all seven sound sources, 1
        // to 7.
        Assert.Equal (new[] { false, true }, new[] { sound (0).mute, Enumerable.Range (1, 7).All (i => sound (i).mute) });
        Assert.StartsWith ("[main menu]", game.status ());
        run ("EnableMusic");
        // Music is muted again before relaunching, so the new game must load both settings from
        // PlayerPrefs and mute all eight sources.
        launch ();
        Assert.True (Enumerable.Range (0, 8).All (i => sound (i).mute));
        Assert.Contains ("music soundOff sound soundOff", game.status ());
    }

    [Fact]
    public void backResetsTheRunThroughAnAdAndEscapeOnTheMenuQuits () {
        launch ();
        // The 2 s wait lets the first Wazzapps ad become ready. Escape is then pressed in the
        // middle of a run that has changed light, locks, speed and heading.
        run ("wait 2", "StartGame", "chooseOne", "lightButton", "leftLockClick", "hold w 3", "hold a 1", "escape");
        // Every gauge, toggle and counter must be back at its starting value.
        Assert.Equal ("[main menu] speed 0.00 z 0.0 yaw 0.0 | speedometer 0 tacho 0 | light off | locks 0/0 hatch - | stop stop_button | music soundOn sound soundOn | scenery 0 terrain 0 hints 0 | adv shown", game.status ());
        Assert.Equal (2, printed ("[AdMob]"));
        // Waiting 30 s covers the delay ShowAd sets before the next ad is ready, so the second
        // Back shows a second ad.
        run ("wait 30", "StartGame", "chooseOne", "Back");
        Assert.Equal (2, printed ("[Wazzapps] ad shown"));
        Assert.StartsWith ("[main menu]", game.status ());
        // Escape quits only from the main menu, and only the first escape here came from inside a
        // cabin.
        Assert.False (Application.quitCalled);
        run ("escape");
        Assert.True (Application.quitCalled);
    }

    [Fact]
    public void moreAndMetroOpenTheirPages () {
        launch ();
        run ("More", "Metro");
        // More opens the publisher's store search, and Metro runs the WazzappsAds button action.
        Assert.Equal (1, printed ("[open url] market://search?q=pub:CyteTix"));
        Assert.Equal (1, printed ("[open url] market://details?id=see.also"));
    }

    [Fact]
    public void backOnTheCabinChoiceReturnsToTheMainMenu () {
        launch ();
        // Escape on the cabin choice must return to the menu without throwing.
        run ("StartGame", "escape");
        Assert.StartsWith ("[main menu]", game.status ());
        Assert.Equal (0, printed ("Exception"));
    }

    [Fact]
    public void savedUnlocksLaunchCleanlyAndEachCabinShowsItsOwnStop () {
        PlayerPrefs.SetInt ("emergencystop2", 1);
        PlayerPrefs.SetInt ("choose2", 1);
        PlayerPrefs.SetInt ("disablemusic", 1);
        launch ();
        Assert.Equal (0, printed ("Exception"));
        Assert.Equal ("openChoose2", game.picture (game.chooseMenu, "choose2"));
        Assert.True (sound (0).mute);
        run ("StartGame", "chooseOne");
        // Unlocks are kept per cabin: only emergencystop2 is saved, so cabin 1 keeps the locked
        // stop picture.
        Assert.Equal ("stop_button", game.picture (game.cabin, "stop_button"));
        run ("Back", "StartGame", "chooseTwo");
        Assert.Equal ("cabin2StopUnlock", game.picture (game.cabin, "stop_button"));
    }
}
