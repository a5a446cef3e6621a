/*
 * Checks the game's behaviour in the same scene the example builds, by pressing keys, holding axes
 * and running frames of 1/60 s, then reading components and private state. The constructor resets
 * the engine's shared static state and rebuilds the scene before each test, and parallel runs are
 * turned off because the scene, Input and the scripts' static fields are shared by every test.
 * RunUntil bounds each wait, so a behaviour that never comes fails an assertion instead of
 * hanging. Handlers checks that behaviours add their MessagingService handlers once and remove
 * them when destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads a fresh copy of the example's scene and runs its first frame
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this runs before every one; Reset comes first
    /// so the previous test's objects, pools and statics don't carry over.
    /// </summary>
    public GameTests()
    {
        Scene.Reset();
        Program.BuildScene();
        Scene.Load();
        Scene.RunFrame();
    }

    /// <summary>
    /// Runs frames while i is below seconds * 60: 0.25 s is exactly 15 frames, while a fractional
    /// product such as 1.5 runs up to 2.
    /// </summary>
    static void Run(float seconds) => RunUntil(() => false, seconds);

    static void Press(string key)
    {
        Input.Press(key);
        Scene.RunFrame();
    }

    /// <summary>
    /// done is checked before each frame and once more at the end, so a condition met on the last
    /// frame still passes, and one met at once runs no frame.
    /// </summary>
    static bool RunUntil(Func<bool> done, float seconds = 3)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            Scene.RunFrame();
        }
        return done();
    }

    static AudioSource Source(string name) => GameObject.Find(name).GetComponent<AudioSource>();

    static bool GotHitPlays => new[] { "GotHit1", "GotHit2", "GotHit3" }.Any(name => Source(name).isPlaying);

    // The first wave of shapes, the frame it comes
    static ShapeBehaviour[] Wave()
    {
        Assert.True(RunUntil(() => Program.ActiveShapes().Length > 0));
        return Program.ActiveShapes();
    }

    /// <summary>
    /// The spawner turns each shape to its side's rotation, so the z angle tells which side of
    /// Program.Sides it came from.
    /// </summary>
    static float Side(ShapeBehaviour shape) => shape.transform.eulerAngles.z;

    static int ColourIndex(ShapeBehaviour shape) => Array.IndexOf(Program.Colors, shape.GetComponent<SpriteRenderer>().color);

    static int ShapeIndex(ShapeBehaviour shape) => Array.IndexOf(Program.Shapes, shape.shape);

    /// <summary>
    /// The first of indexes 0 to 2 not in used; a wave has two shapes, so one of the three is
    /// always left.
    /// </summary>
    static int Unused(IEnumerable<int> used) => Enumerable.Range(0, 3).First(i => !used.Contains(i));

    /// <summary>
    /// A wave takes two of the four sides, so at least two stay free; the first in Sides order is
    /// taken.
    /// </summary>
    static float FreeSide(ShapeBehaviour[] wave) => Program.Sides.First(side => wave.All(shape => Side(shape) != side));

    // Shield to a side, aura to colorList[colour], player from circle to shapes[shape], with the keys
    static void Steer(float side, int colour, int shape)
    {
        // side / 90 picks the arrow: 0 Right, 90 Up, 180 Left, 270 Down. Colour 0 is Alpha3, 1
        // Alpha1, 2 Alpha2. Shape 0 presses the empty name, which matches no key but still runs a
        // frame and keeps the circle; E gives BoxShape and Q RueShape from a circle.
        Press(new[] { "RightArrow", "UpArrow", "LeftArrow", "DownArrow" }[(int)side / 90]);
        Press(new[] { "Alpha3", "Alpha1", "Alpha2" }[colour]);
        Press(new[] { "", "E", "Q" }[shape]);
    }

    static Color Background => GameObject.Find("BackgroundCircle").GetComponent<SpriteRenderer>().color;

    static Transform Shield => GameObject.Find("Shield").transform;

    // How many handlers on MessagingService's events call back into the behaviour
    static int Handlers(MonoBehaviour behaviour) => typeof(MessagingService).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
        .Select(field => field.GetValue(null) as Delegate).Where(handlers => handlers != null)
        .SelectMany(handlers => handlers.GetInvocationList()).Count(handler => ReferenceEquals(handler.Target, behaviour));

    [Fact]
    public void StartSetsUpPlayerBackgroundTablesAndPools()
    {
        Assert.Equal(Program.Colors[0], Background);
        Assert.Equal("CircleShape", GameManager.Instance.currentPlayerShape);
        Assert.Equal(new Vector3(0, 1, 0), GameManager.Instance.boxPositions[90]);
        foreach (string shape in Program.Shapes)
        {
            GameObject[] pool = ObjectPooler.Instance.poolDictionary[shape].ToArray();
            Assert.Equal(3, pool.Length);
            Assert.All(pool, o => Assert.False(o.activeSelf));
            Assert.All(pool, o => Assert.Same(GameObject.Find(shape).transform, o.transform.parent));
            Assert.All(pool, o => Assert.Equal(shape, o.GetComponent<ShapeBehaviour>().shape));
        }
    }

    [Fact]
    public void ColourKeyExpandsTheAuraThenColoursTheBackground()
    {
        // Alpha3 picks colour 0, already shown, so no expand appears; Alpha2 picks colour 2 and
        // spawns one, and a second Alpha2 once it has finished spawns none, as the background
        // already has that colour.
        Press("Alpha3");
        Assert.True(Object.FindObjectOfType<BackgroundExpand>() == null);
        Press("Alpha2");
        Assert.False(Object.FindObjectOfType<BackgroundExpand>() == null);
        Press("AButton");
        Assert.Equal(Program.Colors[2], GameManager.Instance.activeAuraColor);
        Run(1);
        Assert.Equal(Program.Colors[2], Background);
        Assert.True(Object.FindObjectOfType<BackgroundExpand>() == null);
        Press("Alpha2");
        Assert.True(Object.FindObjectOfType<BackgroundExpand>() == null);
    }

    [Fact]
    public void ShapeKeysChangeThePlayerShapeAndItsCollider()
    {
        PlayerControl player = Object.FindObjectOfType<PlayerControl>();
        // The collider swap comes from the clip's event at 0.25 s, hence the 0.3 s waits before
        // checking.
        Press("E");
        Assert.Equal("BoxShape", player.currentShape);
        Run(0.3f);
        Assert.True(player.GetComponent<PolygonCollider2D>().enabled);
        Assert.False(player.GetComponent<CircleCollider2D>().enabled);
        Press("E");
        Press("E");
        Run(0.3f);
        Assert.Equal("RueShape", player.currentShape);
        Assert.Equal(90f, player.transform.eulerAngles.z);
        Press("E");
        Assert.Equal("CircleShape", player.currentShape);
        Run(0.3f);
        Assert.True(player.GetComponent<CircleCollider2D>().enabled);
    }

    [Fact]
    public void ShieldTurnsTheShortWayAQuarterAtATime()
    {
        float lowest = 0;
        void Turn(string key)
        {
            Press(key);
            for (int i = 0; i < 30; i++)
            {
                Scene.RunFrame();
                // lowest keeps the smallest x or y the shield reaches; turning from up to right
                // the short way stays in the positive quarter, so it never drops below about 0.
                lowest = Math.Min(lowest, Math.Min(Shield.position.x, Shield.position.y));
            }
        }
        Turn("UpArrow");
        Assert.Equal(Program.At(90, 1.5f), Shield.position);
        Turn("RightArrow");
        Assert.Equal(Program.At(0, 1.5f), Shield.position);
        Assert.True(lowest > -0.01f);
        Turn("LeftArrow");
        Assert.Equal(Program.At(180, 1.5f), Shield.position);
        Assert.Equal(new Vector3(0, 0, 180), Shield.eulerAngles);
        // A held Vertical axis of -1 turns the shield down without any key press.
        Input.SetAxis("Vertical", -1);
        Run(0.5f);
        Assert.Equal(Program.At(270, 1.5f), Shield.position);
    }

    [Fact]
    public void PoolHandsOutItsObjectsInTurnThenReusesTheFirst()
    {
        // Four requests from a pool of three: the first three are distinct, and the fourth reuses
        // the first, now active at the requested position.
        GameObject[] spawned = Enumerable.Range(0, 4)
            .Select(i => ObjectPooler.Instance.SpawnFromPool("BoxShape", Program.At(0, 8), Quaternion.identity)).ToArray();
        Assert.Equal(3, spawned.Take(3).Distinct().Count());
        Assert.Same(spawned[0], spawned[3]);
        Assert.True(spawned[0].activeSelf);
        Assert.Equal(Program.At(0, 8), spawned[0].transform.position);
    }

    [Fact]
    public void SingletonDestroysASecondInstance()
    {
        MessagingService first = MessagingService.Instance;
        // A second MessagingService on a new object must be destroyed by the end of the frame,
        // leaving the first as Instance.
        MessagingService second = new GameObject("Second").AddComponent<MessagingService>();
        Scene.RunFrame();
        Assert.True(second == null);
        Assert.Same(first, MessagingService.Instance);
    }

    [Fact]
    public void BeatsReachSyncBeatAtTheTempoUntilStopped()
    {
        List<SynchronizerData.BeatValue> beats = new List<SynchronizerData.BeatValue>();
        MessagingService.SyncBeat += (value, type) => beats.Add(value);
        Assert.True(RunUntil(() => beats.Count > 0));
        Assert.True(Source("Music").isPlaying);
        beats.Clear();
        // 60 / 140 * 4 s is one whole beat of 16 sixteenths at 140 bpm, about 103 frames: 16
        // sixteenths, 4 quarters and 1 whole are expected.
        Run(60f / 140 * 4);
        Assert.Equal(16, beats.Count(b => b == SynchronizerData.BeatValue.SixteenthBeat));
        Assert.Equal(4, beats.Count(b => b == SynchronizerData.BeatValue.QuarterBeat));
        Assert.Equal(1, beats.Count(b => b == SynchronizerData.BeatValue.WholeBeat));
        MessagingService.Instance.StopAllSyncBeats();
        beats.Clear();
        Run(1);
        Assert.Empty(beats);
        Assert.False(Source("Music").isPlaying);
        AudioManager audioManager = Object.FindObjectOfType<AudioManager>();
        // Off then on runs OnDisable and then OnEnable; three handlers means each event is
        // subscribed once, not twice.
        audioManager.gameObject.SetActive(false);
        audioManager.gameObject.SetActive(true);
        Assert.Equal(3, Handlers(audioManager));
    }

    [Fact]
    public void ScreenShakePlaysAGotHitSoundAndMovesTheCameraBack()
    {
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        // Set directly, with no hit: within 0.1 s the camera must move and a GotHit sound play,
        // and 0.5 s later the camera must be back.
        Object.FindObjectOfType<CameraBehaviour>().screenShake = true;
        Assert.True(RunUntil(() => camera.position != start, 0.1f));
        Assert.True(GotHitPlays);
        Run(0.5f);
        Assert.Equal(start, camera.position);
    }

    [Fact]
    public void CameraZoomsOnItsBeatOnlyWhileShaking()
    {
        CameraBehaviour cameraBehaviour = Object.FindObjectOfType<CameraBehaviour>();
        float sizeOnBeat = 0;
        Run(0.3f);
        // Records the camera size on each of the camera's own beats; the first is expected at the
        // rest size, then at onBeatSize once shaking is set.
        MessagingService.SyncBeat += (value, type) => sizeOnBeat = value == cameraBehaviour.beatShake ? Camera.main.orthographicSize : sizeOnBeat;
        Assert.True(RunUntil(() => sizeOnBeat != 0));
        Assert.Equal(cameraBehaviour.startSize, sizeOnBeat);
        cameraBehaviour.shaking = true;
        sizeOnBeat = 0;
        Assert.True(RunUntil(() => sizeOnBeat != 0));
        Assert.Equal(cameraBehaviour.onBeatSize, sizeOnBeat);
        Run(0.25f);
        Assert.Equal(cameraBehaviour.startSize, Camera.main.orthographicSize);
        // Destroying the object must take away every handler the camera added.
        Object.Destroy(cameraBehaviour.gameObject);
        Scene.RunFrame();
        Assert.Equal(0, Handlers(cameraBehaviour));
    }

    [Fact]
    public void ShockwaveRunsResetsOnItsBeatAndTakesTheAuraColour()
    {
        ShockwaveParticles shockwave = Object.FindObjectOfType<ShockwaveParticles>();
        Press("Alpha2");
        Run(2.5f);
        // The shockwave resets on each whole beat, so TimePass must lie between 0.01 and one whole
        // beat, and its colour must follow the aura to colour 2.
        Assert.InRange(shockwave.TimePass, 0.01f, 60f / 140 * 4);
        Assert.Equal(Program.Colors[2], shockwave.GetComponent<ParticleSystemRenderer>().material.GetColor("Color"));
        shockwave.gameObject.SetActive(false);
        shockwave.gameObject.SetActive(true);
        Assert.Equal(3, Handlers(shockwave));
        Object.Destroy(shockwave.gameObject);
        Scene.RunFrame();
        Assert.Equal(0, Handlers(shockwave));
    }

    [Fact]
    public void DeathParticlesTakeTheirColourAndPlayOnTheNextQuarterBeat()
    {
        bool quarter = false;
        MessagingService.SyncBeat += (value, type) => quarter |= value == SynchronizerData.BeatValue.QuarterBeat;
        Assert.True(RunUntil(() => quarter));
        // The asset never wakes, so a copy is made to run; its startColor reaches the particle
        // system on the next frame, and it plays only once the next quarter beat comes.
        BeatParticleEmission emission = Object.Instantiate((Resources.Load("DeathParticles") as GameObject).GetComponent<BeatParticleEmission>());
        emission.startColor = Program.Colors[1];
        ParticleSystem particles = emission.GetComponent<ParticleSystem>();
        quarter = false;
        Scene.RunFrame();
        Assert.Equal(Program.Colors[1], particles.main.startColor);
        Assert.True(RunUntil(() => particles.isPlaying));
        Assert.True(quarter);
        Object.Destroy(emission.gameObject);
        Scene.RunFrame();
        Assert.Equal(0, Handlers(emission));
    }

    [Fact]
    public void WaveSendsTwoShapesFromTwoSidesAndNoMoreWhileActive()
    {
        ShapeBehaviour[] wave = Wave();
        Assert.Equal(2, wave.Length);
        Assert.NotEqual(Side(wave[0]), Side(wave[1]));
        Assert.All(wave, shape => Assert.Equal(Program.At(Side(shape), 8), shape.transform.position));
        Run(0.5f);
        Assert.All(wave, shape => Assert.Equal(Program.At(Side(shape), 3), shape.transform.position));
        Run(1.5f);
        Assert.Equal(2, Program.ActiveShapes().Length);
        ShapeSpawner spawner = Object.FindObjectOfType<ShapeSpawner>();
        Object.Destroy(spawner.gameObject);
        Scene.RunFrame();
        Assert.Equal(0, Handlers(spawner));
    }

    [Fact]
    public void ShieldBlocksOneShapeAndTheAuraAbsorbsTheOther()
    {
        ShapeBehaviour[] wave = Wave();
        ShapeBehaviour blocked = wave[0], absorbed = wave[1];
        Color colour = blocked.GetComponent<SpriteRenderer>().color;
        // Shield to the first shape's side, aura to the second's colour, player kept a circle: the
        // first is blocked, leaving death particles in its colour and a faded sprite, and the
        // second is absorbed at distance 1 with no hit sound.
        Steer(Side(blocked), ColourIndex(absorbed), 0);
        Assert.True(RunUntil(() => !blocked.gameObject.activeSelf && !absorbed.gameObject.activeSelf, 4));
        Assert.Equal(colour, Object.FindObjectOfType<BeatParticleEmission>().startColor);
        Assert.True(blocked.GetComponent<SpriteRenderer>().color.a < 1);
        Assert.Equal(Program.At(Side(absorbed), 1), absorbed.transform.position);
        Assert.False(GotHitPlays);
    }

    [Fact]
    public void ShapeThatFitsThePlayerFadesAfterItsDelay()
    {
        ShapeBehaviour[] wave = Wave();
        ShapeBehaviour fitting = wave[0];
        // Shield elsewhere and aura on a colour neither shape has, but the player in the first
        // shape's form, so that shape fits: it reaches distance 1, stays whole for 0.4 s, then
        // goes within 0.7 s.
        Steer(FreeSide(wave), Unused(wave.Select(ColourIndex)), ShapeIndex(fitting));
        Assert.True(RunUntil(() => fitting.transform.position == Program.At(Side(fitting), 1), 4));
        Run(0.4f);
        Assert.True(fitting.gameObject.activeSelf);
        Assert.Equal(1, fitting.GetComponent<SpriteRenderer>().color.a);
        Assert.True(RunUntil(() => !fitting.gameObject.activeSelf, 0.7f));
    }

    [Fact]
    public void ShapeThatNeitherFitsNorMatchesHitsThePlayer()
    {
        ShapeBehaviour[] wave = Wave();
        // Free side, unused colour and unused shape, so neither shape is blocked, absorbed or
        // fitted; shaken remembers any frame on which the camera moved off x = 0.
        Steer(FreeSide(wave), Unused(wave.Select(ColourIndex)), Unused(wave.Select(ShapeIndex)));
        bool shaken = false;
        Assert.True(RunUntil(() => (shaken |= Camera.main.transform.position.x != 0) && wave.All(shape => !shape.gameObject.activeSelf), 4));
        Assert.True(GotHitPlays);
        Assert.All(wave, shape => Assert.Equal(Program.At(Side(shape), 1), shape.transform.position));
    }
}
