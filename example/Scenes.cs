// The game's two scenes, built in code with the objects and settings that Unity's scene files
// would hold (those files are not written): scene 0 the main menu, scene 1 the battle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds both scenes by adding components and setting their fields in code. It keeps static
/// references to the scripts the example drives, and each scene builder reassigns those references
/// when it runs.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each constant is used both as GameObject.layer and, shifted as 1 &lt;&lt; n, as a bit in a
    /// mask; for example, 1 &lt;&lt; GroundLayer is 256.
    /// </summary>
    public const int GroundLayer = 8, CapsuleLayer = 9, EnemyLayer = 10, PlayerLayer = 11, DraggableLayer = 12, BarricadeLayer = 13, EffectsLayer = 14, LoneLayer = 15;
    /// <summary>
    /// Each name is read as name.txt from LanguageFolder, and ArchivosLenguajes keeps this order,
    /// so a language's array index follows this list.
    /// </summary>
    public static readonly string[] LanguageFiles = { "Ingles", "Espanol", "Arabe", "Chino", "Japones", "Italiano", "Frances", "Koreano", "Portugues" };
    /// <summary>
    /// These become Text0 to Text3, in this order, and are the texts shown before any language file
    /// is applied.
    /// </summary>
    public static readonly string[] MenuTexts = { "Play", "Exit", "Choose your language", "Tap to continue" };

    // What the scene holds, for the player's hands (the buttons call these scripts) and eyes.
    public static MainMenu menu;
    public static Lenguaje lenguaje;
    public static GameController game;
    public static Player hero;
    public static Enemy raider;

    /// <summary>
    /// Must run before any scene load, since it is what ties indexes 0 and 1 to the builder
    /// methods.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, Menu);
        Engine.RegisterScene(1, Battle);
    }

    /// <summary>
    /// Walks up the ancestors of the current directory, then of the application base directory, and
    /// returns the first one containing Assets/Scripts/Traduccion. It is recomputed on every get,
    /// so one Menu build searches nine times, and it throws when neither chain has the folder.
    /// </summary>
    public static string LanguageFolder
    {
        get
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets/Scripts/Traduccion"))) return Path.Combine(d.FullName, "Assets/Scripts/Traduccion");
            throw new DirectoryNotFoundException("Assets/Scripts/Traduccion");
        }
    }

    /// <summary>
    /// The local position is set after parenting, so it is relative to the parent when one is given
    /// and a world position otherwise.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 local = default, string tag = "Untagged", int layer = 0)
    {
        var go = new GameObject(name) { tag = tag, layer = layer };
        if (parent) go.transform.SetParent(parent);
        go.transform.localPosition = local;
        return go;
    }

    /// <summary>
    /// Adds the sphere collider before the component T, so T is created on an object that already
    /// has its collider.
    /// </summary>
    static T Sphere<T>(GameObject go, float radius, bool trigger = false) where T : Component, new()
    {
        var c = go.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = trigger;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Builds the menu from DataObj, which carries the GameController tag, the save data and the
    /// music source at volume 0.5, plus a canvas that holds MainMenu, Lenguaje and the texts.
    /// </summary>
    public static void Menu()
    {
        var data = Make("DataObj", tag: "GameController");
        data.AddComponent<Guardado>().progreso = new Guardado.SalvarDatos();
        data.AddComponent<AudioSource>().volume = 0.5f;
        Engine.Prefab(data);

        var canvas = Make("Canvas");
        menu = canvas.AddComponent<MainMenu>();
        menu.dataObj = data;
        menu.languajeSelectionScreen = Make("LanguageSelection", canvas.transform);
        // Starts hidden; only MainMenu's own code shows it.
        menu.languajeSelectionScreen.SetActive(false);
        var presentation = Make("Presentation", canvas.transform);
        menu.presentationAnimator = presentation.AddComponent<Animator>();
        menu.quitPresentationButton = Make("QuitPresentation", presentation.transform).AddComponent<Button>();
        // The quit button starts non-interactable; Program's Show reports its state.
        menu.quitPresentationButton.interactable = false;

        lenguaje = canvas.AddComponent<Lenguaje>();
        lenguaje.Textos = MenuTexts.Select((t, i) =>
        {
            var text = Make("Text" + i, canvas.transform).AddComponent<Text>();
            text.text = t;
            return text;
        }).ToArray();
        // All nine files are read whenever the menu is built, and a missing one throws
        // FileNotFoundException.
        lenguaje.ArchivosLenguajes = LanguageFiles.Select(f => new TextAsset(File.ReadAllText(Path.Combine(LanguageFolder, f + ".txt")))).ToArray();
    }

    /// <summary>
    /// The shells are made first because formations, vehicles and the raider keep a reference to a
    /// shell Rigidbody.
    /// </summary>
    public static void Battle()
    {
        // The box is centred at y -0.5 and is 1 tall, so its top face is y 0. Spheres of radius
        // 0.5 placed at y 0.5 rest on it.
        Make("Ground", null, new Vector3(0, -0.5f, 0), layer: GroundLayer).AddComponent<BoxCollider>().size = new Vector3(120, 1, 120);
        var alliedShell = Shell("AlliedShell", "Fire");
        var enemyShell = Shell("EnemyShell", "Smoke");

        var hud = Make("HUD");
        var heroGo = Make("Hero", null, new Vector3(0, 0.5f, 0), "Player", PlayerLayer);
        heroGo.AddComponent<Rigidbody>();
        hero = Sphere<Player>(heroGo, 0.5f);
        hero.maxVelocity = 6;
        hero.pcControl = true;
        hero.moveDirection = Make("MoveDirection", heroGo.transform).transform;
        // Ground raycasts use layer 8, and capsule checks use layer 9, where allied units sit.
        hero.mask = 1 << GroundLayer;
        hero.capsuleMask = 1 << CapsuleLayer;
        hero.range = 3;
        hero.directionReference = Make("DirectionReference").transform;
        var model = Make("HeroModel", heroGo.transform);
        hero.anim = model.AddComponent<Animator>();
        // The three messages form a combo. A repeat trigger within 0.7 s moves on a step, so three
        // quick swings send Attack, Attack, HeavyAttack, each 0.15 s after its trigger, and any
        // further quick swings keep HeavyAttack.
        hero.anim.AddEvent("Attack4Combo", 0.15f, 0.7f, "Attack", "Attack", "HeavyAttack");
        var swing = model.AddComponent<AnimationDamagePlayer>();
        // This mask covers EnemyLayer only; the raider sits on LoneLayer.
        swing.mask = 1 << EnemyLayer;
        swing.detectionRange = 1;
        swing.detectionLenght = 1.5f;
        model.AddComponent<AudioSource>();
        hero.canMelee = true;
        hero.comboMax = 3;
        // Three particle systems are made; Program's Show reads only the first.
        hero.hitParticles = Enumerable.Range(0, 3).Select(i => Make("HitParticles" + i, heroGo.transform).AddComponent<ParticleSystem>()).ToArray();
        hero.health = hero.maxHealth = 20;
        // Two ten-slot grids trail the hero: the melee grid 2 behind and the shooter grid 4.5
        // behind.
        hero.formationMeleeScript = Slots("MeleeFormation", heroGo.transform, -2);
        hero.formationShotDistanceScript = Slots("ShooterFormation", heroGo.transform, -4.5f);

        var rig = Make("CameraRig");
        var follow = rig.AddComponent<CameraFollow>();
        follow.objetive = heroGo.transform;
        follow.speed = 1;
        follow.pcControls = true;
        follow.objetiveDraggableLayer = 1 << DraggableLayer;
        follow.objetivePosLayer = 1 << GroundLayer;
        // The camera sits 14 up and 10 back from the rig and is pitched 55 degrees down, so it
        // looks ahead at the hero.
        var cam = Make("Main Camera", rig.transform, new Vector3(0, 14, -10), "MainCamera");
        cam.transform.rotation = Quaternion.Euler(55, 0, 0);
        cam.AddComponent<Camera>();
        follow.cameraTrans = cam.transform;

        var gcGo = Make("GameController");
        // The controller's own source starts silent at volume 0.
        gcGo.AddComponent<AudioSource>().volume = 0;
        gcGo.AddComponent<IniciarInterticial>().ID = "interstitial-between-rounds";
        game = gcGo.AddComponent<GameController>();
        game.generationSpeed = 2;
        game.maxGenerationEnemies = new[] { 2, 2 };
        game.maxGenerationAllied = new[] { 2, 1 };
        // Enemy spawn points are at z 30 to 34; allied ones, below, are behind the hero at z -8 to
        // -14.
        game.generationPosEnemies = new[] { new Vector3(-8, 0.5f, 30), new Vector3(8, 0.5f, 30), new Vector3(0, 0.5f, 34) }
            .Select((p, i) => Make("EnemySpawn" + i, null, p).transform).ToArray();
        // The first template is a three-unit formation and the second a single vehicle.
        game.enemiesFormationsPrefab = new[] { Formation("EnemyFormation", true, enemyShell), Vehicle(enemyShell) };
        game.generationPosAllied = new[] { new Vector3(-10, 0.5f, -8), new Vector3(10, 0.5f, -8), new Vector3(0, 0.5f, -14) }
            .Select((p, i) => Make("AlliedSpawn" + i, null, p).transform).ToArray();
        // The list starts empty, while the array holds three points; Show prints both counts.
        game.generationPosAlliedList = new List<Transform>();
        game.alliedPrefab = new[] { Formation("AlliedFormation", false, alliedShell) };
        game.credits = 100;
        game.creditsText = Make("Credits", hud.transform).AddComponent<Text>();
        game.roundText = Make("Round", hud.transform).AddComponent<Text>();
        game.playerHealth = Make("Health", hud.transform).AddComponent<Slider>();
        game.stayMenu = Make("StayMenu", hud.transform);
        game.endGameMenu = Make("EndGameMenu", hud.transform);
        game.lostGameMenu = Make("LostGameMenu", hud.transform);
        // Only the stay menu is left active at build time.
        game.endGameMenu.SetActive(false);
        game.lostGameMenu.SetActive(false);
        // CameraFollow is given the same GameObject as the controller, so both see the same end
        // menu.
        follow.endGameMenu = game.endGameMenu;
        // HandDrag is a child of the stay menu, so hiding the stay menu hides it too.
        Make("HandDrag", game.stayMenu.transform, tag: "HandDrag");
        game.traps = new[] { new GameController.TrapInfo { nameTrap = "Fire trap", cost = 40, prefab = Trap() } };
        game.reinforcements = new[] { new GameController.ReinforcementInfo { nameReinforcement = "Squad", cost = 30, prefab = Formation("Reinforcement", false, alliedShell) } };
        game.changeMusicSpeed = 0.05f;

        // The two barricades sit at x -8 and 8, z 26, between the enemy spawn points and the
        // hero's start; each has 10 health.
        foreach (var x in new[] { -8f, 8f })
        {
            var go = Make("Barricade", null, new Vector3(x, 0.5f, 26), "Barricade", BarricadeLayer);
            go.AddComponent<BoxCollider>().size = new Vector3(3, 1, 0.5f);
            var barricade = go.AddComponent<Barricade>();
            barricade.health = 10;
            barricade.dragIndicator = Make("DragIndicator", go.transform);
        }

        // The raider is on LoneLayer rather than EnemyLayer, which the allied mask, 1 <<
        // EnemyLayer, does not cover.
        var raiderGo = Make("Raider", null, new Vector3(12, 0.5f, -2), "Enemy", LoneLayer);
        raiderGo.AddComponent<Rigidbody>().drag = 2;
        raider = Sphere<Enemy>(raiderGo, 0.5f);
        raider.moveDirection = Make("MoveDirection", raiderGo.transform).transform;
        raider.maxVelocity = 3;
        raider.rotationSpeed = 3;
        raider.maxDistance = 3;
        raider.canShoot = true;
        raider.bullet = enemyShell;
        raider.weaponCannon = Make("Cannon", raiderGo.transform, new Vector3(0, 0.6f, 0.9f)).transform;
        raider.distanceToShot = 10;
        raider.cadencyMin = 1.5f;
        raider.cadencyMax = 2.5f;
        raider.shotSound = raiderGo.AddComponent<AudioSource>();
        raider.health = 2;
        raider.canMelee = true;
        raider.cadencyMeleeMin = 1;
        raider.cadencyMeleeMax = 2;
        raider.DetectionRange = 6;
        // This mask covers layer 0 and PlayerLayer only, not CapsuleLayer, where allied units sit.
        raider.mask = 1 << 0 | 1 << PlayerLayer;
        raider.anim = raiderGo.AddComponent<Animator>();
        // Attack0 sends FinalMeleeAttack 0.3 s after each trigger, and maxMeleeAnimations of 1
        // matches this single event.
        raider.anim.AddEvent("Attack0", 0.3f, 0.6f, "FinalMeleeAttack");
        raider.maxMeleeAnimations = 1;
        raider.meleeClips = new[] { new AudioClip() };
    }

    /// <summary>
    /// Slots are laid out in two rows of five, 1.3 apart: x is (i % 5 - 2) * 1.3 and z is -(i / 5)
    /// * 1.3. For example, slot 7 gives 7 % 5 = 2 and 7 / 5 = 1, so it sits at (0, 0, -1.3).
    /// </summary>
    static FormationsManager Slots(string name, Transform hero, float back)
    {
        var go = Make(name, hero, new Vector3(0, 0, back));
        var slots = go.AddComponent<FormationsManager>();
        for (int i = 0; i < 10; i++)
            slots.CategoryFormation0[i] = Make("Slot" + i, go.transform, new Vector3((i % 5 - 2) * 1.3f, 0, -(i / 5) * 1.3f)).transform;
        return slots;
    }

    /// <summary>
    /// The returned Rigidbody is what units and vehicles store as their bullet. The shell's own
    /// collider is a trigger of radius 0.2.
    /// </summary>
    static Rigidbody Shell(string name, string rangeTag)
    {
        var go = Make(name, tag: "Bullet", layer: EffectsLayer);
        var body = go.AddComponent<Rigidbody>();
        go.AddComponent<AudioSource>();
        var bullet = Sphere<Bullet>(go, 0.2f, true);
        bullet.duration = 1;
        bullet.range = 1.5f;
        bullet.damageInImpact = true;
        bullet.oneShotSound = true;
        bullet.rotationSpeed = 300;
        bullet.rotator = Make("Model", go.transform).transform;
        // The damage-range child is tagged with rangeTag, Fire or Smoke, and its collider is
        // created disabled.
        var range = Make("DamageRange", go.transform, tag: rangeTag, layer: EffectsLayer);
        bullet.damageRange = range.AddComponent<SphereCollider>();
        bullet.damageRange.isTrigger = true;
        bullet.damageRange.enabled = false;
        bullet.partciles = Make("Burst", go.transform).AddComponent<ParticleSystem>();
        bullet.trailPartciles = Make("Trail", go.transform).AddComponent<ParticleSystem>();
        bullet.trailPartciles.Play();
        bullet.lightEffect = Make("Light", go.transform).AddComponent<Animator>();
        Engine.Prefab(go);
        return body;
    }

    /// <summary>
    /// Enemy and allied units differ in tag, layer, health (4 against 5), mask, bullet flags and
    /// credit value. Shooters only shoot and the rest only melee.
    /// </summary>
    static IA Unit(Transform formation, Vector3 local, bool enemy, bool shooter, Rigidbody shell)
    {
        var go = Make(enemy ? "EnemyUnit" : "AlliedUnit", formation, local, enemy ? "Enemy" : "Allied", enemy ? EnemyLayer : CapsuleLayer);
        go.AddComponent<Rigidbody>().drag = 1;
        var unit = Sphere<IA>(go, 0.5f);
        unit.moveDirection = Make("MoveDirection", go.transform).transform;
        unit.moveDirectionShot = Make("MoveDirectionShot", go.transform).transform;
        unit.maxVelocity = 3.5f;
        unit.maxDistance = 1.2f;
        unit.groundMask = 1 << GroundLayer;
        unit.rayGroundLenght = 0.7f;
        unit.canShoot = shooter;
        unit.canMelee = !shooter;
        unit.directBullet = enemy;
        unit.canReturnBullets = !enemy;
        unit.distanceEnemyShot = 12;
        unit.bullet = shell;
        unit.cadencyMin = 2;
        unit.cadencyMax = 3;
        unit.weaponCannon = Make("Cannon", go.transform, new Vector3(0, 0.6f, 0.9f)).transform;
        unit.shotSound = go.AddComponent<AudioSource>();
        unit.cadencyMeleeMin = 0.8f;
        unit.cadencyMeleeMax = 1.2f;
        unit.health = enemy ? 4 : 5;
        unit.DetectionRange = 4;
        // The enemy mask is 1 | 512 | 2048 | 8192 = 10753, covering the default, capsule, player
        // and barricade layers. The allied mask is 1024, covering EnemyLayer only.
        unit.mask = enemy ? 1 << 0 | 1 << CapsuleLayer | 1 << PlayerLayer | 1 << BarricadeLayer : 1 << EnemyLayer;
        var model = Make("Model", go.transform);
        unit.anim = model.AddComponent<Animator>();
        unit.maxMeleeAnimations = 2;
        // The loop reads maxMeleeAnimations, so the Attack0 and Attack1 events, each sending
        // ApplyDamage after 0.3 s, always match that count.
        for (int i = 0; i < unit.maxMeleeAnimations; i++) unit.anim.AddEvent("Attack" + i, 0.3f, 0.6f, "ApplyDamage");
        model.AddComponent<AnimationDamage>();
        unit.meleeClips = new[] { new AudioClip() };
        // Each enemy unit carries 10 credits; allied units carry none.
        unit.creditValue = enemy ? 10 : 0;
        return unit;
    }

    /// <summary>
    /// A formation is one commander and three units: melee, shooter, melee. Each unit's objetive
    /// and formationObjetive point at its own slot, and directionReference points at the formation
    /// root.
    /// </summary>
    static GameObject Formation(string name, bool enemy, Rigidbody shell)
    {
        var go = Make(name);
        var commander = go.AddComponent<IACommander>();
        commander.thisFormationIsEnemy = enemy;
        commander.speed = 3;
        commander.maxDistance = enemy ? 3 : 7;
        commander.moveDirection = Make("MoveDirection", go.transform).transform;
        var shooters = new[] { false, true, false };
        // Taken from the same array that drives the loop, so the count equals the number of units
        // created.
        commander.enemies = shooters.Length;
        for (int i = 0; i < shooters.Length; i++)
        {
            // (i - 1) * 1.5 puts the slots at x -1.5, 0 and 1.5.
            var slot = Make("Slot" + i, go.transform, new Vector3((i - 1) * 1.5f, 0, 0)).transform;
            // Each unit is created under the formation at its slot's local position, so it starts
            // on its slot.
            var unit = Unit(go.transform, slot.localPosition, enemy, shooters[i], shell);
            unit.objetive = unit.formationObjetive = slot;
            unit.directionReference = go.transform;
            unit.iaCommanderScript = commander;
        }
        return Engine.Prefab(go);
    }

    /// <summary>
    /// A vehicle is an Enemy-tagged body on EnemyLayer with mass 100 and a collider of radius 1. It
    /// is not an IA, which is why Program's NearestEnemy adds vehicles separately.
    /// </summary>
    static GameObject Vehicle(Rigidbody shell)
    {
        var go = Make("Vehicle", tag: "Enemy", layer: EnemyLayer);
        var body = go.AddComponent<Rigidbody>();
        body.mass = 100;
        body.drag = 1;
        var vehicle = Sphere<Vehicle>(go, 1);
        vehicle.moveDirection = Make("MoveDirection", go.transform).transform;
        vehicle.moveDirectionShot = Make("MoveDirectionShot", go.transform).transform;
        vehicle.maxVelocity = 3;
        vehicle.maxDistance = 9;
        vehicle.rotationSpeed = 2;
        vehicle.groundMask = 1 << GroundLayer;
        vehicle.rayGroundLenght = 1.2f;
        vehicle.bullet = shell;
        vehicle.numberBurtsFire = 3;
        vehicle.cadencyMin = 3;
        vehicle.cadencyMax = 4;
        vehicle.turretTrans = Make("Turret", go.transform, new Vector3(0, 0.8f, 0)).transform;
        vehicle.turreDirectionShot = Make("TurretAim", go.transform, new Vector3(0, 0.8f, 0)).transform;
        // The cannon is a child of the turret, so it swings whenever turretTrans turns, sitting
        // 1.6 ahead and 0.4 above it.
        vehicle.weaponCannon = Make("Cannon", vehicle.turretTrans, new Vector3(0, 0.4f, 1.6f)).transform;
        vehicle.shotSound = go.AddComponent<AudioSource>();
        vehicle.rotationTurretSpeed = 3;
        vehicle.DetectionRange = 15;
        vehicle.mask = 1 << 0 | 1 << CapsuleLayer | 1 << PlayerLayer | 1 << BarricadeLayer;
        vehicle.health = 6;
        return Engine.Prefab(go);
    }

    /// <summary>
    /// The trap sits on DraggableLayer, the layer CameraFollow's objetiveDraggableLayer mask
    /// covers. Its fire area is a child trigger of radius 2 tagged Fire, and its trapHealth is 6.
    /// </summary>
    static GameObject Trap()
    {
        var go = Make("FireTrap", tag: "Trap", layer: DraggableLayer);
        var trap = Sphere<Trap>(go, 2, true);
        trap.trapHealth = 6;
        trap.activeParticles = Make("Flames", go.transform).AddComponent<ParticleSystem>();
        trap.activeParticles.Play();
        trap.damageRange = Make("FireArea", go.transform, tag: "Fire", layer: EffectsLayer);
        var area = trap.damageRange.AddComponent<SphereCollider>();
        area.radius = 2;
        area.isTrigger = true;
        trap.dragIndicator = Make("DragIndicator", go.transform);
        return Engine.Prefab(go);
    }
}
