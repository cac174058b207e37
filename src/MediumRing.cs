/*
 * A MonoBehaviour runs a drag-the-ring game. Update reads mouse or first-touch input, moves the
 * picked "Player" object, and decides each frame whether the drag goes on, stars pay out, a life
 * is spent or the round ends. Collisions with "roll"-tagged objects set the shared collide flag,
 * count passes and choose the star cap from the minutes that pass on timer1 between contacts.
 * newdistance holds a z window that moves ahead after each paid pass. StoreScore keeps the best
 * coinAmount and its time in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MediumRing : MonoBehaviour
{
    /// <summary>
    /// Set only by a press that hits a "Player" object, and the drag flags turn true only then, so
    /// the drag code reads it without a null check.
    /// </summary>
    private GameObject getTarget;
    private bool isMouseDragging;
    private bool isTouchDragging;
    /// <summary>
    /// World offset between the grabbed object and the pointer at press time, added back each frame
    /// so the object keeps its grip point instead of snapping to the cursor.
    /// </summary>
    private Vector3 offsetValue;
    /// <summary>
    /// Its z (screen depth at press time) is reused for every later mouse ScreenToWorldPoint call,
    /// which keeps the drag on one depth plane.
    /// </summary>
    private Vector3 positionOfScreen;
    /// <summary>
    /// Static: set true while the ring is held in the free band and false when the round ends.
    /// </summary>
    public static bool timergo = false;
    public Text life_no;
    private int passes = 0;
    private int lives = 0;
    public GameObject wire;
    public GameObject over;
    public GameObject timer;
    public GameObject hand;
    public GameObject life;
    public GameObject happy, sad, retry, particle, go;
    public AudioClip Beep_Sound, target_Sound;
    /// <summary>
    /// Stays false until the first "roll" contact, which only arms it and counts no pass.
    /// </summary>
    private bool first = false;
    private AudioSource mAudioSource;
    private bool check = false;
    private Camera mainCam;
    /// <summary>
    /// Negated, it gives the start of a 2-unit z window where a held object is pulled down;
    /// starting at -19 the window is 19 &lt; z &lt; 21.
    /// </summary>
    float newdistance;
    float distance;
    float passLimit;
    bool collide = false;
    /// <summary>
    /// down is set after a life is spent or the round is lost, and it blocks the release branch
    /// until the next drag clears it.
    /// </summary>
    bool starTimerStarted = false, lifeGiven = false, down = false;
    bool ended = false;
    /// <summary>
    /// Whole minutes read from timer1: prevTime at the last exit, curTime at the next contact, and
    /// calTime is their gap.
    /// </summary>
    int calTime, prevTime, curTime;

    public GameObject[] inGameMenuStars;
    int collectedStarsCount = 0;
    /// <summary>
    /// Set to 3, 2 or 1 from calTime, and stays 0 until a contact with a positive gap.
    /// </summary>
    private int MAXIMUM_STARS_COUNT;
    public GameObject stars;
    private Animator star_Animator;
    /// <summary>
    /// speed scales the camera Lerp; maxSpeed is the sink rate in units per second.
    /// </summary>
    float speed = 3;
    float maxSpeed = 5f;
    private Animator anim;
    public static bool showPart;
    int coinAmount;
    public Text strScore;
    /// <summary>
    /// Blocks a second payout for the same pass until the object moves 37 units past obstacle.
    /// </summary>
    bool starcheck = false;
    bool Ringscore = false;
    /// <summary>
    /// z of the held object at the last payout.
    /// </summary>
    private float obstacle;
    void Start()
    {
        anim = life.GetComponent<Animator>();
        mAudioSource = GetComponent<AudioSource>();
        particle.SetActive(true);
        mainCam = Camera.main;
        // -19 places the first pull-down window at 19 < z < 21.
        newdistance = -19f;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.tag == "roll")
        {
            if (mAudioSource != null && target_Sound != null && first)
            {
                // Ringscore lets passes rise once per pass; it is cleared when that pass pays out
                // stars.
                if (!Ringscore)
                {
                    passes++;
                    Ringscore = true;
                }
                // Plays on every contact while passes stays a multiple of five.
                if (passes % 5 == 0)
                {
                    mAudioSource.PlayOneShot(target_Sound);
                }
            }
            else
            {
                first = true;
            }
            // Example: exit at minute 2, contact at minute 6 gives calTime 4 and a cap of 2 stars;
            // a contact in the same minute gives 0 and leaves the cap unchanged.
            curTime = timer1.minutes;
            calTime = curTime - prevTime;
            if (calTime <= 3 && calTime > 0)
            {
                MAXIMUM_STARS_COUNT = 3;
            }
            else if (calTime <= 7 && calTime > 3)
            {
                MAXIMUM_STARS_COUNT = 2;
            }
            else if (calTime > 7)
            {
                MAXIMUM_STARS_COUNT = 1;
            }
            collide = true;
            showPart = true;
        }
    }
    /// <summary>
    /// Records the minute of leaving, so the next contact measures its gap from this exit.
    /// </summary>
    public void OnCollisionExit(Collision other)
    {
        collide = false;
        prevTime = timer1.minutes;
    }
    void Update()
    {
        // Runs on the first frame only: shows go and hides the particle that Start turned on.
        if (!check)
        {
            go.SetActive(true);
            particle.SetActive(false);
            check = true;
        }
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            getTarget = ReturnClickedObject(out hit);
            if (getTarget != null)
            {
                isMouseDragging = true;
                isTouchDragging = true;
                ended = false;
                positionOfScreen = Camera.main.WorldToScreenPoint(getTarget.transform.position);
                offsetValue = getTarget.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, positionOfScreen.z));
            }
        }
        // A mouse release ends the mouse drag; otherwise any active touch clears isTouchDragging.
        if (Input.GetMouseButtonUp(0))
        {
            isMouseDragging = false;
        }
        else if (Input.touchCount > 0)
        {
            isTouchDragging = false;
        }
        if (isMouseDragging)
        {
            // First frame of a new drag after a life was spent: hides sad after 3 s.
            if (down)
            {
                StartCoroutine(imgGone(sad));
                down = false;
            }
            // The lifeGiven latch grants one life per multiple of five; it re-arms only once passes
            // moves off that multiple.
            if (passes % 5 == 0 && passes > 0)
            {
                if (!lifeGiven)
                {
                    happy.SetActive(true);
                    StartCoroutine(imgGone(happy));
                    anim.SetTrigger("shake");
                    lives++;
                    life_no.text = lives + "";
                    lifeGiven = true;
                }
            }
            else
            {
                lifeGiven = false;
            }

            // Uses the press-time depth so the pointer maps onto the same plane the object was
            // grabbed at.
            Vector3 trackPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, positionOfScreen.z);
            Vector3 newPosition = Camera.main.ScreenToWorldPoint(trackPosition) + offsetValue;
            // With newdistance -19 the window is 19 < z < 21; an object above y -0.6 in it sinks
            // at 5 units per second.
            float newnegativedistance = -newdistance;
            float newdistanceposition = newnegativedistance + 2;
            if (getTarget.transform.position.z > newnegativedistance && getTarget.transform.position.z < newdistanceposition)
            {
                if (getTarget.transform.position.y > -0.6)

                    getTarget.transform.position += Vector3.down * Time.deltaTime * maxSpeed;
            }
            // While touching a roll, inside the window the object sinks to -0.8 before it follows
            // the pointer; outside, it follows only while rounded y is within ±0.8, otherwise y is
            // clamped to -0.6.
            if (collide)
            {
                go.SetActive(false);
                // Rounds to two decimals: y 0.799 becomes 0.8, fails the < 0.8 test and is
                // clamped.
                float yrounds = Mathf.Round(getTarget.transform.position.y * 100f) / 100f;
                float collidenegativedistance = -newdistance;
                float collidedistanceposition = collidenegativedistance + 2;
                if (getTarget.transform.position.z > collidenegativedistance && getTarget.transform.position.z < collidedistanceposition)
                {
                    if (getTarget.transform.position.y > -0.8)
                        getTarget.transform.position += Vector3.down * Time.deltaTime * maxSpeed;
                    else
                        getTarget.transform.position = newPosition;
                }
                else
                {
                    if (yrounds > -0.8 && yrounds < 0.8)
                        getTarget.transform.position = newPosition;
                    else
                        getTarget.transform.position = new Vector3(getTarget.transform.position.x, -0.6f, getTarget.transform.position.z);
                }
            }

            else if ((transform.position.y > -0.6f && transform.position.y < 0.6f) || ((transform.position.x < -0.6f) && (transform.position.x > 0.6f)))
            {
                ResetStars();
                stars.SetActive(false);
                go.SetActive(false);
                timergo = true;
                // Past z -21 the object is not moved; the over screen and hand are shown instead.
                if (getTarget.transform.position.z <= -21)
                {
                    over.SetActive(true);
                    timer.SetActive(false);
                    hand.SetActive(true);
                }
                else
                    getTarget.transform.position = newPosition;
            }
            else if (!ended)
            {
                // This branch ends the round without checking lives; ended keeps it to once a drag.
                if (mAudioSource != null && Beep_Sound != null)
                {
                    mAudioSource.PlayOneShot(Beep_Sound);
                }
                particle.SetActive(true);
                over.SetActive(true);
                hand.SetActive(true);
                timer.SetActive(false);
                go.SetActive(false);
                timergo = false;
                StartCoroutine(showRetry(2f));
                ended = true;
            }
        }
        else
        {
            // While nothing is held, the best score is checked against PlayerPrefs every frame.
            StoreScore();
            if (getTarget != null && !down)
            {
                // A released object first falls until y reaches -0.6, and only then is it judged.
                if (getTarget.transform.position.y > -0.6)
                {
                    getTarget.transform.position += Vector3.down * Time.deltaTime * maxSpeed;
                }
                else if (collide)
                {
                    // With newdistance -19, passLimit is 20, so a pass counts while
                    // -20 < distance < 19.
                    distance = wire.transform.position.z - getTarget.transform.position.z;
                    passLimit = -newdistance + 1;
                    if (distance < -newdistance && distance > -passLimit)
                    {
                        // Pays once per pass: adds the current cap to coinAmount and clears
                        // Ringscore so the next contact can count a new pass.
                        if (!starcheck)
                        {
                            obstacle = getTarget.transform.position.z;
                            stars.SetActive(true);
                            coinAmount = coinAmount + MAXIMUM_STARS_COUNT;
                            strScore.text = coinAmount + "";
                            starcheck = true;
                            Ringscore = false;
                        }
                        // Re-arms the payout 37 units past the last paid z: obstacle 10 re-arms at
                        // z 47 or more.
                        float newobs = obstacle + 37;
                        if (newobs <= getTarget.transform.position.z)
                            starcheck = false;
                        // Camera target x 30, y 4, z 20 - distance: distance 5 gives z 15, and the
                        // Lerp factor deltaTime * 3 eases the camera toward it.
                        Vector3 newpos = new Vector3(30, 4, 20 - distance);
                        mainCam.transform.position = Vector3.Lerp(mainCam.transform.position, newpos, Time.deltaTime * speed);
                        // Moves the windows ahead: distance 5 gives newdistance -32.8, a pull-down
                        // window of 32.8 < z < 34.8 and passLimit of 33.8.
                        newdistance = distance - 37.8f;
                        // starTimerStarted ensures the one-star-per-second coroutine is started
                        // only once.
                        if (!starTimerStarted)
                        {
                            StartCoroutine(startime());
                            starTimerStarted = true;
                        }
                    }
                }
                else
                {
                    // Resting low without a roll contact: spends a life if there is one, else ends
                    // the round.
                    if (lives > 0)
                    {
                        retry.SetActive(false);
                        mAudioSource.Stop();
                        hand.SetActive(false);
                        // Respawns 58 units behind generator.zpos: zpos 100 gives z 42.
                        float respawnZ = generator.zpos - 58;
                        timer.SetActive(true);
                        sad.SetActive(true);
                        // sad was just activated, so this hides over and hand every time.
                        if (sad.activeSelf)
                        {
                            over.SetActive(false);
                            hand.SetActive(false);
                        }
                        getTarget.transform.position = new Vector3(getTarget.transform.position.x, -0.6f, respawnZ);
                        lives--;
                        life_no.text = lives + "";
                        // Blocks this branch until the next drag, whose first frame hides sad.
                        down = true;
                    }
                    else
                    {
                        if (mAudioSource != null && Beep_Sound != null)
                        {
                            mAudioSource.PlayOneShot(Beep_Sound);
                        }
                        particle.SetActive(true);
                        over.SetActive(true);
                        hand.SetActive(true);
                        timer.SetActive(false);
                        go.SetActive(false);
                        timergo = false;
                        StartCoroutine(showRetry(2f));
                        // As above, down stops this branch from repeating.
                        down = true;
                    }
                }
            }
        }
        // Follows the first touch with the same collide, free-band and end rules as the mouse, but
        // maps the touch at depth 0 instead of the press depth and grants no lives.
        if (isTouchDragging)
        {
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                Vector3 position = new Vector3(touch.position.x, touch.position.y, 0.0F);
                Vector3 newposi = Camera.main.ScreenToWorldPoint(position) + offsetValue;
                if (collide)
                {
                    go.SetActive(false);
                    float yrounds = Mathf.Round(getTarget.transform.position.y * 100f) / 100f;
                    float newnegativedistance = -newdistance;
                    float newdistanceposition = newnegativedistance + 2;
                    if (getTarget.transform.position.z > newnegativedistance && getTarget.transform.position.z < newdistanceposition)
                    {
                        if (getTarget.transform.position.y > -0.8)
                            getTarget.transform.position += Vector3.down * Time.deltaTime * maxSpeed;
                        else
                            getTarget.transform.position = newposi;
                    }
                    else
                    {
                        if (yrounds > -0.8 && yrounds < 0.8)
                            getTarget.transform.position = newposi;
                        else
                            getTarget.transform.position = new Vector3(getTarget.transform.position.x, -0.6f, getTarget.transform.position.z);
                    }
                }

                else if ((transform.position.y > -0.6f && transform.position.y < 0.6f) || ((transform.position.x < -0.6f) && (transform.position.x > 0.6f)))
                {
                    ResetStars();
                    stars.SetActive(false);
                    go.SetActive(false);
                    timergo = true;
                    if (getTarget.transform.position.z <= -21)
                    {
                        over.SetActive(true);
                        timer.SetActive(false);
                        hand.SetActive(true);
                    }
                    else
                        getTarget.transform.position = newposi;
                }
                else if (!ended)
                {
                    if (mAudioSource != null && Beep_Sound != null)
                    {
                        mAudioSource.PlayOneShot(Beep_Sound);
                    }
                    particle.SetActive(true);
                    over.SetActive(true);
                    hand.SetActive(true);
                    timer.SetActive(false);
                    go.SetActive(false);
                    timergo = false;
                    StartCoroutine(showRetry(2f));
                    ended = true;
                }
            }
        }
    }
    /// <summary>
    /// Casts from the mouse and returns the hit object only if its transform is tagged "Player";
    /// scaling the direction does not limit range, since the cast has no maximum distance.
    /// </summary>
    GameObject ReturnClickedObject(out RaycastHit hit)
    {
        GameObject target = null;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray.origin, ray.direction * 10, out hit))
        {
            if (hit.transform.tag == "Player")
            {
                target = hit.collider.gameObject;
            }
        }
        return target;
    }
    /// <summary>
    /// Waits t seconds, hides the particle and over screen, shows retry and stops audio; the loop
    /// body runs once.
    /// </summary>
    IEnumerator showRetry(float t)
    {
        while (true)
        {
            yield return new WaitForSeconds(t);
            particle.SetActive(false);
            over.SetActive(false);
            retry.SetActive(true);
            mAudioSource.Stop();
            yield break;
        }
    }
    /// <summary>
    /// Shows the next menu star with its "reach" trigger and stops at the cap: a cap of 2 lights
    /// indices 0 and 1, then returns.
    /// </summary>
    public void StarCollected()
    {
        if (collectedStarsCount > MAXIMUM_STARS_COUNT - 1)
        {
            return;
        }

        star_Animator = inGameMenuStars[collectedStarsCount].GetComponent<Animator>();
        star_Animator.SetTrigger("reach");
        inGameMenuStars[collectedStarsCount].SetActive(true);
        collectedStarsCount++;
    }
    /// <summary>
    /// Hides only the first MAXIMUM_STARS_COUNT stars; with a cap of 0 none are hidden.
    /// </summary>
    public void ResetStars()
    {
        collectedStarsCount = 0;
        for (int i = 0; i < MAXIMUM_STARS_COUNT; i++)
        {
            inGameMenuStars[i].SetActive(false);
        }
    }
    /// <summary>
    /// Runs for the life of the component once started, calling StarCollected every second.
    /// </summary>
    IEnumerator startime()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            StarCollected();

        }
    }
    /// <summary>
    /// Hides the given object 3 s after the call.
    /// </summary>
    IEnumerator imgGone(GameObject emoji)
    {
        while (true)
        {
            yield return new WaitForSeconds(3f);
            emoji.SetActive(false);
            yield break;
        }
    }
    /// <summary>
    /// A stored 0 counts as unset, so the first call writes even a score of 0; after that, only a
    /// higher coinAmount overwrites both "scoreM" and "timeM".
    /// </summary>
    void StoreScore()
    {
        int score = coinAmount;
        int time = timer1.minutes;
        if (PlayerPrefs.GetInt("scoreM") == 0)
        {
            PlayerPrefs.SetInt("scoreM", score);
            PlayerPrefs.SetInt("timeM", time);
        }
        else
        {
            if (PlayerPrefs.GetInt("scoreM") < score)
            {
                PlayerPrefs.SetInt("scoreM", score);
                PlayerPrefs.SetInt("timeM", time);
            }
        }

    }
}
