/*
 * Singleton holding shared game state: a running game time and a difficulty taken from it, the
 * colour list and active aura colour, and three lookups from a rotation value to a position. Awake
 * runs the base singleton setup, builds the lookups from the inspector arrays, finds the player
 * and sets the aura to the first colour. colorList must therefore hold at least one entry.
 * currentPlayerShape reads through the cached player.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script is a singleton that has all the global variables
/// that are needed. It also generates some dictionaries that simplify the solution
/// the the shape problem as explained for the ShieldRotate script
/// </summary>
public class GameManager : Singleton<GameManager>
{
    [SerializeField]
    private ShapePosition[] setRuePositions;
    [SerializeField]
    private ShapePosition[] setBoxPositions;
    [SerializeField]
    private ShapePosition[] setCirclePositions;

    public Dictionary<float, Vector3> ruePositions;
    public Dictionary<float, Vector3> boxPositions;
    public Dictionary<float, Vector3> circlePositions;

    private static GameManager gameManagerInstance;
    public Color[] colorList;

    public string[] shapes;

    private PlayerControl playerControl;

    [HideInInspector]
    public Color activeAuraColor;

    public bool shapesActive;

    public float gameTime;
    /// <summary>
    /// Rises linearly with no cap: 90 s gives 0.5, 180 s gives 1 and 360 s gives 2.
    /// </summary>
    public float difficulty { get { return gameTime / 180f; } }

    /// <summary>
    /// Serializable so each rotation and position pair can be filled in from the inspector.
    /// </summary>
    [System.Serializable]
    public struct ShapePosition
    {
        public float rotation;
        public Vector3 position;

        public ShapePosition(float _rotation, Vector3 _position)
        {
            position = _position;
            rotation = _rotation;
        }
    }

    public string currentPlayerShape { get { return playerControl.currentShape; } }

    protected override void Awake()
    {
        base.Awake();
        SetupDictionaries();
        playerControl = FindObjectOfType<PlayerControl>();
        activeAuraColor = colorList[0];
        gameTime = 0;
    }

    void Update()
    {
        // Uses scaled frame time, so setting Time.timeScale to 0 stops the clock.
        gameTime += Time.deltaTime;
    }

    void SetupDictionaries()
    {
        ruePositions = new Dictionary<float, Vector3>();
        boxPositions = new Dictionary<float, Vector3>();
        circlePositions = new Dictionary<float, Vector3>();

        // Add throws on a repeated key, so two entries with the same rotation in one array stop
        // setup. Float keys only match the exact same value.
        foreach(ShapePosition sp in setRuePositions)
        {
            ruePositions.Add(sp.rotation, sp.position);
        }
        foreach(ShapePosition sp in setBoxPositions)
        {
            boxPositions.Add(sp.rotation, sp.position);
        }
        foreach(ShapePosition sp in setCirclePositions)
        {
            circlePositions.Add(sp.rotation, sp.position);
        }
    }

}
