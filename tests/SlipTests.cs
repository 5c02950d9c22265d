/*
 * Plays short battle scenes to check recruiting by the player, throwing a caught shell, aiming of
 * the vehicle turret, the counting of vehicle deaths and the level buttons of the battle
 * controller. Each test places units or vehicles by hand and then runs frames until the expected
 * state appears.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The mended slips: each test fails on the first commit's line.</summary>
public class SlipTests : GameTest
{
    static GameObject VehiclePrefab => game.enemiesFormationsPrefab[1];

    [Fact]
    public void DetectCapsules_ScansEveryUnitInRangeAndRecruitsOneAScanWithoutThrowing()
    {
        Battle();
        // The formation spawns far away, and then two of its units are moved to (±1, 0.5, 1), so
        // both are within reach of the scan.
        var units = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40));
        units[0].transform.position = new Vector3(1, 0.5f, 1);
        units[1].transform.position = new Vector3(-1, 0.5f, 1);
        Call(hero, "DetectCapsules");
        Assert.Single(units, u => u.recuted);
        // The first scan recruits only one unit; the second scan picks up the other, which joins
        // the player's formation script.
        Call(hero, "DetectCapsules");
        Assert.True(units[0].recuted && units[1].recuted);
        Assert.Same(hero.formationShotDistanceScript, units[1].formationScript);
    }

    [Fact]
    public void FireProyectilePicked_ThrowsTheCaughtShellAtAnEnemyAndFreesTheHandsWithNobodyInRange()
    {
        Battle();
        var shell = game.enemiesFormationsPrefab[1].GetComponent<Vehicle>().bullet;
        var catcher = Spawn(game.alliedPrefab[0], new Vector3(20, 0.5f, 20))[1];
        var lone = Spawn(game.alliedPrefab[0], new Vector3(-40, 0.5f, -40))[1];
        Spawn(game.enemiesFormationsPrefab[0], new Vector3(20, 0.5f, 36));
        // Kinematic bodies keep both units in place; the enemy formation is 16 units ahead of the
        // catcher in z, and the lone unit has nobody nearby.
        catcher.rb.isKinematic = lone.rb.isKinematic = true;
        var thrown = Object.Instantiate(shell, catcher.transform.position + new Vector3(0, 3, 0), Quaternion.identity);
        var dropped = Object.Instantiate(shell, lone.transform.position + new Vector3(0, 3, 0), Quaternion.identity);
        Assert.True(Engine.RunUntil(() => catcher.bulletGrabed && lone.bulletGrabed, 2));
        Assert.Same(catcher.weaponCannon, thrown.transform.parent);
        Assert.True(Engine.RunUntil(() => !catcher.bulletGrabed, 4));
        Assert.Null(thrown.transform.parent);
        // The shell thrown toward the enemy moves in +z; the unused shell is gone 3.1 s after the
        // lone unit lets go of it.
        Assert.True(thrown.velocity.z > 3);
        Assert.True(Engine.RunUntil(() => !lone.bulletGrabed, 4));
        Engine.Run(3.1f);
        Assert.False(dropped);
    }

    [Fact]
    public void VehicleTurret_TurnsToItsTarget()
    {
        Battle();
        var vehicle = Object.Instantiate(VehiclePrefab, new Vector3(0, 1, 5), Quaternion.identity).GetComponent<Vehicle>();
        var target = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40))[0];
        target.rb.isKinematic = true;
        target.transform.position = new Vector3(10, 0.5f, 5);
        // The target is set by hand with the detection range zeroed. It lies on +x of the vehicle
        // (10 vs 0, same z), so the yaw is atan2(10, 0) = 90°, and 85–95 allows for turning.
        vehicle.DetectionRange = 0;
        vehicle.objetiveToShot = target.transform;
        Engine.Run(2);
        Assert.InRange(vehicle.turretTrans.eulerAngles.y, 85, 95);
    }

    [Fact]
    public void VehicleDamage_AVehicleThatIsTheLastEnemyEndsTheRound()
    {
        Battle();
        game.enemiesFormationsPrefab = new[] { VehiclePrefab };
        // One vehicle formation, with a limit of 1, then 4.1 s for it to appear; six hits must
        // bring the count to 0 and open the stay menu.
        game.maxGenerationEnemies = new[] { 1, 1 };
        game.StartRound();
        Engine.Run(4.1f);
        var vehicle = Find<Vehicle>().Single();
        for (int i = 0; i < 6; i++) vehicle.Damage();
        Assert.Equal(0, game.enemyFormationsGenerated);
        Assert.True(game.stayMenu.activeSelf);
        // The vehicle is destroyed at the end of the frame, so the object then compares false.
        Engine.Frame();
        Assert.False(vehicle);
    }

    [Fact]
    public void VehicleDamage_TwoHitsInTheFrameItDiesCountItOnceAndTheRoundGoesOn()
    {
        Battle();
        game.StartRound();
        var vehicle = Object.Instantiate(VehiclePrefab, new Vector3(0, 1, 30), Quaternion.identity).GetComponent<Vehicle>();
        game.enemyFormationsGenerated = 2;
        vehicle.health = 1;
        // With health 1, two hits in one frame must take the count from 2 to only 1, so the round
        // goes on.
        vehicle.Damage();
        vehicle.Damage();
        Assert.Equal(1, game.enemyFormationsGenerated);
        Assert.False(game.stayMenu.activeSelf);
    }

    [Fact]
    public void GameControllerLevelButtons_WorkFromTheStayMenuBeforeTheFirstRound()
    {
        Battle();
        var first = game;
        // The reload must bring the music volume back to 0.5 and make a new controller for scene
        // 1.
        Save.GetComponent<AudioSource>().volume = 0.2f;
        game.RestarLevel();
        Engine.Frame();
        Assert.NotSame(first, game);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(0.5f, Save.GetComponent<AudioSource>().volume);
        game.ChangeLevel(0);
        Engine.Frame();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }
}
