/*
 * Checks combat one behavior at a time: hero movement under axis, pointer and touch input, melee
 * swings and combos, allied recruitment into the hero's formation, unit targeting, death and fire
 * damage, enemy commanders, the raider, the vehicle and its shells, and a Test component that
 * launches copies of a ball. All tests but the last begin from Battle(), directly or through
 * RaiderFacingTheHero; the last builds its own scene 3 through Engine.RegisterScene. Input goes
 * through CnInputManager, Input and Press, time through Engine.Run and Engine.Frame, and private
 * flags are read with Get.
 */
using System.Linq;
using CnControls;
using UnityEngine;
using Xunit;

public class CombatTests : GameTest
{
    /// <summary>
    /// The first formation prefab serves as the foot enemy formation and the second as the vehicle;
    /// EnemyShell is that vehicle's bullet body.
    /// </summary>
    static GameObject EnemyFormation => game.enemiesFormationsPrefab[0];
    static GameObject VehiclePrefab => game.enemiesFormationsPrefab[1];
    static Rigidbody EnemyShell => VehiclePrefab.GetComponent<Vehicle>().bullet;
    /// <summary>
    /// Yaw in degrees: facing +x reads about 90, -z about 180 and -x about 270.
    /// </summary>
    static float Yaw(Transform t) => t.eulerAngles.y;

    /// <summary>
    /// Puts the hero 5 units on the raider's -x side and runs 0.6 s, so callers can assert on the
    /// raider's target right away.
    /// </summary>
    static Enemy RaiderFacingTheHero()
    {
        Battle();
        hero.transform.position = Scenes.raider.transform.position + new Vector3(-5, 0, 0);
        Engine.Run(0.6f);
        return Scenes.raider;
    }

