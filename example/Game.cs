// The host's part, as the Unity player plays it: builds the loading scene and the main scene as the
// game's scenes hold them (objects named as the scripts look them up, blank placeholder sprites and
// silent clips named after their fields), runs the frames, presses the buttons a player names and
// reads the scene back.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Wazzapps;

/// <summary>
/// Drives the game from outside: start builds the scenes through SceneManager.builders and runs
/// frames until Manager exists, then command feeds one input per call and status reads the
/// resulting scene back as one line of text.
/// </summary>
public class Game {

    /// <summary>
    /// Set only as the last step of buildMain, so start treats a non-null value as a sign that the
    /// main scene is built.
    /// </summary>
    public Manager manager;
    public GameObject mainMenu, chooseMenu, gameMenu, soundMenu, gameScreen, terrainGen;
    Image loadingBar;
    /// <summary>
    /// One 100x100 texture shared by every placeholder sprite; only the sprite names tell them
    /// apart.
    /// </summary>
    static Texture2D blank = new Texture2D (100, 100);

    /// <summary>Plays the loading scene, printing its bar, until the main scene is up and started.</summary>
    public static Game start () {
        Game game = new Game ();
        // Registered before LoadScene, which looks the builder up by name and runs it straight
        // away; the main scene's builder runs later, when the scene manager loads "mainscene".
        SceneManager.builders ["loading"] = game.buildLoading;
        SceneManager.builders ["mainscene"] = game.buildMain;
        SceneManager.LoadScene ("loading");
        // Each pass runs one frame and prints the bar to two decimals (a fill of 0.3 prints as
        // 0.30); the loop ends after the frame in which scene loading ran buildMain.
        while (game.manager == null) {
            Engine.frame ();
            Console.WriteLine ("loading bar " + game.loadingBar.fillAmount.ToString ("0.00", CultureInfo.InvariantCulture));
        }
        // buildMain runs at the end of a frame, after Start and Update, so this extra frame gives
        // the new scene's scripts their Start and first Update before the first command.
        Engine.frame ();
        return game;
    }

    void buildLoading () {
        loadingBar = ui ("loadingBar", new GameObject ("Canvas", typeof (RectTransform)), typeof (Image)).GetComponent<Image> ();
        // A new Image starts full (fillAmount 1), so it is set to 0 to start the bar empty.
        loadingBar.fillAmount = 0;
        // The bar is assigned after AddComponent has already run SceneLoading's Awake, but before
        // the next frame calls its Start.
        new GameObject ("SceneLoading", typeof (SceneLoading)).GetComponent<SceneLoading> ().loadingBar = loadingBar;
    }

