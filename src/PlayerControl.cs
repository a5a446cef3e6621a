/*
 * Turns gamepad and keyboard input into three kinds of action: choosing the aura color, stepping
 * the player through the shapes, and pointing the shield. Color buttons write
 * GameManager.activeAuraColor and spawn an expanding circle; L and R move currentShape through
 * GameManager.shapes using an animator trigger or a short rotation; directions set
 * ShieldRotate.targetRotationIndex, which ShieldRotate then animates. The rotating flag blocks
 * further shape changes until RotateCoroutine finishes or SetFalse is called from outside. Start
 * needs at least three entries in both GameManager.shapes and colorList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
// This is the player script that handles input from the player
public class PlayerControl : MonoBehaviour
{
    bool rotating;
    Vector2 controlStickInput;
    Coroutine controlStickDelayCoroutine;
    [SerializeField]
    float controlStickDelay;
    ShieldRotate shieldRotate;

    SpriteRenderer backgroundSpriteRenderer;

    public bool expanding;

    Animator ownAnimator;

    GameObject expandCircle;

    GameManager gameManager;

    CircleCollider2D ownCircleCollider2D;
    PolygonCollider2D ownPolygonCollider2D;
    bool inBeat;
    bool dirtyInputSound;
    public string currentShape;

    private void Awake()
    {
        inBeat = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        rotating = false;
        ownAnimator = GetComponent<Animator>();
        shieldRotate = FindObjectOfType<ShieldRotate>();

        // GetInput compares this renderer's color with the wanted aura to skip re-selecting it; it
        // is set to colorList[0] here and ChangeAura does not change it.
        backgroundSpriteRenderer = GameObject.Find("BackgroundCircle").GetComponent<SpriteRenderer>();
        expandCircle = Resources.Load("BackgroundExpand") as GameObject;

        gameManager = Singleton<GameManager>.Instance;

        expanding = false;

        // ChangeAnimation switches on literal shape names, so the entries in shapes must match
        // those strings for a shape change to take effect.
        currentShape = gameManager.shapes[0];

        backgroundSpriteRenderer.color = gameManager.colorList[0];

        ownPolygonCollider2D = GetComponent<PolygonCollider2D>();
        ownCircleCollider2D = GetComponent<CircleCollider2D>();

        MessagingService.SyncBeat += WaitForNextBeat;
    }

    // Update is called once per frame
    void Update()
    {
        GetInput();
    }

    void GetInput()
    {
        // A or 1 selects colorList[1], B or 2 selects colorList[2] and X or 3 selects
        // colorList[0]; no aura change is taken while expanding is true.
        if (Input.GetButtonDown("AButton") || Input.GetKeyDown(KeyCode.Alpha1))
        {
            if (!expanding && backgroundSpriteRenderer.color != gameManager.colorList[1])
            {
                dirtyInputSound = true;
                ChangeAura(gameManager.colorList[1]);
            }
        }
        if (Input.GetButtonDown("BButton") || Input.GetKeyDown(KeyCode.Alpha2))
        {
            if (!expanding && backgroundSpriteRenderer.color != gameManager.colorList[2])
            {
                dirtyInputSound = true;
                ChangeAura(gameManager.colorList[2]);
            }
        }
        if (Input.GetButtonDown("XButton") || Input.GetKeyDown(KeyCode.Alpha3))
        {
            if (!expanding && backgroundSpriteRenderer.color != gameManager.colorList[0])
            {
                dirtyInputSound = true;
                ChangeAura(gameManager.colorList[0]);
            }
        }
        if (Input.GetButtonDown("YButton"))
        {
        }
        // L or Q steps the shape with direction -1 and R or E with +1, but only when no shape
        // change is in progress.
        if ((Input.GetButtonDown("L") || Input.GetKeyDown(KeyCode.Q)) && !rotating)
        {
            dirtyInputSound = true;
            ChangeAnimation(-1);
        }
        if ((Input.GetButtonDown("R") || Input.GetKeyDown(KeyCode.E)) && !rotating)
        {
            dirtyInputSound = true;
            ChangeAnimation(1);
        }
        // Both axes are negated, so a raw Horizontal below -0.98 or the right arrow sets index 1,
        // a raw Horizontal above 0.98 or the left arrow sets 3, a raw Vertical below -0.98 or the
        // down arrow sets 2, and a raw Vertical above 0.98 or the up arrow sets 4.
        controlStickInput = new Vector2(-Input.GetAxis("Horizontal"), -Input.GetAxis("Vertical"));
        // Right
        if (controlStickInput.x > 0.98f || Input.GetKeyDown(KeyCode.RightArrow))
        {
            // A running delay coroutine blocks every direction, so a held stick changes the target
            // at most once per controlStickDelay seconds.
            if (controlStickDelayCoroutine == null && !expanding)
            {
                dirtyInputSound = true;
                controlStickDelayCoroutine = StartCoroutine(ControlStickDelayCoroutine(1));
            }
        }
        // Left
        if(controlStickInput.x < -0.98f || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            if (controlStickDelayCoroutine == null && !expanding)
            {
                dirtyInputSound = true;
                controlStickDelayCoroutine = StartCoroutine(ControlStickDelayCoroutine(3));
            }
        }
        // Down
        if(controlStickInput.y > 0.98f || Input.GetKeyDown(KeyCode.DownArrow))
        {
            if(controlStickDelayCoroutine == null && !expanding)
            {
                dirtyInputSound = true;
                controlStickDelayCoroutine = StartCoroutine(ControlStickDelayCoroutine(2));
            }
        }
        // Up
        if(controlStickInput.y < -0.98f || Input.GetKeyDown(KeyCode.UpArrow))
        {
            if (controlStickDelayCoroutine == null && !expanding)
            {
                dirtyInputSound = true;
                controlStickDelayCoroutine = StartCoroutine(ControlStickDelayCoroutine(4));
            }
        }
    }

    IEnumerator ControlStickDelayCoroutine(int newShieldRotation)
    {
        // The target is set at once; the wait that follows only acts as a cooldown, and
        // ShieldRotate.Update performs the movement.
        shieldRotate.targetRotationIndex = newShieldRotation;
        yield return new WaitForSeconds(controlStickDelay);
        controlStickDelayCoroutine = null;
    }

    void ChangeAura(Color color)
    {
        // ShapeBehaviour and ShockwaveParticles read this shared color to decide matches and to
        // tint the wave.
        gameManager.activeAuraColor = color;
        GameObject backgroundExpand = Instantiate(expandCircle, transform.position, Quaternion.identity);
        backgroundExpand.GetComponent<SpriteRenderer>().color = color;
        backgroundExpand.GetComponent<BackgroundExpand>().Expand();
    }

    void ChangeAnimation(int direction)
    {
        rotating = true;
        // Circle +1 becomes shapes[1] at 45 degrees and Circle -1 becomes shapes[2] at 0 degrees,
        // both through ToBox. Box -1 and Rue +1 become shapes[0] through ToCircle. Box +1 and Rue
        // -1 rotate, and the coroutine writes the final shape, shapes[2] and shapes[1]
        // respectively. The animator paths leave rotating true until SetFalse runs.
        switch (currentShape)
        {
            case "CircleShape":
                ownAnimator.SetTrigger("ToBox");
                if (direction == 1)
                {
                    transform.eulerAngles = new Vector3(0,0,45f);
                    currentShape = gameManager.shapes[1];
                }
                else
                {
                    transform.eulerAngles = new Vector3(0, 0, 0);
                    currentShape = gameManager.shapes[2];
                }
                break;
            case "BoxShape":
                if (direction == 1)
                {
                    StartCoroutine(RotateCoroutine(2,direction));
                    currentShape = gameManager.shapes[1];
                }
                else
                {
                    ownAnimator.SetTrigger("ToCircle");
                    currentShape = gameManager.shapes[0];
                }
                break;
            case "RueShape":
                if (direction == 1)
                {
                    ownAnimator.SetTrigger("ToCircle");
                    currentShape = gameManager.shapes[0];
                }
                else
                {
                    StartCoroutine(RotateCoroutine(1,direction));
                    currentShape = gameManager.shapes[1];
                }
                break;
            default: break;
        }
    }

    IEnumerator RotateCoroutine(int newShape, int direction)
    {
        float timePassed = 0;
        Vector3 startRota = transform.eulerAngles;
        while (timePassed < 0.1666f)
        {
            // The rate is 45 * 6 = 270 degrees per second, so about 0.1666 s of frames turns
            // roughly 45 degrees; direction +1 lowers the Z angle and -1 raises it.
            transform.eulerAngles -= direction * new Vector3(0, 0, Time.deltaTime * (360 / 8) * 6);
            timePassed += Time.deltaTime;
            yield return null;
        }
        // The final angle is set to the starting angle plus 45 degrees whatever the frame timing,
        // and only then are the shape and the lock updated.
        transform.eulerAngles = new Vector3(0, 0, startRota.z + 45f);
        currentShape = gameManager.shapes[newShape];
        rotating = false;
    }

    /// <summary>
    /// Clears the shape lock and picks the collider: 0 enables only the circle collider, and any
    /// other value enables only the polygon collider.
    /// </summary>
    public void SetFalse(int shape)
    {
        rotating = false;
        if (shape == 0) { EnableCircleCollider(); }
        else { EnablePolygonCollider(); }
    }

    void EnableCircleCollider()
    {
        ownCircleCollider2D.enabled = true;
        ownPolygonCollider2D.enabled = false;
    }

    void EnablePolygonCollider()
    {
        ownCircleCollider2D.enabled = false;
        ownPolygonCollider2D.enabled = true;
    }

    void WaitForNextBeat(SynchronizerData.BeatValue value, SynchronizerData.BeatType type)
    {
        // Any SixteenthBeat event clears the flag, whatever its beat type.
        if (value == SynchronizerData.BeatValue.SixteenthBeat && dirtyInputSound)
        {
            dirtyInputSound = false;
        }
    }
}