    [Fact]
    public void J10_TheHeroTurnsTowardTheAxesMovesUnderMaxVelocityAndSlowsToAStop()
    {
        Battle();
        // Full horizontal axis for 100 frames: the hero must pass x 5, face +x (yaw 88 to 92) and
        // peak between 1 below and 2 above maxVelocity.
        CnInputManager.SetAxis("Horizontal", 1);
        float top = 0;
        for (int i = 0; i < 100; i++)
        {
            Engine.Frame();
            top = System.Math.Max(top, hero.rb.velocity.magnitude);
        }
        Assert.True(hero.transform.position.x > 5);
        Assert.InRange(Yaw(hero.transform), 88, 92);
        Assert.InRange(top, hero.maxVelocity - 1, hero.maxVelocity + 2);
        // Releasing the axis must bring the speed below 0.01 within 0.3 s.
        CnInputManager.SetAxis("Horizontal", 0);
        Engine.Run(0.3f);
        Assert.True(hero.rb.velocity.magnitude < 0.01f);
        // Holding Fire1 with the pointer ahead does not block axis movement; the vertical axis
        // still gives a +z speed above 1.
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(6, 0, 0));
        Input.SetButton("Fire1", true);
        CnInputManager.SetAxis("Vertical", 1);
        Engine.Run(0.5f);
        Assert.True(hero.rb.velocity.z > 1);
    }

    [Fact]
    public void J10_WithRaycastControlsATouchMovesTheHeroTowardThePointer()
    {
        Battle();
        // In raycast mode a touch moves the hero toward the pointer's ground point at (6, 0, 0);
        // with no touch it stops, and the vertical axis alone no longer moves it.
        hero.pcControl = false;
        hero.raycastControls = true;
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(6, 0, 0));
        Input.touches = new[] { new Touch() };
        Engine.Run(0.5f);
        Assert.True(hero.transform.position.x > 0.5f);
        Input.touches = new Touch[0];
        Engine.Run(0.3f);
        Assert.True(hero.rb.velocity.magnitude < 0.01f);
        CnInputManager.SetAxis("Vertical", 1);
        Engine.Run(0.3f);
        Assert.True(hero.rb.velocity.magnitude < 0.01f);
    }

    [Fact]
    public void J11_ASwingHitsWhatIsInFrontWithParticlesDamageAndSound()
    {
        Battle();
        // A vehicle and the second unit of a formation both stand in front of the hero; one Press
        // must hit both within 0.2 s, leaving the unit at 2 and the vehicle at 5, with both hit
        // particles and the swing sound playing.
        var vehicle = Object.Instantiate(VehiclePrefab, new Vector3(-1.5f, 1, 2.5f), Quaternion.identity).GetComponent<Vehicle>();
        var unit = Spawn(EnemyFormation, new Vector3(0, 0.5f, 2))[1];
        Press();
        Engine.Run(0.2f);
        Assert.Equal(2, unit.health);
        Assert.Equal(5, vehicle.health);
        Assert.True(hero.hitParticles[0].isPlaying && hero.hitParticles[1].isPlaying);
        Assert.True(hero.anim.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void J11_TheLastHitOfAFullComboPushesAlongTheFacingAndStunsUntilLanding()
    {
        Battle();
        var unit = Spawn(EnemyFormation, new Vector3(0, 0.5f, 2))[1];
        // Health 20 leaves room for a whole combo: three presses 0.33 s apart take it to 14, six
        // points in all.
        unit.health = 20;
        for (int i = 0; i < 3; i++)
        {
            Press();
            Engine.Run(0.33f);
        }
        Engine.Run(0.1f);
        Assert.Equal(14, unit.health);
        // The last hit stuns the unit, lifts it above 0.8 and pushes it along +z, the hero's
        // facing; after 1.5 s it is grounded but still stunned, and 1.5 s later the stun has
        // ended.
        Assert.True(Get<bool>(unit, "stunned"));
        Assert.True(unit.transform.position.y > 0.8f);
        Assert.True(unit.rb.velocity.z > 3);
        Engine.Run(1.5f);
        Assert.True(unit.inGround);
        Assert.True(Get<bool>(unit, "stunned"));
        Engine.Run(1.5f);
        Assert.False(Get<bool>(unit, "stunned"));
    }

    [Fact]
    public void J11_AComboStopsAtComboMaxAndLocksOut05sOr11sAfterMoreThanTwoHits()
    {
        Battle();
        // Four presses 0.33 s apart: the fourth is ignored, so numberCombo and the count of
        // Attack4Combo triggers both stop at 3.
        for (int i = 0; i < 4; i++)
        {
            Press();
            Engine.Run(0.33f);
        }
        Assert.Equal(3, hero.numberCombo);
        Assert.Equal(3, hero.anim.triggers.Count(t => t == "Attack4Combo"));
        // Counted from the end of the loop, canMelee is still false at 0.3 s and 0.9 s and true
        // again at 1.1 s.
        Engine.Run(0.3f);
        Assert.False(hero.canMelee);
        Engine.Run(0.6f);
        Assert.False(hero.canMelee);
        Engine.Run(0.2f);
        Assert.True(hero.canMelee);

        // A single press then keeps melee locked at 1.0 s, frees it by 1.15 s and resets
        // numberCombo to 0.
        Press();
        Engine.Run(0.6f);
        Assert.False(hero.canMelee);
        Engine.Run(0.4f);
        Assert.False(hero.canMelee);
        Engine.Run(0.15f);
        Assert.True(hero.canMelee);
        Assert.Equal(0, hero.numberCombo);
    }

    [Fact]
    public void J12_AnAlliedUnitAloneInRangeTakesTheFirstFreeSlotThenFollowsItAndTheHerosFacing()
    {
        Battle();
        // The ally spawns far off; with slot 0 marked taken, it is moved next to the hero.
        var unit = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40))[0];
        hero.formationMeleeScript.CategoryComprobator0[0] = true;
        unit.transform.position = new Vector3(0, 0.5f, 2);
        // Within 0.4 s it is recruited, moved to layer 0 and given formationNumber 1, the first
        // free slot, which is then marked taken.
        Engine.Run(0.4f);
        Assert.True(unit.recuted);
        Assert.Equal(0, unit.gameObject.layer);
        Assert.Equal(1, unit.formationNumber);
        Assert.True(hero.formationMeleeScript.CategoryComprobator0[1]);

        // After the hero walks along +x for 0.5 s and stops, six seconds bring the unit within 2.5
        // of its slot and turn it to the hero's facing, yaw 80 to 100.
        CnInputManager.SetAxis("Horizontal", 1);
        Engine.Run(0.5f);
        CnInputManager.SetAxis("Horizontal", 0);
        Engine.Run(6);
        Assert.True(Vector3.Distance(unit.transform.position, unit.formationObjetive.position) < 2.5f);
        Assert.InRange(Yaw(unit.transform), 80, 100);
    }

    [Fact]
    public void J13_UnitsFindEnemiesOnTheirMaskGoToThemAndHitThroughTheAnimationEvent()
    {
        Battle();
        // Two formations 3 units apart along z: within 0.6 s the first unit on each side targets a
        // unit of the other.
        var allies = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40));
        var enemies = Spawn(EnemyFormation, new Vector3(40, 0.5f, 43));
        float start = Vector3.Distance(allies[0].transform.position, enemies[0].transform.position);
        Engine.Run(0.6f);
        Assert.Contains(allies[0].objetive, enemies.Select(e => e.transform));
        Assert.Contains(enemies[0].objetive, allies.Select(a => a.transform));
        // After 3 s more the ally is closer to its target than the starting gap, an Attack trigger
        // has fired and the enemies' summed health is below 12.
        Engine.Run(3);
        Assert.True(Vector3.Distance(allies[0].transform.position, allies[0].objetive.position) < start);
        Assert.Contains(allies[0].anim.triggers, t => t.StartsWith("Attack"));
        Assert.True(enemies.Sum(e => e.health) < 12);
    }

    [Fact]
    public void J13_AUnitDiesOnceFreeingItsSlotTellingItsCommanderAndPayingOnce()
    {
        Battle();
        Engine.Run(0.6f);
        // Damage, PlayerGiveDamage and PlayerGiveHeavyDamage on an already killed unit must not
        // count again: credits go from 100 to 110 once, the commander's enemies reads 2 and Death1
        // fires once.
        var enemy = Spawn(EnemyFormation, new Vector3(40, 0.5f, 40))[0];
        Kill(enemy);
        enemy.Damage();
        enemy.PlayerGiveDamage();
        enemy.PlayerGiveHeavyDamage(hero.directionReference);
        Assert.Equal("110", game.creditsText.text);
        Assert.Equal(2, enemy.iaCommanderScript.enemies);
        Assert.Single(enemy.anim.triggers, t => t == "Death1");
        // The dead unit is destroyed within 2.1 s.
        Engine.Run(2.1f);
        Assert.False(enemy);

        // A recruited ally takes slot 0; killing it with anim cleared frees the slot and pays
        // nothing, so credits stay at 110.
        var ally = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40))[0];
        ally.transform.position = new Vector3(0, 0.5f, 2);
        Engine.Run(0.4f);
        Assert.True(hero.formationMeleeScript.CategoryComprobator0[0]);
        ally.anim = null;
        Kill(ally);
        Assert.False(hero.formationMeleeScript.CategoryComprobator0[0]);
        Assert.Equal(110, game.credits);
    }

    [Fact]
    public void J13_FireBurnsEnemiesAndSmokeAlliesAndEachBurnSlowsFor3s()
    {
        Battle();
        game.PurchaseTrap(0);
        var trap = Find<Trap>()[0];
        // Trap and units are moved apart, and kinematic bodies keep the units where the test puts
        // them.
        trap.transform.position = new Vector3(30, 0.5f, 30);
        var enemy = Spawn(EnemyFormation, new Vector3(60, 0.5f, 60))[0];
        var ally = Spawn(game.alliedPrefab[0], new Vector3(60, 0.5f, 60))[0];
        enemy.rb.isKinematic = ally.rb.isKinematic = true;
        enemy.transform.position = trap.transform.position;
        // First frame on the fire: health drops to 3 and maxVelocity to 2; the next point goes
        // only between 0.9 and 1.1 s, one burn per second.
        Engine.Frame();
        Assert.Equal(3, enemy.health);
        Assert.Equal(2, enemy.maxVelocity);
        Engine.Run(0.9f);
        Assert.Equal(3, enemy.health);
        Engine.Run(0.2f);
        Assert.Equal(2, enemy.health);
        // Off the fire for 3.1 s, the enemy is back to maxVelocity 3.5, while the ally standing on
        // the same trap still has health 5.
        enemy.transform.position = new Vector3(50, 0.5f, 50);
        ally.transform.position = trap.transform.position;
        Engine.Run(3.1f);
        Assert.Equal(3.5f, enemy.maxVelocity);
        Assert.Equal(5, ally.health);

        // A shell landing beside the ally burns it to 4 and slows it to 2.
        ally.transform.position = new Vector3(20, 0.5f, 20);
        Object.Instantiate(EnemyShell, new Vector3(20, 3, 21), Quaternion.identity);
        Engine.Run(1);
        Assert.Equal(4, ally.health);
        Assert.Equal(2, ally.maxVelocity);
    }

    [Fact]
    public void J14_ACommanderMovesItsFormationTowardTheHeroUntilMaxDistanceFacingHim()
    {
        Battle();
        // The commander starts 20 units along z; after 1 s it is about 3 units closer and faces -z
        // (yaw near 180), and after 8 s more its distance settles within 0.1 of maxDistance.
        var commander = Spawn(EnemyFormation, new Vector3(0, 0.5f, 20))[0].iaCommanderScript;
        Engine.Run(1);
        Assert.InRange(commander.transform.position.z, 16.5f, 17.5f);
        Assert.InRange(Yaw(commander.transform), 175, 185);
        Engine.Run(8);
        Assert.InRange(commander.distance, commander.maxDistance - 0.1f, commander.maxDistance + 0.1f);
    }

    [Fact]
    public void J15_TheRaiderTargetsTheHeroInRangeTurnsShootsHitsAndDiesOnceInFire()
    {
        var raider = RaiderFacingTheHero();
        // The raider targets the hero, turns to face -x toward him within 3 s, fires Bullet
        // objects and lowers his health.
        Assert.Same(hero.transform, raider.objetive);
        Engine.Run(3);
        Assert.InRange(Yaw(raider.transform), 265, 275);
        Assert.NotEmpty(Find<Bullet>());
        Assert.True(hero.health < 20);

        // With the hero only 1.5 units away, the raider moves along +x, away from him.
        hero.transform.position = raider.transform.position + new Vector3(-1.5f, 0, 0);
        Engine.Run(0.2f);
        Assert.True(raider.GetComponent<Rigidbody>().velocity.x > 0);
        hero.transform.position = raider.transform.position + new Vector3(-5, 0, 0);
        // A trap placed under the raider kills it within 2.1 s; a later Damage does not repeat
        // Death1, and the object is gone 2 s after.
        game.PurchaseTrap(0);
        Find<Trap>()[0].transform.position = raider.transform.position;
        Engine.Run(2.1f);
        Assert.True(raider.death);
        raider.Damage();
        Assert.Single(raider.anim.triggers, t => t == "Death1");
        Engine.Run(2);
        Assert.False(raider);
    }

    [Fact]
    public void J15_FinalMeleeAttackHurtsAnIAOnLayer0TheHeroOnLayer11AndNothingElse()
    {
        var raider = RaiderFacingTheHero();
        var units = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40));
        // Health reads 5 after the first call, with the ally on its spawned layer, and 4 only
        // after its layer is set to 0; the shot sound plays either way, and aimed at the hero the
        // attack takes him from 20 to 19.
        raider.objetive = units[0].transform;
        raider.FinalMeleeAttack();
        Assert.Equal(5, units[0].health);
        Assert.True(raider.shotSound.isPlaying);
        units[0].gameObject.layer = 0;
        raider.FinalMeleeAttack();
        Assert.Equal(4, units[0].health);
        raider.objetive = hero.transform;
        raider.FinalMeleeAttack();
        Assert.Equal(19, hero.health);
    }

    [Fact]
    public void J16_TheVehicleDrivesToTheHeroBrakesAndFiresBurstsOfShells()
    {
        Battle();
        // Starting 30 units along z, the vehicle is past z 25 and moving within 4 s; 12 s later it
        // has stopped between 6 and maxDistance from the hero, nearly still, with at least three
        // shells fired.
        var vehicle = Object.Instantiate(VehiclePrefab, new Vector3(0, 1, 30), Quaternion.identity).GetComponent<Vehicle>();
        Engine.Run(4);
        Assert.True(vehicle.transform.position.z < 25);
        Assert.True(vehicle.moving);
        Engine.Run(12);
        Assert.False(vehicle.moving);
        Assert.InRange(vehicle.distance, 6, vehicle.maxDistance);
        Assert.True(vehicle.rb.velocity.magnitude < 0.5f);
        Assert.True(Find<Bullet>().Length >= 3);
    }

    [Fact]
    public void J17_AShellSpinsTurnsSolidAndOnLandingStopsLightsUpAndTurnsOnItsDamageRange()
    {
        Battle();
        // Eight shells dropped from height 3, 3 units apart; by 0.3 s every rotator has turned,
        // while the collider is a trigger and the damage range and light are off.
        var shells = Enumerable.Range(0, 8).Select(i => Object.Instantiate(EnemyShell, new Vector3(20 + 3 * i, 3, 20), Quaternion.identity).GetComponent<Bullet>()).ToArray();
        var bullet = shells[0];
        var shell = bullet.gameObject;
        Engine.Run(0.3f);
        Assert.All(shells, b => Assert.NotEqual(Quaternion.identity.eulerAngles, b.rotator.eulerAngles));
        Assert.True(shell.GetComponent<SphereCollider>().isTrigger);
        Assert.False(bullet.damageRange.enabled);
        Assert.False(bullet.lightEffect.gameObject.activeSelf);
        // By 0.9 s the first shell rests at height 0.15 to 0.25: trail stopped, light on, damage
        // range enabled with radius equal to range, particles and sound playing.
        Engine.Run(0.6f);
        Assert.False(bullet.trailPartciles.isPlaying);
        Assert.True(bullet.lightEffect.gameObject.activeSelf);
        Assert.True(bullet.damageRange.enabled);
        Assert.Equal(bullet.range, bullet.damageRange.radius);
        Assert.True(bullet.partciles.isPlaying && bullet.GetComponent<AudioSource>().isPlaying);
        Assert.InRange(shell.transform.position.y, 0.15f, 0.25f);
        Engine.Run(3.9f);
        // The shell is destroyed by 4.8 s after the drop.
        Assert.False(shell);

        // A shell dropped from 3 units above a kinematic unit leaves it at health 3 after 0.8 s.
        var unit = Spawn(EnemyFormation, new Vector3(40, 0.5f, 40))[1];
        unit.rb.isKinematic = true;
        Object.Instantiate(EnemyShell, unit.transform.position + new Vector3(0, 3, 0), Quaternion.identity);
        Engine.Run(0.8f);
        Assert.Equal(3, unit.health);
    }

    [Fact]
    public void J17_AHeldShellIsRetriedEvery5sAndRemoved3sAfterItIsLetGo()
    {
        Battle();
        var shell = Object.Instantiate(EnemyShell, new Vector3(20, 3, 20), Quaternion.identity);
        shell.isKinematic = true;
        var bullet = shell.GetComponent<Bullet>();
        // With grabed set, destroyBullet keeps the shell for 4.9 s; once let go it survives 3.05 s
        // more and is gone by 3.15 s.
        bullet.grabed = true;
        bullet.destroyBullet();
        Engine.Run(4.9f);
        Assert.True(shell);
        bullet.grabed = false;
        Engine.Run(3.05f);
        Assert.True(shell);
        Engine.Run(0.1f);
        Assert.False(shell);
    }

    [Fact]
    public void J23_EachFire1LaunchesACopyOnATwoSecondArcThatLandsOnTheTarget()
    {
        Test harness = null;
        // The builder for scene 3 sets a muzzle at (0, 1, 0) and a target at (10, 0, 6), and
        // registers a ball with a trigger SphereCollider and Rigidbody as the prefab for
        // harness.bullet.
        Engine.RegisterScene(3, () =>
        {
            harness = new GameObject("Harness").AddComponent<Test>();
            harness.pos = new GameObject("Muzzle").transform;
            harness.pos.position = new Vector3(0, 1, 0);
            harness.objetive = new GameObject("Target").transform;
            harness.objetive.position = new Vector3(10, 0, 6);
            var ball = new GameObject("Ball");
            ball.AddComponent<SphereCollider>().isTrigger = true;
            harness.bullet = ball.AddComponent<Rigidbody>();
            Engine.Prefab(ball);
        });
        // LoadScene only sets the pending index; the scene is built at the start of the next
        // frame, so this Frame call must come before harness is used.
        UnityEngine.SceneManagement.SceneManager.LoadScene(3);
        Engine.Frame();
        Press();
        // Read after the press, harness.bullet is the launched copy, which must lie within 0.1 of
        // the target 2 s later.
        var shot = harness.bullet;
        Engine.Run(2);
        Assert.True(Vector3.Distance(shot.transform.position, harness.objetive.position) < 0.1f);
        // A second press must replace harness.bullet with a new copy.
        Press();
        Assert.NotSame(shot, harness.bullet);
    }
}