    void buildMain () {
        // This object stands for the train: it carries the sound sources and the scripts, the
        // terrain generator follows its transform, and status reads its position and yaw.
        GameObject train = new GameObject ("Main Camera");
        // Order matters: GetComponent<AudioSource> returns the first source, so "music" must come
        // first for the Play at the end of buildMain.
        foreach (string sound in new[] { "music", "beep1", "beep2", "brake", "light", "lock", "open", "run" }) {
            AudioSource source = train.AddComponent<AudioSource> ();
            // Only the music and the running sound loop; the other sources count as playing just
            // for their clip length.
            source.loop = sound == "music" || sound == "run";
            // 44100 samples at 44100 Hz gives each clip a length of one second.
            source.clip = AudioClip.Create (sound, 44100, 1, 44100, false);
        }
        // Added ahead of Manager, so both already sit on the object when Manager's Awake runs.
        train.AddComponent<Tutorial> ();
        train.AddComponent<Admob> ();
        Manager m = train.AddComponent<Manager> ();
        // Each public Sprite field of Manager gets a blank sprite named after the field, so
        // picture reports which field's sprite an Image shows; this happens after Manager's Awake
        // but before its Start.
        foreach (FieldInfo field in typeof (Manager).GetFields ().Where (f => f.FieldType == typeof (Sprite)))
            field.SetValue (m, sprite (field.Name));
        // Three sprites named object0, object1 and object2.
        for (int i = 0; i < 3; i++)
            m.objects.Add (sprite ("object" + i));
        // Status counts objects named "newObject(Clone)" under gameScreen, which is the name
        // Instantiate gives to copies of this template.
        m.newObject = new GameObject ("newObject", typeof (SpriteRenderer));
        new GameObject ("OpenTrain", typeof (OpenTrain));
        m.wazzapsAds = new GameObject ("WazzappsAds", typeof (WazzappsAds)).GetComponent<WazzappsAds> ();
        m.googleAnalytics = new GameObject ("GoogleAnalytics", typeof (GoogleAnalyticsV3)).GetComponent<GoogleAnalyticsV3> ();

        GameObject canvas = new GameObject ("Canvas", typeof (RectTransform));
        m.gameMenu = gameMenu = ui ("gameMenu", canvas);
        // Builds cabin1 and cabin2, both hidden and with the same controls, so the cabin property
        // can find them as "cabin" plus manager.choose.
        for (int c = 1; c <= 2; c++) {
            GameObject cabin = ui ("cabin" + c, gameMenu);
            cabin.SetActive (false);
            foreach (string control in new[] { "leftlock", "rightlock", "beep", "leftcat", "rightcat", "speed_arrow", "taho_arrow" })
                ui (control, cabin);
            image ("stop_button", cabin);
            // Each cabin's light starts with its own light-off sprite, so cabin 2 gets
            // cabin2LightOff.
            image ("lighton", cabin).sprite = c == 1 ? m.cabin1LightOff : m.cabin2LightOff;
            // The last clip played on this Animation is what status reports as the hatch.
            ui ("cabin_top", cabin, typeof (Animation));
        }
        m.chooseMenu = chooseMenu = ui ("chooseMenu", canvas);
        image ("choose1", chooseMenu);
        image ("choose2", chooseMenu);
        m.mainMenu = mainMenu = ui ("mainMenu", canvas);
        // Hidden at start; status reports it as shown or hidden.
        GameObject adv = ui ("adv", mainMenu);
        adv.SetActive (false);
        m.advText = ui ("advText", adv, typeof (Text)).GetComponent<Text> ();
        m.advImg = image ("advImg", adv);
        m.soundMenu = soundMenu = ui ("soundMenu", canvas);
        soundMenu.SetActive (false);
        image ("music_state", soundMenu);
        image ("sound_state", soundMenu);

        // A root of its own, outside the Canvas.
        m.gameScreen = gameScreen = new GameObject ("gameScreen");
        new GameObject ("Light").transform.parent = gameScreen.transform;
        // Found back by name and turned off, so the light starts off as status reads it.
        SFun.getChildGameObject (gameScreen, "Light").SetActive (false);
        GameObject ground = new GameObject ("ground", typeof (SpriteRenderer));
        ground.transform.parent = gameScreen.transform;
        ground.transform.position = new Vector3 (0, -1, 0);
        // Laid flat one unit below the origin by a 90 degree turn about x.
        ground.transform.rotation = Quaternion.Euler (90, 0, 0);
        ground.GetComponent<SpriteRenderer> ().sprite = sprite ("ground");
        ground.AddComponent<RepeatImage> ();

        m.terrainGen = terrainGen = new GameObject ("terrainGen");
        TerrainGenerator generator = terrainGen.AddComponent<TerrainGenerator> ();
        // The template is an inactive child of terrainGen and keeps its own name, so only the
        // copies, named "terrain(Clone)", are counted by status.
        generator.piece = new GameObject ("terrain");
        generator.piece.transform.parent = terrainGen.transform;
        generator.piece.SetActive (false);
        generator.train = train.transform;

        // Starts the first source, which is the looping music.
        train.GetComponent<AudioSource> ().Play ();
        // Last step, because start stops looping as soon as this is set.
        manager = m;
    }

    /// <summary>
    /// Full 100x100 rect with a centred pivot; the name is the only thing that differs between
    /// sprites.
    /// </summary>
    static Sprite sprite (string name) {
        Sprite s = Sprite.Create (blank, new Rect (0, 0, 100, 100), new Vector2 (0.5f, 0.5f));
        s.name = name;
        return s;
    }

    /// <summary>
    /// RectTransform is appended to the requested components so the object gets one as its
    /// transform; setting the parent moves it out of the scene roots and into the parent's
    /// children.
    /// </summary>
    static GameObject ui (string name, GameObject parent, params Type[] components) {
        GameObject o = new GameObject (name, components.Append (typeof (RectTransform)).ToArray ());
        o.transform.parent = parent.transform;
        return o;
    }

    static Image image (string name, GameObject parent) {
        Image i = ui (name, parent, typeof (Image)).GetComponent<Image> ();
        i.sprite = sprite (name);
        return i;
    }

