using System.Collections;
using System.Collections.Generic;
using UnityEngine;
// This script is responsible for the rotation of the shield around the
// player object, the player doesn't move from position, it just gets shifted
// to the opposite side, while the shield rotates around it
// tried to do something dynamic here that would be agnostic towards how many
// swap states we had, and at this point I see a lot of room for improvement
// in the class
public class ShieldRotate : MonoBehaviour
{
    Transform player;
    [SerializeField]
    float timeToRotate;
    Coroutine rotateCoroutine; // fancy way to not start multiple rotate while rotating
    public int targetRotationIndex;
    int currentRotationIndex;

    [SerializeField]
    RotationAndPosition[] rotationsAndPositions;

    private void Awake()
    {
        player = GameObject.Find("Player").transform;
        // The shield is assumed to start at index 1's pose. Valid indices are 1 to 4.
        currentRotationIndex = 1;
    }

    // Update is called once per frame
    void Update()
    {
        CheckRotation();
    }

    IEnumerator RotateCoroutine(int targetRotation, int direction)
    {
        float timePassed = 0;
        while (timePassed < timeToRotate)
        {
            timePassed += Time.deltaTime;
            // The speed falls linearly to zero. Integrating gives about 2.03 * 90 / 2 = 91.35
            // degrees per step, and the snap below corrects the rest.
            transform.RotateAround(player.position, Vector3.back, 2.03f * (1f - timePassed / timeToRotate) * 90f / timeToRotate * Time.deltaTime * direction);
            yield return null;
        }
        // This needs four entries. Snapping to the stored pose removes angle drift.
        transform.position = rotationsAndPositions[targetRotation - 1].position;
        transform.eulerAngles = rotationsAndPositions[targetRotation - 1].rotation;
        currentRotationIndex = targetRotation;
        rotateCoroutine = null;
    }

    void CheckRotation()
    {
        if(targetRotationIndex != currentRotationIndex)
        {
            if(rotateCoroutine == null)
            {
                int rotationDirection = 0;
                int rotationTarget = 0;
                // This moves one neighbour per coroutine, and Update repeats until the target is
                // reached. Direction 1 goes up with 4 wrapping to 1, and -1 goes down with 1
                // wrapping to 4. A difference of 3 is the 1/4 wrap, and 2 always goes up. Targets
                // outside 1..4 reach default with rotationTarget 0.
                switch (Mathf.Abs(currentRotationIndex - targetRotationIndex))
                {
                    case 3:
                        if (currentRotationIndex == 4)
                        {
                            rotationDirection = 1;
                            rotationTarget = 1;
                        }
                        else
                        {
                            rotationDirection = -1;
                            rotationTarget = 4;
                        }
                        break;
                    case 2:
                        rotationDirection = 1;
                        if (targetRotationIndex > currentRotationIndex) { rotationTarget = targetRotationIndex - 1; }
                        else { rotationTarget = targetRotationIndex == 1 ? 4 : targetRotationIndex - 1; }
                        break;
                    case 1:
                        if (targetRotationIndex > currentRotationIndex)
                        {
                            rotationDirection = 1;
                            rotationTarget = currentRotationIndex + 1;
                        }
                        else
                        {
                            rotationDirection = -1;
                            rotationTarget = currentRotationIndex - 1;
                        }
                        break;
                    default: break;
                }
                rotateCoroutine = StartCoroutine(RotateCoroutine(rotationTarget, rotationDirection));
            }
        }
    }
}

[System.Serializable]
public struct RotationAndPosition
{
    public int rotationIndex;
    public Vector3 rotation;
    public Vector3 position;

    public RotationAndPosition(int _rotationIndex, Vector3 _rotation, Vector3 _position)
    {
        rotationIndex = _rotationIndex;
        rotation = _rotation;
        position = _position;

    }
}
