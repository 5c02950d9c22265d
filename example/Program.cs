// The start: does the host's part (registers the scenes, starts the ads SDK, runs the frame loop)
// and plays one session as a player would, through the buttons' handlers, the mouse, the Fire1
// button and the joystick axes, printing what the screen shows after each step.
using System;
using System.Linq;
using CnControls;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives one whole session by setting input before frames run and reading scene state back
/// afterwards. Each step's outcome therefore comes from what the game scripts do during those
/// frames, not from any value returned here.
/// </summary>
public static class Program
{
    /// <summary>
    /// Both properties read the Scenes fields on every use, so they follow whatever Scenes.Battle
    /// last assigned rather than a reference taken once at startup.
    /// </summary>
    static GameController game => Scenes.game;
    static Player hero => Scenes.hero;

    public static void Main()
    {
        // Maps build indexes 0 and 1 to Scenes.Menu and Scenes.Battle; the LoadScene(0) and
        // ChangeLevel calls below rely on those indexes.
        Scenes.Register();
        GoogleMobileAds.Android.MobileAdsClient.Instance.Initialize("example-app-id");
        SceneManager.LoadScene(0);
        Engine.Run(0.7f);
        // Scenes.Menu creates the language screen hidden, so it can only be active here if
        // MainMenu showed it during the frames just run.
        if (Scenes.menu.languajeSelectionScreen.activeSelf)
        {
            Show("First launch: main menu");
            // A language button's click: set the language, hide the screen, start the presentation.
            Scenes.lenguaje.Español();
            Scenes.menu.languajeSelectionScreen.SetActive(false);
            Scenes.menu.StartPresentation();
            Engine.Run(0.1f);
            Show("Spanish picked on the language screen");
        }
        else Show("Main menu, language saved from an earlier run");

        Scenes.menu.ChangeLevel(1);
        Engine.Run(0.7f);
        Show("Play pressed: the battle opens");
        game.RestarLevel();
        Engine.Run(2.5f);
        Show("Restart pressed in the stay menu; allies arrive");

        game.PurchaseTrap(0);
        Engine.Run(0.1f);
        Show("Bought a trap");
        game.PurchaseReinforcement(0);
        Engine.Run(0.1f);
        Show("Bought a reinforcement squad");
        // Scenes.Battle sets credits to 100, a trap to 40 and a squad to 30. If nothing else
        // changed the credits, 100 - 40 - 30 leaves 30, which is below a second trap's 40.
        game.PurchaseTrap(0);
        Engine.Run(0.1f);
        Show("Tried to buy a trap beyond the credits");

        // Stopping 5.5 away keeps the hero just inside the raider's DetectionRange of 6, which
        // Scenes.Battle sets.
        WalkTo(() => Scenes.raider.transform.position, 5.5f);
        Engine.Run(3);
        Show("Walked toward the raider, who attacks");
        // First() throws InvalidOperationException when Find returns no Trap, so this step depends
        // on the purchase above having put one in the scene.
        var trap = Find<Trap>().First();
        // Both positions are taken once, before the drag starts, so the drag does not follow the
        // raider if it moves during the drag.
        Drag(trap.transform.position, Scenes.raider.transform.position);
        Show("Dragged the trap onto the raider");
        Engine.Run(5);
        Show("The raider burns in the trap");

        game.Pause();
        // Time.time is sampled before the paused frames run, so the printed difference shows how
        // far game time advanced while the game was paused.
        float paused = Time.time;
        Engine.Run(1);
        Console.WriteLine($"\n== Paused for one second of frames: game time moved {Time.time - paused:0.00} s");
        game.NoPause();

        // The loop ends when either end menu appears or after five rounds, whichever comes first,
        // so a battle that never finishes cannot keep it running.
        for (int round = 1; !game.endGameMenu.activeSelf && !game.lostGameMenu.activeSelf && round <= 5; round++)
        {
            Recruit();
            Show("Walked to the allies to recruit them");
            game.StartRound();
            Engine.Run(0.5f);
            Show("Start round pressed");
            Fight();
            Show(game.endGameMenu.activeSelf ? "Last round over" : "Round over");
            Engine.Run(3.5f);
            Show("A moment later");
        }

        game.ChangeLevel(0);
        Engine.Run(0.1f);
        Show("Main menu pressed: back in the menu, the presentation starts at once");
        Engine.Run(0.6f);
        Show("Half a second later the saved language is applied");

        Scenes.menu.ChangeLevel(1);
        Engine.Run(0.7f);
        Show("Play pressed again");
        WalkTo(() => Scenes.raider.transform.position, 4);
        Show("The hero walks up to the raider and stands there, not fighting back");
        // With maxHealth 20 from Scenes.Battle, this waits until health reaches 10 or less.
        Engine.RunUntil(() => hero.health <= hero.maxHealth / 2, 60);
        Show("Half the hero's health is gone");
        Engine.RunUntil(() => game.lostGameMenu.activeSelf, 120);
        Show("The hero fell");
        Engine.Run(3.5f);
        Show("A moment later");

        game.ChangeLevel(0);
        Engine.Run(0.7f);
        Show("Main menu pressed");
        Scenes.menu.ExitGame();
        Engine.Run(1);
        Console.WriteLine($"\n== Exit pressed: the game quit ({Application.quitRequested})");
    }