    /// <summary>
    /// Seconds become frames at 60 per second, rounded: "1.5" runs 90 frames, "0.01" rounds 0.6 up
    /// to 1, and "0" or a negative number runs none. Parsing uses the invariant culture, so the
    /// decimal mark is a dot, and text that is not a number throws FormatException.
    /// </summary>
    static void frames (string seconds) {
        for (int i = (int)Math.Round (double.Parse (seconds, CultureInfo.InvariantCulture) * 60); i > 0; i--)
            Engine.frame ();
    }

    /// <summary>
    /// A Manager public method's name presses that button, then one frame runs; "hold KEY SECONDS"
    /// holds a key, "escape" presses escape once, "wait SECONDS" runs frames.
    /// </summary>
    public void command (string line) {
        // Runs of spaces are dropped, so " wait  2" splits into two words and an empty line does
        // nothing.
        string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        // Case-sensitive lookup of a public parameterless Manager method; the words hold, escape
        // and wait are tested first and win over a method of the same name.
        MethodInfo button = typeof (Manager).GetMethod (words [0], Type.EmptyTypes);
        // After the release one more frame runs, because Input.up is cleared at the end of each
        // frame and this is the frame in which scripts see the release.
        if (words [0] == "hold" && words.Length == 3) {
            Input.hold (words [1]);
            frames (words [2]);
            Input.release (words [1]);
            Engine.frame ();
        } else if (words [0] == "escape") {
            Input.hold ("escape");
            Engine.frame ();
            Input.release ("escape");
            Engine.frame ();
        } else if (words [0] == "wait" && words.Length == 2) {
            frames (words [1]);
        } else if (button != null && button.DeclaringType == typeof (Manager)) {
            // Engine.run prints an exception thrown by the button, unwrapped from
            // TargetInvocationException, and the frame after it still runs.
            Engine.run (() => button.Invoke (manager, null));
            Engine.frame ();
        } else {
            Console.WriteLine ("unknown command: " + line);
        }
    }

    /// <summary>
    /// The cabin in use, found by name from manager.choose; choose 2 gives "cabin2".
    /// </summary>
    public GameObject cabin { get { return SFun.getChildGameObject (gameMenu, "cabin" + manager.choose); } }

    public GameObject control (string name) {
        return SFun.getChildGameObject (cabin, name);
    }

    /// <summary>
    /// Names the sprite on that child's Image; because placeholder sprites carry their field's or
    /// object's name, this tells which picture is shown.
    /// </summary>
    public string picture (GameObject parent, string name) {
        return SFun.getChildGameObject (parent, name).GetComponent<Image> ().sprite.name;
    }

    /// <summary>
    /// Counts the parent and all its descendants, inactive ones too, whose name matches exactly.
    /// </summary>
    public static int count (GameObject parent, string name) {
        return parent.transform.GetComponentsInChildren<Transform> (true).Count (t => t.gameObject.name == name);
    }

    /// <summary>One line read off the scene.</summary>
    public string status () {
        // The train is the object carrying Manager, "Main Camera".
        Transform train = manager.transform;
        // The label prefers the sound menu, then the main menu, then the cabin choice, and
        // otherwise gives "cabin N". Angles come from eulerAngles in 0..360, so a yaw of -10
        // degrees shows as 350.0.
        return string.Format (CultureInfo.InvariantCulture,
            "[{0}] speed {1:0.00} z {2:0.0} yaw {3:0.0} | speedometer {4:0} tacho {5:0} | light {6} | locks {7:0}/{8:0} hatch {9} | stop {10} | music {11} sound {12} | scenery {13} terrain {14} hints {15} | adv {16}",
            soundMenu.activeSelf ? "sound menu" : mainMenu.activeSelf ? "main menu" : chooseMenu.activeSelf ? "cabin choice" : "cabin " + manager.choose,
            manager.speedCamera, train.position.z, train.rotation.eulerAngles.y,
            control ("speed_arrow").transform.rotation.eulerAngles.z, control ("taho_arrow").transform.rotation.eulerAngles.z,
            SFun.getChildGameObject (gameScreen, "Light").activeSelf ? "on" : "off",
            control ("leftlock").transform.rotation.eulerAngles.z, control ("rightlock").transform.rotation.eulerAngles.z,
            control ("cabin_top").GetComponent<Animation> ().lastPlayed ?? "-", picture (cabin, "stop_button"),
            picture (soundMenu, "music_state"), picture (soundMenu, "sound_state"),
            count (gameScreen, "newObject(Clone)"), count (terrainGen, "terrain(Clone)"), count (gameMenu, "tutor1"),
            SFun.getChildGameObject (mainMenu, "adv").activeSelf ? "shown" : "hidden");
    }
}
