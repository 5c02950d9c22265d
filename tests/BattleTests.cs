/*
 * Checks the battle loop as the player meets it: pausing and quitting, the opening display and
 * allied reinforcements, enemy rounds with their spawn order and end conditions, the stay, end and
 * lost menus with their interstitials, purchases, barricade and trap wear, and camera follow with
 * trap dragging. Every test starts with Battle(), then advances time through Engine.Run,
 * Engine.Frame or Engine.RunUntil and asserts on the shared game object and on components found in
 * the scene. Three helpers read the drag indicators, read the stay music on Save, and clear the
 * field of enemies between steps.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleTests : GameTest
{
    /// <summary>
    /// True when every barricade and every trap has its drag indicator in the given state; because
    /// All is true on an empty sequence, with no trap bought only the barricades decide the result.
    /// </summary>
    static bool Indicators(bool on) => Find<Barricade>().All(b => b.dragIndicator.activeSelf == on) && Find<Trap>().All(t => t.dragIndicator.activeSelf == on);
    /// <summary>
    /// Music of the stay phase, read from the AudioSource on Save's object.
    /// </summary>
    static AudioSource StayMusic => Save.GetComponent<AudioSource>();

    /// <summary>
    /// Ends the current wave: every unit under the "Enemy" tag is killed and each vehicle takes six
    /// Damage calls, then one frame runs before returning, so the caller's asserts see the state
    /// after that frame.
    /// </summary>
    static void KillEveryEnemy()
    {
        foreach (var unit in Units("Enemy")) Kill(unit);
        foreach (var vehicle in Find<Vehicle>())
            for (int i = 0; i < 6; i++) vehicle.Damage();
        Engine.Frame();
    }

    [Fact]
    public void J5_PauseFreezesGameTimeAndNoPauseResumesIt()
    {
        Battle();
        game.Pause();
        // Time.time is captured while paused; a full second of engine time must leave it
        // unchanged.
        float t = Time.time;
        Engine.Run(1);
        Assert.Equal(t, Time.time);
        game.NoPause();
        Engine.Run(1);
        // After NoPause, one second of running must move game time forward by more than 0.9.
        Assert.True(Time.time > t + 0.9f);
        // ExitGame must end in Application.Quit, which only sets quitRequested.
        game.ExitGame();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J6_StartShowsRoundCreditsHealthAndSpawnsAlliesOneASecondAtDistinctPoints()
    {
        Battle();
        // Right after Battle() the round display reads 0 of 2 and the health bar is full at 20 of
        // 20.
        Assert.Equal("0 / 2", game.roundText.text);
        Assert.Equal(20, game.playerHealth.maxValue);
        Assert.Equal(20, game.playerHealth.value);
        // Credits read 100 by 0.6 s, yet no allied formation has spawned then: none at 0.6 s, one
        // at 1.0 s and two by 4.0 s.
        Engine.Run(0.6f);
        Assert.Equal("100", game.creditsText.text);
        Assert.Equal(0, game.alliedFormationsGenerated);
        Engine.Run(0.4f);
        Assert.Equal(1, game.alliedFormationsGenerated);
        Engine.Run(3);
        Assert.Equal(2, game.alliedFormationsGenerated);
        // Exactly one allied spawn point is left in the free list; removing it from all points
        // must leave the two that were used, so the two formations took distinct points.
        var unused = Assert.Single(game.generationPosAlliedList);
        var spawned = game.generationPosAllied.Where(p => p != unused).ToArray();
        Assert.Equal(2, spawned.Length);
    }

    [Fact]
    public void J7_ARoundSpawnsItsQuotaAndEndsWhenTheLastEnemyFormationIsGone()
    {
        Battle();
        // Starting a round shows round 1 of 2, hides the stay menu and turns off every drag
        // indicator.
        game.StartRound();
        Assert.Equal("1 / 2", game.roundText.text);
        Assert.False(game.stayMenu.activeSelf);
        Assert.True(Indicators(false));
        // By 2.1 s one enemy formation has come, and killing it does not bring the stay menu back.
        Engine.Run(2.1f);
        Assert.Equal(1, game.enemyFormationsGenerated);
        KillEveryEnemy();
        Assert.False(game.stayMenu.activeSelf);
        // Four more seconds later the counter reads 1 again; during the round the combat music
        // sits at 0.5 and the stay music is silent.
        Engine.Run(4);
        Assert.Equal(1, game.enemyFormationsGenerated);
        Assert.Equal(0.5f, game.combatMusic.volume, 3);
        Assert.False(StayMusic.isPlaying);

        // Clearing this wave ends the round: the stay menu and drag indicators return, the stay
        // music starts and three allied spawn points are free again.
        KillEveryEnemy();
        Assert.True(game.stayMenu.activeSelf);
        Assert.True(Indicators(true));
        Assert.True(StayMusic.isPlaying);
        Assert.Equal(3, game.generationPosAlliedList.Count);
        // Within a second the combat music is down to 0; the interstitial is not shown at 1 s but
        // is by 3.1 s, and one allied formation has spawned for the break.
        Engine.Run(1);
        Assert.Equal(0, game.combatMusic.volume);
        Assert.Equal(0, EasyGoogleMobileAds.GetInterstitialManager().shown);
        Engine.Run(2.1f);
        Assert.Equal(1, EasyGoogleMobileAds.GetInterstitialManager().shown);
        Assert.Equal(1, game.alliedFormationsGenerated);
    }

    [Fact]
    public void J7_AfterTheLastRoundTheEndGameMenuAndAnInterstitialShow()
    {
        Battle();
        // A one-entry list makes this the last round: endGameState is already true at 4.1 s,
        // clearing the field keeps the stay menu hidden, and the end game menu and one
        // interstitial follow within 3 s.
        game.maxGenerationEnemies = new[] { 1 };
        game.StartRound();
        Engine.Run(4.1f);
        Assert.True(game.endGameState);
        KillEveryEnemy();
        Assert.False(game.stayMenu.activeSelf);
        Engine.Run(3);
        Assert.True(game.endGameMenu.activeSelf);
        Assert.Equal(1, EasyGoogleMobileAds.GetInterstitialManager().shown);
    }

    [Fact]
    public void J7_OnlyAnEnemyFormationThatLosesItsLastUnitLeavesTheCountAndChecksTheRound()
    {
        Battle();
        // One prefab and one formation per round keep a single enemy commander on the field.
        game.enemiesFormationsPrefab = new[] { game.enemiesFormationsPrefab[0] };
        game.maxGenerationEnemies = new[] { 1, 1 };
        game.StartRound();
        Engine.Run(4.1f);
        var enemy = Find<IACommander>().Single(c => c.thisFormationIsEnemy);
        // An allied formation spawned far away loses three units; those losses must not change the
        // enemy count.
        var allied = Spawn(game.alliedPrefab[0], new Vector3(40, 0.5f, 40))[0].iaCommanderScript;
        for (int i = 0; i < 3; i++) allied.LossEntity();
        // The enemy commander loses a first and a second unit and the count stays 1; only the
        // third loss brings it to 0 and opens the stay menu.
        enemy.LossEntity();
        enemy.LossEntity();
        Assert.Equal(1, game.enemyFormationsGenerated);
        Assert.False(game.stayMenu.activeSelf);
        enemy.LossEntity();
        Assert.Equal(0, game.enemyFormationsGenerated);
        Assert.True(game.stayMenu.activeSelf);
    }

    [Fact]
    public void J7_EnemySpawnPointsAreUsedInTurnAndWrap()
    {
        Battle();
        // Four formations from one prefab in one round, so each spawn can be waited for in turn.
        game.maxGenerationEnemies = new[] { 4 };
        game.enemiesFormationsPrefab = new[] { game.enemiesFormationsPrefab[0] };
        game.StartRound();
        var points = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // The loop waits for each new formation, then matches the newest commander's position
            // to a spawn point within 0.1.
            Engine.RunUntil(() => game.enemyFormationsGenerated > i, 3);
            var spawned = Find<IACommander>().Last().transform.position;
            points[i] = game.generationPosEnemies.Single(p => Vector3.Distance(p.position, spawned) < 0.1f);
        }
        // The points used are indexes 0, 1, 2 and then 0 again, so the fourth spawn wraps to the
        // first point.
        Assert.Equal(new[] { 0, 1, 2, 0 }, points.Select(p => System.Array.IndexOf(game.generationPosEnemies, p)));
    }

    [Fact]
    public void J8_AtZeroHealthTheHeroDiesOnceAndTheLostGameMenuThenAnInterstitialFollow()
    {
        Battle();
        // Each of 20 hits lowers the bar by one: 19 after the first, down to 0 after the
        // twentieth.
        for (int i = 19; i >= 0; i--)
        {
            hero.Damage();
            Assert.Equal(i, game.playerHealth.value);
        }
        // A hit at zero must not start a second death, so Death1 appears once.
        hero.Damage();
        Assert.Single(hero.anim.triggers, t => t == "Death1");
        // The hero object is gone by 2.9 s, but the lost game menu shows only between 2.9 and 3.1
        // s, and the interstitial comes within the next 3 s.
        Engine.Run(2.9f);
        Assert.False(hero);
        Assert.False(game.lostGameMenu.activeSelf);
        Engine.Run(0.2f);
        Assert.True(game.lostGameMenu.activeSelf);
        Engine.Run(3);
        Assert.Equal(1, EasyGoogleMobileAds.GetInterstitialManager().shown);
    }

    [Fact]
    public void J9_APurchaseWithinTheCreditsAppearsAtTheHeroAndCostsItsPrice()
    {
        Battle();
        Engine.Run(0.6f);
        // A bought trap appears at the hero's position.
        hero.transform.position = new Vector3(3, 0.5f, 2);
        game.PurchaseTrap(0);
        var trap = Assert.Single(Find<Trap>());
        Assert.Equal(hero.transform.position, trap.transform.position);
        // Worked prices: 100 minus a trap minus a reinforcement leaves 30, and later 40 minus a
        // trap leaves 0, so a trap costs 40 and a reinforcement 30.
        game.PurchaseReinforcement(0);
        Assert.Equal("30", game.creditsText.text);
        // With 30 credits the trap purchase is refused: no new trap and the credits are unchanged.
        game.PurchaseTrap(0);
        Assert.Single(Find<Trap>());
        Assert.Equal(30, game.credits);

        game.credits = 40;
        game.PurchaseTrap(0);
        Assert.Equal("0", game.creditsText.text);
        Assert.Equal(2, Find<Trap>().Length);
    }

    [Fact]
    public void J18_ABarricadeLosesAPointAHitAndGoesAtZero()
    {
        Battle();
        var barricade = Find<Barricade>()[0];
        // Nine hits keep the barricade active and the tenth deactivates it; its drag indicator can
        // still be toggled afterwards.
        for (int i = 0; i < 9; i++) barricade.Damage();
        Assert.True(barricade.gameObject.activeSelf);
        barricade.Damage();
        Assert.False(barricade.gameObject.activeSelf);
        barricade.DissableDragIndicator();
        Assert.False(barricade.dragIndicator.activeSelf);
        barricade.ActivateDragIndicator();
        Assert.True(barricade.dragIndicator.activeSelf);
    }

    [Fact]
    public void J19_ATrapLosesAPointPerSecondOfEnemiesFasterWithTwoAndGoesOutAtZero()
    {
        Battle();
        game.PurchaseTrap(0);
        var trap = Find<Trap>()[0];
        var enemies = Spawn(game.enemiesFormationsPrefab[0], new Vector3(40, 0.5f, 40));
        // Kinematic bodies keep the enemies where the test places them.
        foreach (var e in enemies) e.rb.isKinematic = true;
        // One enemy beside the trap for 1.05 s leaves trapHealth at 5; a second enemy on the other
        // side takes two points in the next 1.05 s, down to 3.
        enemies[0].transform.position = trap.transform.position + new Vector3(1, 0, 0);
        Engine.Run(1.05f);
        Assert.Equal(5, trap.trapHealth);
        enemies[1].transform.position = trap.transform.position - new Vector3(1, 0, 0);
        Engine.Run(1.05f);
        Assert.Equal(3, trap.trapHealth);
        // At 1, two enemies drain the last point within 0.55 s; at 0 the particles stop and the
        // damage range is switched off.
        trap.trapHealth = 1;
        Engine.Run(0.55f);
        Assert.Equal(0, trap.trapHealth);
        Assert.False(trap.activeParticles.isPlaying);
        Assert.False(trap.damageRange.activeSelf);
        trap.DissableDragIndicator();
        Assert.False(trap.dragIndicator.activeSelf);
        trap.ActivateDragIndicator();
        Assert.True(trap.dragIndicator.activeSelf);
    }

    [Fact]
    public void J20_TheCameraFollowsAndBetweenRoundsThePointerDragsATrapOntoTheGround()
    {
        Battle();
        var rig = Find<CameraFollow>()[0];
        // Moving the hero to x 4 pulls the rig part of the way in 0.1 s and to within 0.1 of 4
        // after 3 s more.
        hero.transform.position = new Vector3(4, 0.5f, 0);
        Engine.Run(0.1f);
        Assert.InRange(rig.transform.position.x, 0.1f, 3.9f);
        Engine.Run(3);
        Assert.InRange(rig.transform.position.x, 3.9f, 4.1f);

        game.PurchaseTrap(0);
        var trap = Find<Trap>()[0].transform;
        var cam = Camera.main;
        // Pressing on the trap's screen position selects it in one frame; moving to the screen
        // point of (8, 0, 3) then puts it there at height 0.8.
        Input.mousePosition = cam.WorldToScreenPoint(trap.position);
        Input.SetButton("Fire1", true);
        Engine.Frame();
        Input.mousePosition = cam.WorldToScreenPoint(new Vector3(8, 0, 3));
        Engine.Frame();
        Assert.Equal(new Vector3(8, 0.8f, 3), trap.position);
        // Releasing Fire1 clears selectedTrap.
        Input.SetButton("Fire1", false);
        Engine.Frame();
        Assert.Null(rig.selectedTrap);

        // With pcControls off the same drag is done with a single touch, and an empty touches
        // array ends it.
        rig.pcControls = false;
        Input.touches = new[] { new Touch { position = cam.WorldToScreenPoint(trap.position) } };
        Engine.Frame();
        Input.touches = new[] { new Touch { position = cam.WorldToScreenPoint(new Vector3(6, 0, 3)) } };
        Engine.Frame();
        Assert.Equal(new Vector3(6, 0.8f, 3), trap.position);
        Input.touches = new Touch[0];
        Engine.Frame();
        Assert.Null(rig.selectedTrap);
    }

    [Fact]
    public void J20_NoTrapIsMovedDuringARound()
    {
        Battle();
        game.PurchaseTrap(0);
        var trap = Find<Trap>()[0].transform;
        var start = trap.position;
        // Once a round has started, the same press and drag leave the trap at its start position.
        game.StartRound();
        Input.mousePosition = Camera.main.WorldToScreenPoint(trap.position);
        Input.SetButton("Fire1", true);
        Engine.Frame();
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(8, 0, 3));
        Engine.Frame();
        Assert.Equal(start, trap.position);
    }
}
