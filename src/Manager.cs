/*
 * Runs a train-driving game on one object: the menus, the choice of cabin, lever and keyboard
 * control of speed and heading, the cabin props, sounds, analytics and several ad flows. Start
 * hooks the ad events, caches the audio sources and restores saved unlocks and mute settings.
 * chooseStart then caches the chosen cabin's controls, which the click handlers and rotateArrows
 * rely on. Update turns the lever flags into acceleration, coasting and turning each frame, and
 * starts a coroutine chain that spawns objects ahead while the train moves. Reset and continueBack
 * return everything to the start, and PlayerPrefs keys keep unlocks, mute flags and the last
 * startup-ad time across sessions.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using Wazzapps;

public class Manager : MonoBehaviour {

    public WazzappsAds      wazzapsAds;
    public GoogleAnalyticsV3    googleAnalytics;

    public GameObject       mainMenu;
    public GameObject       gameScreen;
    public GameObject       gameMenu;
    public GameObject       tutorialMenu;
    public GameObject       chooseMenu;
    public GameObject       soundMenu;
    public GameObject       terrainGen;
    public GameObject       newObject;

    /// <summary>
    /// Sprites picked at random for each spawned object; addObjects indexes into this list.
    /// </summary>
    public List<Sprite>     objects = new List<Sprite>();

    /// <summary>
    /// Current forward speed in units per second. Update raises it toward speedLevel and lowers it
    /// to 0, and rotateArrows turns the gauges from it.
    /// </summary>
    public float            speedCamera;
    /// <summary>
    /// Per-frame change applied to speedCamera. Update recomputes it while driving or coasting,
    /// emergencyStopDown sets it to 2 for braking, and it returns to 1 once the train stops or
    /// Reset runs.
    /// </summary>
    public float            speedConst = 1;

    bool            startGame = true;
    /// <summary>
    /// Selected cabin, 1 or 2. It picks the sprites, the acceleration rates, the horn sound and the
    /// PlayerPrefs key for the emergency-stop unlock.
    /// </summary>
    public int      choose = 1;
    /// <summary>
    /// Every object spawned by addObjects, kept so that Reset can destroy them all.
    /// </summary>
    List<GameObject> allBlocks = new List<GameObject>();
    /// <summary>
    /// Cooldown flag for the horn. beepButton clears it and BeepWait sets it again two seconds
    /// later.
    /// </summary>
    bool    startBeep = true;

    Vector3 camStartPosition;
    Quaternion camStartRotation;
    Vector3 targetCam;

    /// <summary>
    /// Top speed. At 15 the tacho arrow sits at -120 degrees and the speed arrow at -150.
    /// </summary>
    int     speedLevel = 15;
    /// <summary>
    /// Counter behind showAd's every-other-time rule; continueBack also increments it.
    /// </summary>
    int     countGames = 0;

    AudioSource runS;
    AudioSource openS;
    AudioSource lockS;
    AudioSource beep1S;
    AudioSource beep2S;
    AudioSource brakeS;
    AudioSource backS;
    AudioSource lightS;

    bool    stopMotion = false;

    public Sprite   cabin1LightOn;
    public Sprite   cabin1LightOff;
    public Sprite   cabin2LightOn;
    public Sprite   cabin2LightOff;
    public Sprite   cabin1StopUnlock;
    public Sprite   cabin2StopUnlock;
    public Sprite   openChoose2;

    public Sprite   soundOn;
    public Sprite   soundOff;

    GameObject      cabinLeftLock;
    GameObject      cabinRightLock;
    GameObject      cabinBeep;
    GameObject      cabinLight;
    GameObject      cabinLeftCat;
    GameObject      cabinRightCat;
    GameObject      cabinStop;
    GameObject      cabinTop;

    Sprite          cabinLightOn;
    Sprite          cabinLightOff;

    GameObject      speedArrow;
    GameObject      tahoArrow;

    /// <summary>
    /// Static, and set once the promo button has loaded; continueBack checks it before showing the
    /// "adv" element.
    /// </summary>
    public static bool buttonLoaded = false;
    public  Text            advText;
    public  Image           advImg;

    /// <summary>
    /// Lock and hatch state. The locks can only be toggled while the hatch is closed, and the hatch
    /// only moves while both locks are open.
    /// </summary>
    bool    rightLockOpen;
    bool    leftLockOpen;
    bool    openedCabin;
    /// <summary>
    /// Held-lever flags set by UI pointer events and by the keyboard. Both held means drive, and
    /// one alone means turn.
    /// </summary>
    bool    leftLever;
    bool    rightLever;
    /// <summary>
    /// True while the emergency stop is held down; it forces both levers off every frame.
    /// </summary>
    bool    stopBrake;

    /// <summary>
    /// Handle to the latest startup-ad coroutine. WazzStartAd replaces it on every retry, so
    /// StopCoroutine on this field stops the one still pending.
    /// </summary>
    public IEnumerator  WazzStartAdCor;

    void Start () {

        // AdClosed also fires for the startup ad; the handler ignores it while the main menu is
        // visible.
        Wazzapps.WazzappsAds.AdClosed += WazzappsAds_AdClosed;
        Wazzapps.WazzappsAds.ButtonLoaded += WazzappsAds_ButtonLoaded;

        Wazzapps.WazzappsAds.LoadButton();

        // The first check comes after one second. WazzStartAd then retries every half second until
        // an ad is ready or a menu action stops it.
        WazzStartAdCor = WazzStartAd (1);
        StartCoroutine (WazzStartAdCor);

        googleAnalytics.StartSession();
        // Captured once so Reset can always return the train and camera to this point and heading.
        camStartPosition = this.gameObject.transform.position;
        camStartRotation = this.gameObject.transform.rotation;

        AudioSource[] allSources = this.gameObject.GetComponents<AudioSource> ();

        // Sources are taken by their position in the component list. The GameObject needs at least
        // eight AudioSources in exactly this order: the music first, then the seven effects.
        backS = allSources [0];
        beep1S = allSources [1];
        beep2S = allSources [2];
        brakeS = allSources [3];
        lightS = allSources [4];
        lockS = allSources [5];
        openS = allSources [6];
        runS = allSources [7];

        // cabinStop is still null here, so this call returns at once; it does real work only after
        // chooseStart.
        openEmergencyStop ();
        openChoose ();
        checkSound ();
        }

    void WazzappsAds_ButtonLoaded ()
    {
        advText.text = WazzappsAds.SeeAlsoButton.Text;
        Texture2D texture = WazzappsAds.SeeAlsoButton.Texture;

        // The sprite covers the whole texture and has a centred pivot.
        Sprite buttonSprite = Sprite.Create (texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        advImg.sprite = buttonSprite;

        // Lets continueBack reveal the promo button on later returns to the main menu.
        buttonLoaded = true;
    }

    void WazzappsAds_AdClosed ()
    {
        // Only a return from gameplay goes on to the teardown, because the startup ad closes while
        // the main menu is still shown.
        if (!mainMenu.activeSelf)
            continueBack ();
    }

    public void emergencyStopDown () {
        // The unlock is stored per cabin under "emergencystop1" or "emergencystop2". A missing key
        // reads as 0 and so counts as locked.
        if (PlayerPrefs.GetInt ("emergencystop"+choose) == 0) {
            // Driving is halted before the dialog so the train does not keep running behind it.
            stopTainMotion ();
            // Only OK runs WatchVideo; Cancel has no action.
            System.Action actionOk = new System.Action (WatchVideo);
            if (Application.systemLanguage.ToString().Equals("Russian")) {
                PlatformDialog.SetButtonLabel ("Посмотреть", "Отмена");
                PlatformDialog.Show ("Чтобы открыть кнопку экстренной остановки необходимо посмотреть видео.", PlatformDialog.Type.OKCancel, actionOk, null);
            } else {
                PlatformDialog.SetButtonLabel ("Show", "Cancel");
                PlatformDialog.Show ("To open the emergency stop button is necessary to watch the video.", PlatformDialog.Type.OKCancel, actionOk, null);
            }
        } else {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Emergency stop"));
            // Holding the button keeps stopBrake set. Update then zeroes the levers, and because
            // speedConst is not recomputed while braking, speed drops by 2 per frame. For example,
            // from 15 the train stops in 8 frames.
            stopBrake = true;
            speedConst = 2;
            if (!brakeS.isPlaying)
                brakeS.Play ();
        }
    }

    public void emergencyStopUp () {
        stopBrake = false;
    }

    void WatchVideo () {
        // The callback reads choose when the video result arrives, so the unlock goes to the cabin
        // selected at that moment.
        OpenTrain.showAd ( (bool result) =>
        {
            if(result)
            {
                PlayerPrefs.SetInt ("emergencystop"+choose, 1);
                openEmergencyStop ();
            }
        });
    }

    /// <summary>
    /// Only swaps the sprite of the chosen cabin's button, to that cabin's own unlock. The unlocked
    /// behaviour comes from the PlayerPrefs check in emergencyStopDown.
    /// </summary>
    void openEmergencyStop () {
        // There is nothing to update until chooseStart has cached the cabin's stop button.
        if (cabinStop == null)
            return;
        if (choose == 1 && PlayerPrefs.GetInt ("emergencystop1") == 1) {
            cabinStop.GetComponent<Image> ().sprite = cabin1StopUnlock;
        }
        if (choose == 2 && PlayerPrefs.GetInt ("emergencystop2") == 1) {
            cabinStop.GetComponent<Image> ().sprite = cabin2StopUnlock;
        }
    }

    public void openChoose () {
        if (PlayerPrefs.GetInt ("choose2") == 1) {
            // Only the button's look changes here; chooseTwo reads the unlock itself from
            // "choose2".
            SFun.getChildGameObject (chooseMenu, "choose2").GetComponent<Image> ().sprite = openChoose2;
        }
    }

    public void chooseOne () {
        chooseStart (1);
    }

    public void chooseTwo () {
        // A finished video only unlocks the cabin; the player has to tap again to start it.
        if (PlayerPrefs.GetInt ("choose2") == 0) {
            WatchVideoChoose ();
        } else {
            chooseStart (2);
        }
    }

    #region reward video ad

    void WatchVideoChoose () {
        OpenTrain.showAd ( (bool result) =>
        {
            if(result)
            {
                PlayerPrefs.SetInt ("choose2", 1);
                openChoose ();
            }
        });
    }

    #endregion

    void chooseStart (int ch) {
        // Counts toward the every-other ad before the cabin is set up.
        showAd ();
        choose = ch;
        chooseMenu.SetActive (false);
        this.GetComponent<Tutorial>().closeAllTutor ();

        // Both cabins are hidden and then only the chosen one is shown, so only the chosen cabin
        // is visible afterwards.
        SFun.getChildGameObject (gameMenu, "cabin1").SetActive (false);
        SFun.getChildGameObject (gameMenu, "cabin2").SetActive (false);
        SFun.getChildGameObject (gameMenu, "cabin"+ch).SetActive (true);

        // Both lever hints are shown for as long as "tutor1" reads 0.
        if (PlayerPrefs.GetInt ("tutor1") == 0) {
            this.GetComponent<Tutorial> ().showTutor (1, this.GetComponent<Tutorial> ().tutorText[0], "cabin"+ch, "leftcat", Screen.width);
            this.GetComponent<Tutorial> ().showTutor (1, this.GetComponent<Tutorial> ().tutorText[0], "cabin"+ch, "rightcat", Screen.width);
        }

        // Each control is looked up by name inside the chosen cabin, and the first match wins. The
        // click handlers, rotateArrows and continueBack use these cached references.
        cabinLeftLock = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "leftlock");
        cabinRightLock = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "rightlock");
        cabinBeep= SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "beep");
        cabinLeftCat = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "leftcat");
        cabinRightCat = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "rightcat");
        cabinStop = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "stop_button");
        speedArrow = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "speed_arrow");
        tahoArrow = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "taho_arrow");
        cabinLight = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "lighton");
        cabinTop = SFun.getChildGameObject (SFun.getChildGameObject (gameMenu, "cabin"+ch), "cabin_top");

        if (ch == 1) {
            cabinLightOn = cabin1LightOn;
            cabinLightOff = cabin1LightOff;
        } else if (ch == 2) {
            cabinLightOn = cabin2LightOn;
            cabinLightOff = cabin2LightOff;
        }

        // Reset clears the objects from any earlier run and puts the train back at its start
        // before the new scene is filled.
        Reset ();
        // This must come after the caching above, since it needs cabinStop.
        openEmergencyStop ();

        // Fifty scattered objects form the starting scenery.
        for (int i = 0; i < 50; i++) {
            addObjects (true);
        }
    }

    void addObjects (bool start) {
        // Positions are built from the world forward axis, not from the train's heading, one unit
        // ahead and one unit up.
        Vector3 position = transform.position + Vector3.forward;
        position.y = position.y + 1;
        if (start) {
            int randomPositionX = UnityEngine.Random.Range (-100, 100);
            int randomPositionZ = UnityEngine.Random.Range (-20, 20);
            position.x = position.x + randomPositionX;
            // The z spread grows with the number of objects already spawned. With 10 blocks, the
            // offset is a random multiple of 10 between -200 and 190.
            position.z = position.z + randomPositionZ * allBlocks.Count;
        } else {
            int randomPositionX = UnityEngine.Random.Range (-5, 5);
            position.x = position.x + randomPositionX;
            // Objects spawned while driving appear 80 units ahead along world z, within 5 units to
            // either side.
            position.z = position.z + 80;
        }
        int randomObject = UnityEngine.Random.Range (0, objects.Count);
        if (randomObject >= objects.Count) {
            randomObject = objects.Count - 1;
        }
        GameObject addObj = Instantiate (newObject, position, Quaternion.identity);
        // Parented under gameScreen with unit local scale, so they inherit its transform.
        addObj.transform.parent = gameScreen.transform;
        addObj.transform.localScale = new Vector3 (1, 1, 1);
        addObj.GetComponent<SpriteRenderer> ().sprite = objects [randomObject];
        allBlocks.Add (addObj);
    }

    /// <summary>
    /// Spawns one object after the delay, then schedules itself again only while both levers are
    /// held, so the chain ends as soon as driving stops.
    /// </summary>
    IEnumerator addBlockWait (float waitTime) {
        Debug.Log ("addBlock wait");
        yield return new WaitForSeconds(waitTime);
        addObjects (false);
        if (leftLever && rightLever) {
            float time;
            // Faster travel spawns twice as often: every 0.5 s above speed 10, otherwise every
            // second.
            if (speedCamera > 10) {
                time = 0.5f;
            } else {
                time = 1;
            }
            StartCoroutine (addBlockWait(time));
        }
    }

    void checkSound () {
        // A missing key reads as 0, so music and effects start unmuted. Values other than 0 or 1
        // leave the current state as it is.
        if (PlayerPrefs.GetInt ("disablemusic") == 0) {
            backS.mute = false;
            SFun.getChildGameObject (soundMenu, "music_state").GetComponent<Image> ().sprite = soundOn;
        } else if (PlayerPrefs.GetInt ("disablemusic") == 1) {
            backS.mute = true;
            SFun.getChildGameObject (soundMenu, "music_state").GetComponent<Image> ().sprite = soundOff;
        }
        // backS is the music and is handled above; these are the seven effect sources.
        if (PlayerPrefs.GetInt ("disablesound") == 0) {
            beep1S.mute = false;
            beep2S.mute = false;
            lockS.mute = false;
            openS.mute = false;
            runS.mute = false;
            brakeS.mute = false;
            lightS.mute = false;
            SFun.getChildGameObject (soundMenu, "sound_state").GetComponent<Image> ().sprite = soundOn;
        } else if (PlayerPrefs.GetInt ("disablesound") == 1) {
            beep1S.mute = true;
            beep2S.mute = true;
            lockS.mute = true;
            openS.mute = true;
            runS.mute = true;
            brakeS.mute = true;
            lightS.mute = true;
            SFun.getChildGameObject (soundMenu, "sound_state").GetComponent<Image> ().sprite = soundOff;
        }
    }

    public void EnableMusic () {
        // Any stored value other than 0 flips to 0.
        if (PlayerPrefs.GetInt ("disablemusic") == 0) {
            PlayerPrefs.SetInt ("disablemusic", 1);
        } else {
            PlayerPrefs.SetInt ("disablemusic", 0);
        }
        checkSound ();
    }

    public void EnableSound () {
        if (PlayerPrefs.GetInt ("disablesound") == 0) {
            PlayerPrefs.SetInt ("disablesound", 1);
        } else {
            PlayerPrefs.SetInt ("disablesound", 0);
        }
        checkSound ();
    }

    // Update is called once per frame
    void Update () {

        // Android back button
        if (Input.GetKeyUp (KeyCode.Escape)) {
            // Escape, the Android back button, leaves gameplay for the main menu, or quits when
            // pressed on the main menu.
            if (!mainMenu.activeSelf) {
                Back ();
            } else {
                Application.Quit ();
            }
        }

        #region move train and camera

        // Keyboard controls mirror the cabin levers: w holds both, a the left only, d the right
        // only, and s releases both.
        if (Input.GetKey("w")) {
            leftLever = true;
            rightLever = true;
        }

        if (Input.GetKeyUp("w")) {
            leftLever = false;
            rightLever = false;
        }

        if (Input.GetKey("a")) {
            leftLever = true;
            rightLever = false;
            stopMotion = true;
        }

        if (Input.GetKeyUp("a")) {
            leftLever = false;
            rightLever = false;
        }

        if (Input.GetKey("d")) {
            leftLever = false;
            rightLever = true;
            stopMotion = true;
        }

        if (Input.GetKeyUp("d")) {
            leftLever = false;
            rightLever = false;
        }

        if (Input.GetKey("s")) {
            leftLever = false;
            rightLever = false;
        }

        if (startGame) {
            startGame = false;
            targetCam = this.gameObject.transform.position;
        }

        // The emergency brake overrides any lever input for as long as it is held.
        if (stopBrake) {
            leftLever = false;
            rightLever = false;
        }

        // The left lever alone eases the heading toward 10 degrees more yaw, and the right alone
        // toward 10 degrees less. Because Slerp uses deltaTime, the turn rate depends on frame
        // time.
        if (leftLever && !rightLever) {
            transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.Euler (
                                                      transform.rotation.eulerAngles.x, 
                                                      transform.rotation.eulerAngles.y + 10,
                                                      transform.rotation.eulerAngles.z
                                                  ), Time.deltaTime);
        }
        if (!leftLever && rightLever) {
            transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.Euler (
                                                      transform.rotation.eulerAngles.x, 
                                                      transform.rotation.eulerAngles.y - 10,
                                                      transform.rotation.eulerAngles.z
                                                  ), Time.deltaTime);
        }

        // stopMotion is recomputed here from the levers every frame, so the drive and coast blocks
        // below never run in the same frame.
        if (leftLever && rightLever) {
            stopMotion = false;
        } else {
            stopMotion = true;
        }

        // Cabin 2 changes speed twice as fast as cabin 1, and both use a smaller step above speed
        // 5. For cabin 1 from rest, 0.1 per frame takes about 50 frames to reach 5, then 0.05 per
        // frame takes about 200 more to reach 15.
        if (leftLever && rightLever) {
            if (choose == 1) {
                if (speedCamera < 5) {
                    speedConst = 0.1f;
                } else {
                    speedConst = 0.05f;
                }
            } else {
                if (speedCamera < 5) {
                    speedConst = 0.2f;
                } else {
                    speedConst = 0.1f;
                }
            }
            // Speed is clamped to speedLevel. The change is applied per frame, not per second.
            if (speedCamera <= speedLevel) {
                speedCamera += speedConst;
                if (speedCamera >= speedLevel) {
                    speedCamera = speedLevel;
                }
            }

            // Position moves along the train's own facing.
            transform.position += transform.forward * speedCamera * Time.deltaTime;
        }

        if (stopMotion) {
            if (choose == 1) {
                // Without braces, the else belongs to the inner if. While braking, the whole
                // choice is skipped and speedConst keeps its braking value of 2.
                if (!stopBrake)
                if (speedCamera < 5) {
                    speedConst = 0.1f;
                } else {
                    speedConst = 0.05f;
                }
            } else {
                if (!stopBrake)
                if (speedCamera < 5) {
                    speedConst = 0.2f;
                } else {
                    speedConst = 0.1f;
                }
            }

            // Once speed is no longer above 0, coasting ends and speedConst returns to 1.
            if (speedCamera > 0) {
                speedCamera = speedCamera - speedConst;
            } else {
                stopMotion = false;
                speedConst = 1;
            }

            // A step larger than the remaining speed would take it below zero, so it is clamped.
            if (speedCamera < 0) {
                speedCamera = 0;
            }

            transform.position += transform.forward * speedCamera * Time.deltaTime;
        }

        // The run sound doubles as the trigger: each time it starts, a new addBlockWait chain
        // begins.
        if (speedCamera > 0) {
            if (!runS.isPlaying) {
                runS.Play ();
                StartCoroutine (addBlockWait(0.1f));
            }
        } else {
            if (runS.isPlaying) {
                runS.Stop ();
            }
        }

        #endregion
        // The gauges follow speedCamera every frame, including while coasting.
        rotateArrows ();
    }

    /// <summary>
    /// Drops all lever and brake input without resetting speed, so the train coasts down to a stop
    /// over the following frames.
    /// </summary>
    public void stopTainMotion() {
        stopMotion = false;
        leftLever = false;
        rightLever = false;
        stopBrake = false;
        if (runS.isPlaying) {
            runS.Stop ();
        }
    }

    void rotateArrows () {
        // The arrows are null until a cabin is chosen. The tacho turns 8 degrees per unit of speed
        // and the speed arrow 10, so at speed 5 they read -40 and -50 degrees.
        if (tahoArrow != null)
            tahoArrow.transform.rotation = Quaternion.Euler (0, 0, -speedCamera * 8);
        if (speedArrow != null)
            speedArrow.transform.rotation = Quaternion.Euler (0, 0, -speedCamera * 10);
    }

    public void More () {
        // Any menu action cancels the pending startup ad.
        if (WazzStartAdCor != null)
            StopCoroutine (WazzStartAdCor);

        Application.OpenURL ("market://search?q=pub:CyteTix");
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("More"));
    }

    public void Metro ()
    {
        if (WazzStartAdCor != null)
            StopCoroutine (WazzStartAdCor);

        // Runs whatever action the loaded promo button carries.
        WazzappsAds.RunButtonAction();
    }

    /// <summary>
    /// Pointer down and up on each lever image hold or release that lever.
    /// </summary>
    public void leftCatClickDown () {
        leftLever = true;
    }

    public void leftCatClickUp () {
        leftLever = false;
    }

    public void rightCatClickDown () {
        rightLever = true;
    }

    public void rightCatClickUp () {
        rightLever = false;
    }

    public void leftLockClick () {
        // The locks are frozen while the hatch is open, so the locks that let it close stay open.
        if (!openedCabin) {
            if (leftLockOpen) {
                leftLockOpen = false;
                cabinLeftLock.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, 0));
            } else {
                leftLockOpen = true;
                cabinLeftLock.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, 140));
            }
            if (!lockS.isPlaying)
                lockS.Play ();
        }
    }

    public void rightLockClick () {
        if (!openedCabin) {
            if (rightLockOpen) {
                rightLockOpen = false;
                cabinRightLock.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, 0));
            } else {
                rightLockOpen = true;
                cabinRightLock.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, 45));
            }
            if (!lockS.isPlaying)
                lockS.Play ();
        }
    }

    public void cabinTopClick () {
        if (leftLockOpen && rightLockOpen) {
            if (!openedCabin) {
                openedCabin = true;
                // Both cabins use the same clip names, so each cabin's hatch needs an Animation
                // holding clips named "Cabin1TopOut" and "Cabin1TopIn".
                cabinTop.GetComponent<Animation> ().Play ("Cabin1TopOut");
            } else {
                openedCabin = false;
                cabinTop.GetComponent<Animation> ().Play ("Cabin1TopIn");
            }
            if (!openS.isPlaying)
                openS.Play ();
        }
    }

    public void beepButton () {
        if (startBeep) {
            startBeep = false;
            // Cabin 1 uses the second beep source and cabin 2 the first.
            if (choose == 1) {
                if (!beep2S.isPlaying)
                    beep2S.Play ();
            } else {
                if (!beep1S.isPlaying)
                    beep1S.Play ();
            }
            // Re-enables the horn after two seconds, so taps in between are ignored.
            StartCoroutine (BeepWait (2));
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Beep"));
        }
    }

    private IEnumerator BeepWait (float waitTime) {
        yield return new WaitForSeconds(waitTime);
        startBeep = true;
    }

    public void lightButton () {
        // The light's state is read from the "Light" object itself rather than from a field, so
        // when continueBack switches it off, the two stay in step.
        if (!SFun.getChildGameObject (gameScreen, "Light").activeSelf) {
            cabinLight.GetComponent<Image> ().sprite = cabinLightOn;
            SFun.getChildGameObject (gameScreen, "Light").SetActive (true);
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Light on"));
        } else {
            cabinLight.GetComponent<Image> ().sprite = cabinLightOff;
            SFun.getChildGameObject (gameScreen, "Light").SetActive (false);
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Light off"));
        }
        if (!lightS.isPlaying)
            lightS.Play ();
    }

    /// <summary>
    /// Leaving the main menu counts toward showAd and cancels the pending startup ad; the choose
    /// menu stays up until chooseStart.
    /// </summary>
    public void StartGame () {
        if (WazzStartAdCor != null)
            StopCoroutine (WazzStartAdCor);
        
        mainMenu.SetActive (false);
        showAd ();
        googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName("Game screen"));
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Start"));
    }

    public void SoundMenu () {
        soundMenu.SetActive (true);
        googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName("Sound menu"));
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Menu"));
    }

    public void SoundMenuClose () {
        soundMenu.SetActive (false);
        googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName("Game screen"));
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Close Menu"));
    }

    public void Back () {
        // When an ad is ready here, the teardown waits for AdClosed. Otherwise showAd and
        // continueBack each add 1 to countGames, so the parity seen by the next chooseStart stays
        // the same.
        if (wazzapsAds.isAdReady) {
            Wazzapps.WazzappsAds.ShowAd ();
        } else {
            showAd();
            continueBack ();
        }
    }

    public void showAd () {
        // An ad shows on even counts (0, 2, 4 and so on), and the count is incremented either way.
        if (countGames % 2 == 0) {//show adv
            this.GetComponent<Admob>().GameOver();
            Debug.Log("showAd");
        }
        countGames++;
    }

    /// <summary>
    /// The cabin's controls are skipped while no cabin has been chosen. The hatch is snapped closed
    /// by its anchored position instead of by playing the close clip.
    /// </summary>
    public void continueBack()
    {
        googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName("Main Menu"));
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Game click").SetEventAction("Back"));
        this.GetComponent<Tutorial>().closeAllTutor ();
        // Adds to the counter without showing an ad, which shifts which later showAd call lands on
        // an even count.
        countGames++;
        Reset ();
        soundMenu.SetActive (false);
        SFun.getChildGameObject (gameScreen, "Light").SetActive (false);
        // The terrain generator's objects are removed along with the spawned ones that Reset
        // destroys.
        terrainGen.GetComponent<TerrainGenerator>().destroyAll();

        // Only chooseStart sets cabinLight, so this tells whether any cabin has been chosen.
        if (cabinLight != null) {
            cabinLight.GetComponent<Image> ().sprite = cabinLightOff;
            cabinLeftLock.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, 0));
            cabinRightLock.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, 0));
            cabinTop.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
        }
        mainMenu.SetActive (true);
        chooseMenu.SetActive (true);

        // The promo button appears only once its image has loaded.
        if (buttonLoaded) {
            SFun.getChildGameObject (mainMenu, "adv").SetActive (true);
        }
    }

    void Reset () {
        // Destroys each spawned object and empties the list. Of the sounds below, the music source
        // is not stopped.
        if (allBlocks.Count > 0) {
            for (int i = 0; i < allBlocks.Count; i++) {
                Destroy (allBlocks [i]);
            }
        }
        allBlocks.Clear ();
        if (beep1S.isPlaying) {
            beep1S.Stop ();
        }
        if (beep2S.isPlaying) {
            beep2S.Stop ();
        }
        if (brakeS.isPlaying) {
            brakeS.Stop ();
        }
        if (lightS.isPlaying) {
            lightS.Stop ();
        }
        if (openS.isPlaying) {
            openS.Stop ();
        }
        if (lockS.isPlaying) {
            lockS.Stop ();
        }
        if (runS.isPlaying) {
            runS.Stop ();
        }
        // Back to the transform captured in Start.
        this.gameObject.transform.position = camStartPosition;
        this.gameObject.transform.rotation = camStartRotation;
        stopBrake = false;
        leftLever = false;
        rightLever = false;
        rightLockOpen = false;
        leftLockOpen = false;
        openedCabin = false;
        stopMotion = false;
        // Speed and its step return to their rest values, and the gauges are redrawn at zero.
        speedCamera = 0;
        speedConst = 1;
        rotateArrows ();
    }

    public IEnumerator WazzStartAd (float time) {

        yield return new WaitForSeconds(time);

        // The show time is stored as DateTime.ToBinary text, the format SFun.checkWazzAdShow reads
        // back.
        if (wazzapsAds.isAdReady) {
            Wazzapps.WazzappsAds.ShowAd ();
            DateTime currentDate = System.DateTime.Now;
            PlayerPrefs.SetString("wazzad_showtime", currentDate.ToBinary().ToString());
            if (WazzStartAdCor != null)
                StopCoroutine (WazzStartAdCor);
        } else {
            // Not ready yet, so it polls again in half a second and stores the new coroutine so
            // StopCoroutine still reaches it.
            WazzStartAdCor = WazzStartAd (0.5f);
            StartCoroutine (WazzStartAdCor);
        }
    }
}