    /// <summary>
    /// Scans every object Engine.SceneObjects lists and returns a new array on each call, so
    /// results reflect the scene at that moment, including objects spawned or removed since the
    /// last call.
    /// </summary>
    static T[] Find<T>() => Engine.SceneObjects.SelectMany(o => o.GetComponents<T>()).ToArray();

    /// <summary>
    /// Only x and z reach the stick and y is dropped, which is why callers flatten d.y first.
    /// CnInputManager keeps the last values, so the hero moves until a zero vector is sent.
    /// </summary>
    static void Axes(Vector3 direction)
    {
        CnInputManager.SetAxis("Horizontal", direction.x);
        CnInputManager.SetAxis("Vertical", direction.z);
    }

    /// <summary>
    /// The target is re-read through place() on every callback, so a moving target is followed.
    /// While farther than within, the stick gets a unit direction; once in range it gets zero and
    /// the callback returns true. Example: hero at (0, 0.5, 0) and raider at (12, 0.5, -2) give d =
    /// (12, 0, -2), magnitude about 12.17, so the axes are about (0.986, -0.164).
    /// </summary>
    static void WalkTo(Func<Vector3> place, float within)
    {
        Engine.RunUntil(() =>
        {
            var d = place() - hero.transform.position;
            d.y = 0;
            Axes(d.magnitude > within ? d.normalized : Vector3.zero);
            return d.magnitude <= within;
        }, 15);
        // The stick keeps its last direction, so without this the hero would keep walking if
        // RunUntil stopped before the target was reached.
        Axes(Vector3.zero);
        Engine.Run(0.5f);
    }

    /// <summary>
    /// Drag converts world points to screen pixels through Camera.main. It presses Fire1 at the
    /// start point and runs 0.1 s so the press can be seen as a down. It then moves the pointer in
    /// ten equal steps, one frame each, so step 5 is the midpoint, and releases at the end point.
    /// </summary>
    static void Drag(Vector3 from, Vector3 to)
    {
        var cam = Camera.main;
        Input.mousePosition = cam.WorldToScreenPoint(from);
        Input.SetButton("Fire1", true);
        Engine.Run(0.1f);
        for (int i = 1; i <= 10; i++)
        {
            Input.mousePosition = cam.WorldToScreenPoint(from + (to - from) * (i / 10f));
            Engine.Frame();
        }
        Input.SetButton("Fire1", false);
        Engine.Run(0.1f);
    }

    /// <summary>
    /// Each pass finds the nearest living allied unit not yet marked recuted and walks to within 2
    /// of it. The list is rebuilt every pass, so units recruited on the way drop out. The cap of 8
    /// passes ends the loop even if a unit never becomes recuted.
    /// </summary>
    static void Recruit()
    {
        for (int tries = 0; tries < 8; tries++)
        {
            var free = Find<IA>().Where(u => u.tag == "Allied" && !u.recuted && !u.death).ToArray();
            if (free.Length == 0) break;
            var unit = free.OrderBy(u => Vector3.Distance(u.transform.position, hero.transform.position)).First();
            WalkTo(() => unit.transform.position, 2);
        }
        Engine.Run(0.5f);
    }

    /// <summary>
    /// Combines living Enemy-tagged units with every Vehicle found, ranks them by full 3D distance
    /// to the hero, and returns null when there are none.
    /// </summary>
    static Transform NearestEnemy() => Find<IA>().Where(u => u.tag == "Enemy" && !u.death).Select(u => u.transform)
        .Concat(Find<Vehicle>().Select(v => v.transform))
        .OrderBy(t => Vector3.Distance(t.position, hero.transform.position)).FirstOrDefault();

    /// <summary>
    /// Each callback first stops the fight if any of the three menus is showing. It then releases
    /// Fire1, so every later press is a fresh down. It steers toward the nearest target until
    /// within 2.2, then presses at most once per 0.35 s of game time, and prints a status line
    /// every 6 s.
    /// </summary>
    static void Fight()
    {
        float nextSwing = 0, nextShow = Time.time + 6;
        Engine.RunUntil(() =>
        {
            if (game.stayMenu.activeSelf || game.endGameMenu.activeSelf || game.lostGameMenu.activeSelf) return true;
            Input.SetButton("Fire1", false);
            // When hero tests false, no target is looked up and the stick is centred.
            var target = hero ? NearestEnemy() : null;
            if (!target)
            {
                Axes(Vector3.zero);
                return false;
            }
            var d = target.position - hero.transform.position;
            d.y = 0;
            Axes(d.magnitude > 2.2f ? d.normalized : Vector3.zero);
            if (d.magnitude <= 2.2f && Time.time >= nextSwing)
            {
                Input.SetButton("Fire1", true);
                nextSwing = Time.time + 0.35f;
            }
            if (Time.time >= nextShow)
            {
                Show("Fighting");
                nextShow += 6;
            }
            return false;
        }, 120);
        // Leaves the stick centred and Fire1 released, so later steps start from neutral input.
        Axes(Vector3.zero);
        Input.SetButton("Fire1", false);
    }

