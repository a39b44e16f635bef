// The host's part: builds the scenes as the editor saved them, runs frames and feeds the pointer from standard input.
using System;
using System.Linq;
using System.Reflection;
using Characters;
using Cutscene;
using Input;
using Items;
using Managers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Main turns each input line into one command: load a scene, point at x y, press or release the
/// left button, wait some seconds, or show every object. The tests skip Main and call
/// RegisterScenes, Load and Wait directly.
/// </summary>
public static class Program
{
    /// <summary>
    /// Length of one stepped frame in seconds; Wait turns a span of seconds into a whole count of
    /// these frames.
    /// </summary>
    public const float FrameTime = 1 / 60f;
    /// <summary>
    /// Paths matched against the bindings read from the actions file. Move sets the value of each
    /// action bound to Pointer, and Press and Release fire the enabled button actions bound to
    /// LeftButton.
    /// </summary>
    public const string Pointer = "<Pointer>/position";
    public const string LeftButton = "<Mouse>/leftButton";

    public static void Main()
    {
        RegisterScenes();
        Load("Title");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces are dropped, so a blank line has no first word: FirstOrDefault gives
            // null and no case matches. Unknown words are skipped the same way. A load, point or
            // wait line missing an argument throws IndexOutOfRangeException, which ends the run.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "load": Load(words[1]); break;
                case "point": InputSystem.Move(Pointer, new Vector2(float.Parse(words[1]), float.Parse(words[2]))); break;
                case "press": InputSystem.Press(LeftButton); break;
                case "release": InputSystem.Release(LeftButton); break;
                case "wait": Wait(float.Parse(words[1])); break;
                case "show": Show(); break;
            }
        }
    }

    public static void RegisterScenes()
    {
        SceneManager.Register("Title", BuildTitle);
        SceneManager.Register("Level", BuildLevel);
    }

    // The scene loads at the end of a frame; its scripts start in the next one.
    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // A zero-length frame; the pending scene is built at its end, so no time passes before the
        // scene exists.
        Engine.Step(0);
        // One full frame in which the new scene's scripts get Start and a first Update.
        Engine.Step(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // Rounds to whole frames: 0.5 s gives 30 frames, 0.1 s gives 6, and a span under half a
        // frame runs none.
        for (int frame = 0; frame < MathF.Round(seconds / FrameTime); frame++)
            Engine.Step(FrameTime);
    }

    /// <summary>
    /// Prints one line per live object: its parent path, world position, scale, " inactive" when
    /// switched off, and its renderer's material name. A missing renderer or material goes through
    /// the implicit bool and adds nothing.
    /// </summary>
    private static void Show()
    {
        foreach (GameObject gameObject in Engine.objects)
        {
            Material material = gameObject.GetComponent<Renderer>()?.material;
            Console.WriteLine($"{PathOf(gameObject.transform)} {gameObject.transform.position} scale {gameObject.transform.localScale}"
                + (gameObject.activeSelf ? "" : " inactive") + (material ? " " + material.name : ""));
        }
    }

    private static string PathOf(Transform transform) => transform.parent ? PathOf(transform.parent) + "/" + transform.gameObject.name : transform.gameObject.name;

    private static void BuildTitle()
    {
        CutsceneController cutscene = Create("Camera", new Vector3(0, 30, 0)).AddComponent<CutsceneController>();
        cutscene.BookAnimator = Create("Book").AddComponent<Animator>();
        cutscene.MenuUI = Create("Menu");
    }

    private static void BuildLevel()
    {
        GameObject player = Create("MagicBubble", default, Create("Bubble").transform);
        player.AddComponent<Rigidbody>();
        player.AddComponent<SphereCollider>();
        MagicBubble bubble = player.AddComponent<MagicBubble>();
        // This order fixes the indices the tests check: 0 Holding, 1 Released, 2 AboutToPop, 3
        // Idle. Idle is also the visual's starting material.
        bubble.Materials = new[] { "Holding", "Released", "AboutToPop", "Idle" }.Select(name => new Material { name = name }).ToList();
        GameObject visual = Create("Visual", default, player.transform);
        visual.AddComponent<MeshRenderer>().material = bubble.Materials[3];
        ParticleSystem walkEffect = Create("WalkEffect", default, player.transform).AddComponent<ParticleSystem>();
        walkEffect.Play();
        GameObject explosion = Create("Explosion", default, player.transform);
        explosion.SetActive(false);
        GameObject projectile = Create("BubbleProjectile");
        // The projectile is only a template. Inactive objects are skipped by the frame loop,
        // physics and Awake, so the template never flies or collides. Instantiate wakes each copy
        // it makes.
        projectile.SetActive(false);
        projectile.AddComponent<SphereCollider>().isTrigger = true;
        projectile.AddComponent<BubbleProjectile>();
        Set(bubble, "_visualTransform", visual.transform);
        Set(bubble, "_walkEffectParticles", walkEffect);
        Set(bubble, "_explosionParticle", explosion.AddComponent<ParticleSystem>());
        Set(bubble, "_projectilePrefab", projectile);

        GameObject camera = Create("Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraTarget>().Target = player.transform;
        GameObject input = Create("InputManager");
        input.AddComponent<LineRenderer>();
        input.AddComponent<InputManager>();

        BuildEnemy("Enemy", new Vector3(0, 0, 10));
        BuildEnemy("Enemy2", new Vector3(10, 0, 10));
        GameObject wall = Create("Wall", new Vector3(-8, 0, 0));
        wall.tag = "Wall";
        wall.AddComponent<SphereCollider>().radius = 1;

        GameObject audio = Create("AudioManager");
        AudioManager audioManager = audio.AddComponent<AudioManager>();
        Set(audioManager, "_audioSource", audio.AddComponent<AudioSource>());
        // PlaySfx picks clips by index, so this order decides which index prints sfx Shoot, Pop or
        // EnemyAlert.
        Set(audioManager, "_sfxClips", new[] { "Unused", "Shoot", "Pop", "EnemyAlert" }.Select(name => new AudioClip { name = name }).ToList());
        GameObject fade = Create("FadeManager");
        Set(fade.AddComponent<FadeManager>(), "_canvasGroup", fade.AddComponent<CanvasGroup>());
    }

    private static void BuildEnemy(string name, Vector3 position)
    {
        GameObject enemy = Create(name, position);
        enemy.AddComponent<NavMeshAgent>();
        enemy.AddComponent<Rigidbody>();
        enemy.AddComponent<SphereCollider>();
        // A second, larger sphere beside the body's default 0.5 one serves as the detection area;
        // GetComponent<SphereCollider> still returns the first sphere.
        SphereCollider detectionArea = enemy.AddComponent<SphereCollider>();
        detectionArea.radius = 4;
        Set(enemy.AddComponent<EnemyBase>(), "_playerDetectionArea", detectionArea);
    }

    private static GameObject Create(string name, Vector3 position = default, Transform parent = null)
    {
        // The position is set while the object has no parent, and SetParent keeps world positions,
        // so the position argument is always in world space.
        GameObject gameObject = new(name);
        gameObject.transform.position = position;
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    // The editor sets the scripts' serialized private fields.
    private static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);
}
