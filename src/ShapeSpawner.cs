using UnityEngine;
// This script sends the waves of shapes on the whole beat: two shapes from
// the pools, on two different sides, so the shield can only block one of them
// and the other one ends the wave when it reaches the middle
public class ShapeSpawner : MonoBehaviour
{
    [SerializeField]
    SpawnSide[] sides;

    GameManager gameManager;

    [System.Serializable]
    public struct SpawnSide
    {
        public float rotation;
        public Vector3 spawnPoint;
        public Vector3 waitPoint;
    }

    private void Start()
    {
        gameManager = Singleton<GameManager>.Instance;
        // Subscribed in Start and removed in OnDestroy, not in OnEnable and OnDisable, so a
        // deactivated spawner still hears beats.
        MessagingService.SyncBeat += OnBeat;
    }

    private void OnDestroy()
    {
        MessagingService.SyncBeat -= OnBeat;
    }

    void OnBeat(SynchronizerData.BeatValue bv, SynchronizerData.BeatType bt)
    {
        // shapesActive stays true until cleared elsewhere, so no new wave comes while shapes are
        // out.
        if (bv == SynchronizerData.BeatValue.WholeBeat && bt == SynchronizerData.BeatType.OnBeat && !gameManager.shapesActive)
        {
            gameManager.shapesActive = true;
            int firstSide = Random.Range(0, sides.Length);
            Spawn(sides[firstSide]);
            // An offset of 1 to Length-1 never lands on firstSide, since Random.Range's int max is
            // exclusive. With 4 sides, first side 3 and offset 2 give side 1.
            Spawn(sides[(firstSide + Random.Range(1, sides.Length)) % sides.Length]);
        }
    }

    void Spawn(SpawnSide side)
    {
        // The index is kept because SetAdjustPosition takes the same index into shapes.
        int shapeIndex = Random.Range(0, gameManager.shapes.Length);
        GameObject shape = ObjectPooler.Instance.SpawnFromPool(gameManager.shapes[shapeIndex], side.spawnPoint, Quaternion.Euler(0, 0, side.rotation));
        shape.GetComponent<SpriteRenderer>().color = gameManager.colorList[Random.Range(0, gameManager.colorList.Length)];
        ShapeBehaviour shapeBehaviour = shape.GetComponent<ShapeBehaviour>();
        shapeBehaviour.waitPoint = side.waitPoint;
        shapeBehaviour.SetAdjustPosition(shapeIndex);
        shapeBehaviour.StartMoving();
    }
}
