/*
 * Drives the example's scenes end to end. Each test loads a scene through Program.Load, moves and
 * clicks the pointer through InputSystem, and advances time with Program.Wait. It then checks
 * objects, materials and the lines printed to a captured console. Engine objects, time, input
 * values and registered scenes are static and shared, so tests run one at a time, and each scene
 * load destroys what an earlier test left. xUnit builds a new instance per test, so printed counts
 * cover only the current test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Characters;
using Cutscene;
using Items;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The tests drive the example's own scenes as the example does.
public class GameTests
{
    private readonly StringWriter _output = new();

    public GameTests()
    {
        // Everything printed lands in this test's own writer, including the stubs' sfx, trigger
        // and scene lines.
        Console.SetOut(_output);
        // Main never runs under the tests, so the scene builders are registered here.
        Program.RegisterScenes();
    }

    /// <summary>
    /// The argument is a regular expression counted over all output so far, so "trigger
    /// ClickToOpen" also matches "Book trigger ClickToOpen".
    /// </summary>
    private int Printed(string line) => Regex.Matches(_output.ToString(), line).Count;

    private static GameObject Named(string name) => Engine.objects.First(o => o.name == name);

    private static MagicBubble LoadLevel()
    {
        Program.Load("Level");
        return Object.FindFirstObjectByType<MagicBubble>();
    }

    /// <summary>
    /// The pointer is placed before the press so the drag starts at (100, 100), then moved by the
    /// drag after it; the button stays down.
    /// </summary>
    private static void Press(float dragX, float dragY)
    {
        InputSystem.Move(Program.Pointer, new Vector2(100, 100));
        InputSystem.Press(Program.LeftButton);
        InputSystem.Move(Program.Pointer, new Vector2(100 + dragX, 100 + dragY));
    }

    private static void Flick(float dragX, float dragY, float holdSeconds)
    {
        Press(dragX, dragY);
        Program.Wait(holdSeconds);
        InputSystem.Release(Program.LeftButton);
    }

    [Fact]
    public void FlickPushesTheBubbleAlongTheDragAndShootsTheOtherWay()
    {
        MagicBubble bubble = LoadLevel();
        Renderer visual = bubble.GetComponentInChildren<MeshRenderer>();
        Press(-50, 0);
        Program.Wait(0.5f);
        Assert.Same(bubble.Materials[0], visual.material);
        Assert.InRange(visual.material.GetFloat("_Scale"), 0.14f, 0.15f);
        Assert.True(bubble.transform.localScale.x > 1.2f);
        InputSystem.Release(Program.LeftButton);
        Assert.Same(bubble.Materials[1], visual.material);
        Assert.Equal(1, Printed("sfx Shoot"));

        // 1.5 s later, the -50 drag on x has sent the bubble to x above 0.5, with z still exactly
        // 0, and the projectile past x -5. The bubble is back to Idle at scale 1.
        Program.Wait(1.5f);
        Assert.True(bubble.transform.position.x > 0.5f && bubble.transform.position.z == 0);
        Assert.True(bubble.GetComponent<Rigidbody>().linearVelocity.magnitude < 0.4f);
        Assert.True(Object.FindFirstObjectByType<BubbleProjectile>().transform.position.x < -5);
        Assert.Same(bubble.Materials[3], visual.material);
        Assert.Equal(1, bubble.transform.localScale.x);
    }

    [Fact]
    public void HoldingPastTheCapPopsTheBubbleAndTheLevelLoadsAgain()
    {
        MagicBubble bubble = LoadLevel();
        Renderer visual = bubble.GetComponentInChildren<MeshRenderer>();
        Press(0, 0);
        Program.Wait(3.6f);
        Assert.Equal(1, Printed("sfx Pop"));
        Assert.False(visual.gameObject.activeSelf);
        Assert.True(Named("Explosion").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(Named("WalkEffect").GetComponent<ParticleSystem>().isPlaying);

        // Input has stopped: the release shoots nothing and a new press starts no hold.
        Flick(0, 0, 0.5f);
        Press(0, 0);
        Assert.Equal(0, Printed("sfx Shoot"));
        Assert.Same(bubble.Materials[2], visual.material);

        Program.Wait(1.5f);
        Assert.Equal(2, Printed("scene Level"));
        // Releases the press left over from above. The reloaded bubble then shoots on a fresh
        // flick, while bubble still refers to the destroyed one.
        InputSystem.Release(Program.LeftButton);
        Flick(-50, 0, 0.2f);
        Assert.Equal(1, Printed("sfx Shoot"));
    }

    [Fact]
    public void ShotBubbleCatchesTheEnemyAndCarriesItOff()
    {
        MagicBubble bubble = LoadLevel();
        EnemyBase enemy = Named("Enemy").GetComponent<EnemyBase>();
        // 3 units short of the enemy on z, inside its detection area; the +50 drag on y then sends
        // the shot into the enemy.
        bubble.transform.position = enemy.transform.position + new Vector3(0, 0, -3);
        Program.Wait(0.1f);
        Flick(0, 50, 0.2f);
        Program.Wait(0.5f);
        Transform projectile = Object.FindFirstObjectByType<BubbleProjectile>().transform;
        Assert.Same(projectile, enemy.transform.parent);
        Assert.False(enemy.GetComponent<NavMeshAgent>().enabled);

        // Past the aim and the delay it stays where it was caught.
        Vector3 inside = enemy.transform.position - projectile.position;
        Program.Wait(2.8f);
        Assert.True((enemy.transform.position - projectile.position - inside).magnitude < 0.001f);
        Program.Wait(1.2f);
        // Assert.False goes through the implicit bool, which is false once an object is destroyed.
        // The caught enemy goes too, because destroying a parent destroys its children.
        Assert.False(projectile);
        Assert.False(enemy);
    }

    [Fact]
    public void EnemySpotsTheBubbleAimsThenChargesAndPopsIt()
    {
        MagicBubble bubble = LoadLevel();
        Transform enemy = Named("Enemy").transform;
        // The offset (2, 0, -3) lies about 3.61 away, under the 4.5 sum of the detection radius
        // and the bubble's 0.5 collider, so the enemy spots it within the 6 frames of 0.1 s.
        bubble.transform.position = enemy.position + new Vector3(2, 0, -3);
        Program.Wait(0.1f);
        Assert.Equal(1, Printed("sfx EnemyAlert"));
        Vector3 aimingFrom = enemy.position;
        Program.Wait(2.8f);
        Assert.Equal(aimingFrom, enemy.position);
        Program.Wait(0.5f);
        Assert.Equal(1, Printed("sfx Pop"));
    }

    [Fact]
    public void CameraStandsOnTheBubble()
    {
        MagicBubble bubble = LoadLevel();
        Flick(0, -50, 0.5f);
        Program.Wait(0.5f);
        Assert.True(bubble.transform.position.z > 0.3f);
        // Assert.Equal compares the Vector3 fields exactly, so the camera sits on the bubble with
        // no offset.
        Assert.Equal(bubble.transform.position, Camera.main.transform.position);
    }

    [Fact]
    public void TitleClickZoomsOutOpensTheBookThenShowsTheMenu()
    {
        Program.Load("Title");
        CutsceneController cutscene = Object.FindFirstObjectByType<CutsceneController>();
        Program.Wait(2.1f);
        Flick(0, 0, 1.1f);
        Assert.Equal(cutscene.ZoomOutPosition, cutscene.transform.position);
        Assert.Equal(1, Printed("Book trigger ClickToOpen"));
        Program.Wait(3.1f);
        Assert.Equal(cutscene.ZoomInPosition2, cutscene.transform.position);
        Assert.True(cutscene.MenuUI.activeSelf);
    }

    [Fact]
    public void LongHoldIsAboutToPopAPressDuringTheCooldownDoesNothingAndThePushTurnsWithTheCamera()
    {
        MagicBubble bubble = LoadLevel();
        Renderer visual = bubble.GetComponentInChildren<MeshRenderer>();
        Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
        Press(-50, 0);
        Program.Wait(2.3f);
        Assert.Same(bubble.Materials[0], visual.material);
        Program.Wait(0.3f);
        Assert.Same(bubble.Materials[2], visual.material);
        InputSystem.Release(Program.LeftButton);
        Program.Wait(0.2f);
        Flick(50, 0, 0.1f);
        Assert.Same(bubble.Materials[1], visual.material);
        Assert.Equal(1, Printed("sfx Shoot"));
        // The shot came from the -50 drag. Its +x push, turned by the 90-degree yaw, becomes -z,
        // since the stub's rotation maps (1, 0, 0) to (0, 0, -1). The +50 flick 0.2 s later fell
        // in the cooldown and added no second Shoot.
        Assert.True(bubble.transform.position.z < -1 && Math.Abs(bubble.transform.position.x) < 0.001f);

        // A new hold stops the last scale-down.
        Program.Wait(0.5f);
        Flick(0, 50, 0.5f);
        Program.Wait(0.6f);
        Assert.Same(bubble.Materials[1], visual.material);
    }

    [Fact]
    public void ProjectileSlowsAfterItsSlowdownStartAndStopsAfterItsDuration()
    {
        LoadLevel();
        Flick(-50, 0, 0);
        Transform projectile = Object.FindFirstObjectByType<BubbleProjectile>().transform;
        float Travel(float seconds)
        {
            Vector3 from = projectile.position;
            Program.Wait(seconds);
            return (projectile.position - from).magnitude;
        }
        float fast = Travel(1);
        Travel(1.2f);
        // fast/4 over half the time means half the speed once the slowdown has begun, checked to 3
        // decimal places.
        Assert.Equal(fast / 4, Travel(0.5f), 3);
        Travel(0.4f);
        Assert.Equal(0, Travel(0.5f));
    }

    [Fact]
    public void ChargeEndsOnAnotherEnemyOrAWall()
    {
        MagicBubble bubble = null;
        Transform ChargeThrough(string obstacle)
        {
            bubble = LoadLevel();
            Transform enemy = Named("Enemy").transform;
            // 4 units away is inside the 4.5 reach of the detection area, and 1.6 s lets the enemy
            // spot the bubble and take aim.
            bubble.transform.position = enemy.position + new Vector3(0, 0, -4);
            Program.Wait(1.6f);
            // Aimed: the obstacle, then the bubble, stand in the charge.
            Named(obstacle).transform.position = enemy.position + new Vector3(0, 0, -6);
            bubble.transform.position = enemy.position + new Vector3(0, 0, -9);
            Program.Wait(1.8f);
            return enemy;
        }

        // Off an enemy it roams and spots the bubble anew.
        Transform roaming = ChargeThrough("Enemy2");
        Program.Wait(1);
        bubble.transform.position = roaming.position + new Vector3(0, 0, -3);
        Program.Wait(0.1f);
        // Three alerts: the first spot, then Enemy2 at -6 seeing the bubble 3 units away at -9,
        // then the roaming enemy's new spot.
        Assert.Equal(3, Printed("sfx EnemyAlert"));
        Assert.Equal(RigidbodyConstraints.FreezeAll, ChargeThrough("Wall").GetComponent<Rigidbody>().constraints);
    }

    [Fact]
    public void TitleIgnoresAClickBeforeTheZoomEndsAndAnyClickAfterTheFirst()
    {
        Program.Load("Title");
        // Both presses, at 0 s and 1.5 s, come before the zoom ends. The 4.2 s flicks press at
        // about 3 s and 7.2 s, and only the first of them opens the book.
        Flick(0, 0, 1.5f);
        Flick(0, 0, 1.5f);
        Assert.Equal(0, Printed("trigger ClickToOpen"));
        Flick(0, 0, 4.2f);
        Flick(0, 0, 4.2f);
        Assert.Equal(1, Printed("trigger ClickToOpen"));
    }
}
