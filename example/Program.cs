/*
 * Builds one scene from the game's scripts with fixed values, filling their private serialized
 * fields through reflection, and drives it frame by frame from standard input. BuildScene has to
 * finish before Scene.Load, so that every behaviour wakes with its fields already set. The shape
 * prefabs, death particles and background expand go into the assets instead, so they never wake
 * and only their copies take part. Status reads the state back, one private field included, and
 * prints each colour as its index in Colors, which is -1 for a colour not in that table.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The start: the host's part. It builds the scene the Unity editor would hold (placeholder values,
// no art), loads it, runs its first frame, then for each line of standard input presses a key or button for
// one frame, sets "axis NAME VALUE" (held until set again) and runs one frame, or runs "wait S" seconds
// of frames, and prints the game's state.
public static class Program
{
    /// <summary>
    /// The colour list handed to GameManager; Status and the tests name a colour only by its index
    /// here, so the entries must differ.
    /// </summary>
    public static readonly Color[] Colors = { new Color(1f, 0.3f, 0.3f), new Color(0.3f, 1f, 0.3f), new Color(0.3f, 0.3f, 1f) };
    /// <summary>
    /// Used three ways: as GameManager's shapes, as each pool's tag and parent object name, and as
    /// ShapeBehaviour.shape on the prefab, so a name must match across all three.
    /// </summary>
    public static readonly string[] Shapes = { "CircleShape", "BoxShape", "RueShape" };
    // The rotations of the four sides: right, up, left, down
    public static readonly float[] Sides = { 0f, 90f, 180f, 270f };

    public static void Main()
    {
        BuildScene();
        Scene.Load();
        Scene.RunFrame();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line.StartsWith("wait "))
            {
                // Seconds become frames at 60 per second: "wait 0.5" gives 30 frames, and "wait
                // 0.01" rounds 0.6 up to 1.
                int frames = (int)Math.Round(double.Parse(line.Substring(5), CultureInfo.InvariantCulture) * 60);
                for (int i = 0; i < frames; i++)
                {
                    Scene.RunFrame();
                }
            }
            else if (line.StartsWith("axis "))
            {
                // Runs of spaces are dropped, so "axis  Vertical -1" still yields Vertical and -1;
                // a line without a value throws on parts[2].
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Input.SetAxis(parts[1], float.Parse(parts[2], CultureInfo.InvariantCulture));
                Scene.RunFrame();
            }
            else if (line.Length > 0)
            {
                // Any other text is taken as a key or button name; Scene.RunFrame clears presses
                // at its end, so it is down for this one frame. A blank line runs no frame but
                // still prints the status.
                Input.Press(line);
                Scene.RunFrame();
            }
            Console.WriteLine(Status());
        }
    }

    public static void BuildScene()
    {
        GameObject player = new GameObject("Player");
        Set(player.AddComponent<PlayerControl>(), "controlStickDelay", 0.2f);
        Animator animator = player.AddComponent<Animator>();
        // Each clip carries one event that calls SetFalse with the given int 0.25 s in; the player
        // starts as a circle, so only its circle collider is enabled.
        animator.AddClip("ToBox", new AnimationEvent { time = 0.25f, functionName = "SetFalse", intParameter = 1 });
        animator.AddClip("ToCircle", new AnimationEvent { time = 0.25f, functionName = "SetFalse", intParameter = 0 });
        player.AddComponent<CircleCollider2D>();
        player.AddComponent<PolygonCollider2D>().enabled = false;

        new GameObject("BackgroundCircle").AddComponent<SpriteRenderer>();

        GameObject shield = new GameObject("Shield") { tag = "Shield" };
        // Starts on the right at (1.5, 0), which matches targetRotationIndex 1, whose entry below
        // is rotation 0.
        shield.transform.position = At(0, 1.5f);
        ShieldRotate shieldRotate = shield.AddComponent<ShieldRotate>();
        shieldRotate.targetRotationIndex = 1;
        Set(shieldRotate, "timeToRotate", 0.1f);
        // Indexes 1 to 4 run clockwise: 1 is rotation 0 at (1.5, 0), 2 is 270 at (0, -1.5), 3 is
        // 180 at (-1.5, 0), 4 is 90 at (0, 1.5).
        Set(shieldRotate, "rotationsAndPositions", new[] { 0f, 270f, 180f, 90f }
            .Select((rotation, i) => new RotationAndPosition(i + 1, new Vector3(0, 0, rotation), At(rotation, 1.5f))).ToArray());
        shield.AddComponent<CircleCollider2D>();

        // The MainCamera tag is what Camera.main finds, and Status and the tests read the camera
        // that way.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>().orthographicSize = 5;
        CameraBehaviour cameraBehaviour = camera.AddComponent<CameraBehaviour>();
        cameraBehaviour.onBeatSize = 4.6f;
        cameraBehaviour.resizeTime = 0.2f;
        cameraBehaviour.beatShake = SynchronizerData.BeatValue.QuarterBeat;
        Set(cameraBehaviour, "screenShakeTime", 0.3f);
        Set(cameraBehaviour, "screenShakeOffset", 0.2f);

        GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.colorList = Colors;
        gameManager.shapes = Shapes;
        // One table of the four sides at distance 1, shared by all three shapes; 90, for example,
        // maps to (0, 1, 0).
        GameManager.ShapePosition[] positions = Sides.Select(r => new GameManager.ShapePosition(r, At(r, 1))).ToArray();
        Set(gameManager, "setRuePositions", positions);
        Set(gameManager, "setBoxPositions", positions);
        Set(gameManager, "setCirclePositions", positions);

        new GameObject("MessagingService").AddComponent<MessagingService>();

        AudioManager audioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
        // Each source sits on its own object named after it, since AudioManager looks sources up
        // by object name and schedules the one called Music.
        Set(audioManager, "audioSources", new[] { "Music", "GotHit1", "GotHit2", "GotHit3" }
            .Select(source => new GameObject(source).AddComponent<AudioSource>()).ToArray());
        Set(audioManager, "musicName", "Music");
        // A double, because FieldInfo.SetValue needs the boxed value to have the field's type:
        // startDelay is double, while bpm is float.
        Set(audioManager, "startDelay", 0.1);
        Set(audioManager, "bpm", 140f);

        GameObject shockwave = new GameObject("Shockwave");
        shockwave.AddComponent<ParticleSystem>();
        shockwave.AddComponent<ParticleSystemRenderer>();
        ShockwaveParticles shockwaveParticles = shockwave.AddComponent<ShockwaveParticles>();
        shockwaveParticles.timeReset = SynchronizerData.BeatValue.WholeBeat;
        shockwaveParticles.colorChange = SynchronizerData.BeatValue.QuarterBeat;
        shockwaveParticles.waveSpeed = 1;
        shockwaveParticles.maxTime = 2;

        // AddAsset takes the object out of the scene before its components are added, so none of
        // them wakes; Resources.Load finds it by name.
        GameObject deathParticles = Scene.AddAsset(new GameObject("DeathParticles"));
        deathParticles.AddComponent<ParticleSystem>();
        deathParticles.AddComponent<BeatParticleEmission>();
        // Three copies per shape; parentTag names a scene object made here with the shape's name,
        // and the tests expect every pooled copy to sit under it.
        Set(new GameObject("ObjectPooler").AddComponent<ObjectPooler>(), "allPools", Shapes.Select(shape => new ObjectPooler.ObjectPool
        {
            size = 3,
            parentTag = new GameObject(shape).name,
            objectReference = ShapePrefab(shape, deathParticles.GetComponent<BeatParticleEmission>())
        }).ToArray());

        // Shapes enter 8 units out and stop 3 units out on each of the four sides.
        Set(new GameObject("ShapeSpawner").AddComponent<ShapeSpawner>(), "sides", Sides
            .Select(r => new ShapeSpawner.SpawnSide { rotation = r, spawnPoint = At(r, 8), waitPoint = At(r, 3) }).ToArray());

        GameObject expand = Scene.AddAsset(new GameObject("BackgroundExpand"));
        expand.AddComponent<SpriteRenderer>();
        BackgroundExpand backgroundExpand = expand.AddComponent<BackgroundExpand>();
        Set(backgroundExpand, "expandSpeed", 20f);
        Set(backgroundExpand, "maxExpand", 10f);
    }

    /// <summary>
    /// Kept in the assets, so the prefab stays asleep and only the copies made from it run.
    /// </summary>
    static GameObject ShapePrefab(string shape, BeatParticleEmission deathParticles)
    {
        GameObject prefab = Scene.AddAsset(new GameObject(shape));
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<CircleCollider2D>();
        ShapeBehaviour shapeBehaviour = prefab.AddComponent<ShapeBehaviour>();
        shapeBehaviour.shape = shape;
        shapeBehaviour.deathParticlesPrefab = deathParticles;
        return prefab;
    }

    // The point at that distance from the player, on the side the rotation faces (0 right, 90 up)
    public static Vector3 At(float rotation, float distance)
    {
        // Cos and sin are rounded to -1, 0 or 1, snapping float error away: for At(90, 1.5) cos is
        // about -4e-8, which rounds to -0, and + 0f turns that into 0, giving (0, 1.5, 0). Angles
        // between sides snap as well, 45 giving (d, d).
        float radians = rotation * MathF.PI / 180f;
        return new Vector3(distance * MathF.Round(MathF.Cos(radians)) + 0f, distance * MathF.Round(MathF.Sin(radians)) + 0f, 0); // + 0f: no -0
    }

    // Sets a serialized field as the editor would, private ones included
    static void Set(object target, string field, object value)
        => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The shield's value comes from its private currentRotationIndex, so it prints 1 to 4 as in
    /// the table BuildScene sets, not the side's angle.
    /// </summary>
    public static string Status()
    {
        GameManager gameManager = GameManager.Instance;
        Camera camera = Camera.main;
        int shieldSide = (int)typeof(ShieldRotate).GetField("currentRotationIndex", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(UnityEngine.Object.FindObjectOfType<ShieldRotate>());
        Material shockwave = GameObject.Find("Shockwave").GetComponent<ParticleSystemRenderer>().material;
        // A shape's alpha is set to 1 before the lookup because a fading shape lowers it and would
        // otherwise print -1; "highlighted" marks a material whose _ActiveColor is exactly 1.
        return string.Format(CultureInfo.InvariantCulture, "t={0:0.00} player={1} aura={2} background={3} shield={4} camera={5:0.00} at ({6:0.00}, {7:0.00}) shockwave={8} time={9:0.00}",
            Scene.time, gameManager.currentPlayerShape, Array.IndexOf(Colors, gameManager.activeAuraColor),
            Array.IndexOf(Colors, GameObject.Find("BackgroundCircle").GetComponent<SpriteRenderer>().color),
            shieldSide, camera.orthographicSize, camera.transform.position.x, camera.transform.position.y,
            Array.IndexOf(Colors, shockwave.GetColor("Color")), shockwave.GetFloat("_TimePass"))
            + string.Concat(ActiveShapes().Select(shape => string.Format(CultureInfo.InvariantCulture, " | {0} colour {1} at ({2:0.00}, {3:0.00}){4}",
                shape.shape, Array.IndexOf(Colors, shape.GetComponent<SpriteRenderer>().color with { a = 1 }), shape.transform.position.x, shape.transform.position.y,
                shape.GetComponent<SpriteRenderer>().material.GetFloat("_ActiveColor") == 1 ? " highlighted" : "")));
    }

    /// <summary>
    /// Every pooled copy of every shape that is active right now, in pool order; inactive copies
    /// are waiting in their pool.
    /// </summary>
    public static ShapeBehaviour[] ActiveShapes()
    {
        return ObjectPooler.Instance.poolDictionary.Values.SelectMany(pool => pool)
            .Where(shape => shape.activeSelf).Select(shape => shape.GetComponent<ShapeBehaviour>()).ToArray();
    }
}
