/*
 * Moves one shape toward the player in beat-timed stages and decides what happens to it on
 * arrival. StartMoving runs MovementCoroutine, which eases into waitPoint, waits one second, and
 * then waits until WaitForNextBeat flags a second whole on-beat. It then backs off one unit away
 * from the player, slides to adjustPosition (set earlier by SetAdjustPosition) and compares its
 * color and shape with GameManager's aura and player shape. A Shield trigger at any stage cancels
 * the motion, spawns tinted death particles and fades the shape out. Update keeps a shader flag in
 * step with whether the sprite matches the active aura.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// This is the meat of the game!
/// The logic behind the movement of the shapes, as well as the logic
/// behind the player's input, is dependent of the beat.
/// If the player steps on beat with the right input, then the shape is destroyed
/// on beat, while if the player missed the right timing, then the player needs
/// to rotate out of the shape that they came into.
/// Everything is defined on this script.
/// </summary>
public class ShapeBehaviour : MonoBehaviour
{
    [HideInInspector]
    public float waitingTime;

    public Vector3 waitPoint;
    Transform playerTransform;

    public string shape;

    GameManager gameManager;

    SpriteRenderer spriteRenderer; // easier to read and less code.

    public BeatParticleEmission deathParticlesPrefab;

    float timeToNextFullbeat;

    CameraBehaviour cameraBehaviour;

    Vector3 adjustPosition;

    int fullBeatCount;
    bool fullBeatCheck;
    bool halfBeatCheck;

    private void Awake()
    {
        playerTransform = FindObjectOfType<PlayerControl>().transform;
        gameManager = Singleton<GameManager>.Instance;
        spriteRenderer = GetComponent<SpriteRenderer>();

        MessagingService.SyncBeat += WaitForNextBeat;

        fullBeatCheck = false;
        timeToNextFullbeat = 2.4f / 1.4f;
        cameraBehaviour = FindObjectOfType<CameraBehaviour>();
    }

    void Update()
    {
        // The shader's _ActiveColor is 1 while the sprite color equals the active aura and 0
        // otherwise, and it is re-evaluated every frame.
        if(spriteRenderer.color == Singleton<GameManager>.Instance.activeAuraColor)
        {
            spriteRenderer.material.SetFloat("_ActiveColor", 1f);
        }
        else
        {
            spriteRenderer.material.SetFloat("_ActiveColor", 0f);
        }
        timeToNextFullbeat -= Time.deltaTime;
    }

    public void StartMoving()
    {
        StartCoroutine(MovementCoroutine(0.42857143f, 0.42857143f, 0.42857143f));
    }

    IEnumerator MovementCoroutine(float timeToWaitPoint, float backOffTime, float timeToMiddle)
    {
        float timePassed = 0;
        Vector3 startPos = transform.position;
        Vector3 moveVector = waitPoint - startPos;

        while (timePassed < timeToWaitPoint)
        {
            // With s = timePassed / timeToWaitPoint, the factor is s * (2 - s), an ease-out; at s
            // = 0.5 the shape has covered 75% of the distance.
            transform.position = startPos + moveVector * timePassed / timeToWaitPoint * (1 + (timeToWaitPoint - timePassed) / timeToWaitPoint);

            timePassed += Time.deltaTime;
            yield return null;
        }
        // The loop ends on the last frame before the duration runs out, so the exact endpoint is
        // written here.
        transform.position = waitPoint;

        yield return new WaitForSeconds(1f);
        // The flag is reset after the wait, but fullBeatCount is not, so the release comes when
        // the count next reaches two, which can be one or two whole beats away.
        fullBeatCheck = false;
        while (!fullBeatCheck)
        {
            yield return null;
        }

        // The back-off point lies one unit beyond the shape along the line from the player, so the
        // shape moves away from the player.
        Vector3 backPoint = transform.position - (playerTransform.position - transform.position).normalized;

        timePassed = 0;
        startPos = transform.position;
        moveVector = backPoint - startPos;

        while (timePassed < backOffTime)
        {
            transform.position = startPos + moveVector * timePassed / (backOffTime) * (1 + (backOffTime - timePassed) / backOffTime);

            timePassed += Time.deltaTime;
            yield return null;
        }
        transform.position = backPoint;

        // adjustPosition stays Vector3.zero unless SetAdjustPosition has stored a value first.
        moveVector = adjustPosition - transform.position;
        startPos = transform.position;
        timePassed = 0;

        while (timePassed < timeToMiddle)
        {
            transform.position = startPos + moveVector * timePassed / backOffTime;
            timePassed += Time.deltaTime;
            yield return null;
        }
        transform.position = adjustPosition;
        gameManager.shapesActive = false;
        // A wrong color and wrong shape shakes the camera and hides the shape at once. A wrong
        // color with the player's shape fades out after 0.5 s. Any match with the aura color
        // simply hides it.
        if(spriteRenderer.color != gameManager.activeAuraColor && shape != gameManager.currentPlayerShape)
        {
            Debug.Log(shape);
            cameraBehaviour.screenShake = true;
            gameObject.SetActive(false);
            yield break;
        }
        else if(shape == gameManager.currentPlayerShape && spriteRenderer.color != gameManager.activeAuraColor)
        {
            StopAllCoroutines();
            StartCoroutine(FadeCoroutine(0.5f, 0.5f));
            yield break;
        }
        else
        {
            gameObject.SetActive(false);
            yield break;
        }
    }

    private void OnTriggerEnter2D (Collider2D col)
    {
        if(col.tag == "Shield")
        {
            StopAllCoroutines();
            // The color is assigned before the new object's Start runs, so BeatParticleEmission
            // applies it to its particle system.
            Instantiate(deathParticlesPrefab, transform.position, transform.localRotation).startColor = spriteRenderer.color;
            StartCoroutine(FadeCoroutine(0.3f, 0f));
        }
    }

    IEnumerator FadeCoroutine(float fadeTime, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        float timeLeft = fadeTime;
        while (timeLeft > 0)
        {
            // Alpha falls linearly from 1 toward 0; with fadeTime 0.3, alpha is about 0.5 after
            // 0.15 s.
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, timeLeft / fadeTime);
            timeLeft -= Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
    }

    void WaitForNextBeat(SynchronizerData.BeatValue value, SynchronizerData.BeatType type)
    {
        if (value == SynchronizerData.BeatValue.WholeBeat && type == SynchronizerData.BeatType.OnBeat)
        {
            // Every whole on-beat increments the count; each second one raises fullBeatCheck and
            // starts the count again.
            fullBeatCount++;
            if(fullBeatCount == 2)
            {
                fullBeatCheck = true;
                fullBeatCount = 0;
            }
        }
    }

    public void SetAdjustPosition(int shapeIndex)
    {
        // The stored position comes from a dictionary keyed by the exact float Z angle, so an
        // angle missing from it throws KeyNotFoundException; an index other than 0, 1 or 2 leaves
        // adjustPosition unchanged.
        switch (shapeIndex)
        {
            case 0:
                adjustPosition = gameManager.circlePositions[transform.eulerAngles.z];
                break;
            case 1:
                adjustPosition = gameManager.boxPositions[transform.eulerAngles.z];
                break;
            case 2:
                adjustPosition = gameManager.ruePositions[transform.eulerAngles.z];
                break;
            default:
                break;
        }
    }
}