    static string OnOff(GameObject go) => go.activeSelf ? "shown" : "hidden";

    /// <summary>
    /// Prints the step, game time and active scene. For scene 0 it prints menu state; for other
    /// scenes it prints battle state. In both cases it ends with the interstitial count.
    /// </summary>
    static void Show(string step)
    {
        Console.WriteLine($"\n== {step}  [game time {Time.time:0.0} s, scene {SceneManager.GetActiveScene().buildIndex}]");
        // ?. leaves music null when nothing carries the GameController tag; the music checks below
        // then report silence or 0.
        var music = GameObject.FindGameObjectWithTag("GameController")?.GetComponent<AudioSource>();
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            var menu = Scenes.menu;
            // Animator only records triggers, so "playing" means an Activate trigger was set at
            // some point.
            Console.WriteLine($"  language screen {OnOff(menu.languajeSelectionScreen)}, presentation {(menu.presentationAnimator.triggers.Contains("Activate") ? "playing" : "not started")}, " +
                $"menu music {(music && music.isPlaying ? "playing" : "silent")}, quit button {(menu.quitPresentationButton.interactable ? "active" : "inactive")}");
            Console.WriteLine($"  texts: {string.Join(" | ", Scenes.lenguaje.Textos.Select(t => t.text))}");
        }
        else
        {
            var units = Find<IA>().Where(u => !u.death).ToArray();
            var allies = units.Where(u => u.tag == "Allied").ToArray();
            var enemies = units.Where(u => u.tag == "Enemy").ToArray();
            var commanders = Find<IACommander>().Where(c => c.enemies > 0).ToArray();
            Console.WriteLine($"  round {game.roundText.text}, credits {game.creditsText.text}, health {(hero ? game.playerHealth.value : 0)} / {game.playerHealth.maxValue}" +
                (hero ? $", hero at {hero.transform.position} facing {hero.transform.eulerAngles.y:0}°, camera over {Find<CameraFollow>()[0].transform.position}" : " (hero gone)") +
                (hero && hero.hitParticles[0].isPlaying ? $", last hit sparks at {hero.hitParticles[0].transform.position}" : ""));
            Console.WriteLine($"  stay menu {OnOff(game.stayMenu)}, end-game menu {OnOff(game.endGameMenu)}, lost-game menu {OnOff(game.lostGameMenu)}; " +
                $"music: menu {(music && music.isPlaying ? music.volume : 0):0.00}, combat {(game.combatMusic.isPlaying ? game.combatMusic.volume : 0):0.00}");
            // DefaultIfEmpty makes this 0 when there are no enemy formations, and the > 0 test
            // below then leaves out the distance text.
            var nearest = commanders.Where(c => c.thisFormationIsEnemy).Select(c => c.distance).DefaultIfEmpty().Min();
            Console.WriteLine($"  allied units {allies.Length} (recruited {allies.Count(u => u.recuted)}, holding a caught shell {allies.Count(u => u.bulletGrabed)}) in {commanders.Count(c => !c.thisFormationIsEnemy)} formations, " +
                $"allied spawn points unused this round {game.generationPosAlliedList.Count} of {game.generationPosAllied.Length}");
            Console.WriteLine($"  enemy units {enemies.Length} in {commanders.Count(c => c.thisFormationIsEnemy)} formations" + (nearest > 0 ? $" (nearest {nearest:0.0} m from the hero)" : "") +
                $", vehicles {Find<Vehicle>().Length}, enemy formations counted {game.enemyFormationsGenerated}");
            var raider = Scenes.raider;
            Console.WriteLine($"  raider {(raider ? raider.death ? "dying" : $"health {raider.health} at {raider.transform.position}" : "gone")}; shells in flight {Find<Bullet>().Length}");
            var traps = Find<Trap>();
            var barricades = Find<Barricade>();
            Console.WriteLine($"  traps: {(traps.Length == 0 ? "none" : string.Join(", ", traps.Select(t => $"at {t.transform.position} health {t.trapHealth}")))}; " +
                $"barricades: {string.Join(", ", barricades.Select(b => b.health))}; drag indicators on {traps.Count(t => t.dragIndicator.activeSelf) + barricades.Count(b => b.dragIndicator.activeSelf)} of {traps.Length + barricades.Length}");
        }
        Console.WriteLine($"  interstitials shown: {EasyGoogleMobileAds.GetInterstitialManager().shown}");
    }
}
