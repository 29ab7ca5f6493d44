/*
 * Runs one enemy character as a state machine that advances once per physics step. FixedUpdate
 * measures whether the player is visible, then calls the routine for the current State. Each
 * routine moves the Rigidbody along A* paths from the Seeker, draws or sheathes weapons through
 * Animator parameters, and changes state through the Set...State methods; all of these except
 * SetMegaAttackState call InitState to reset animation flags, the current path and the state start
 * time. SetDamage takes hits from outside and either blocks, stuns or knocks the character out,
 * saving its position so OnEnable can restore it asleep. The CheckOptim coroutine skips all
 * FixedUpdate logic while the player is far away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// An enemy whose behaviour is chosen by the State field on each physics step. It overrides
/// SetDamage, Pause, Unpause and FixedUpdate from Damageable. It drives the Animator that Start
/// stores in lc, and it advances the myTime and myLastTime timers itself in FixedUpdate, so state
/// timings stop while the game is paused.
/// </summary>
public class Ia : Damageable
{

////////////////////////////////////////////////////////
    // DEBUG and GAMEPLAY INFO BELOW
    /////////////////////////////////////////////////////
    public bool lookOut = false;
    /// <summary>
    /// IsAlerted counts Track, Shoot, Hit, Fight, Block, Attack and MegaAttack as alerted, and IsKO
    /// counts Sleep and Float as knocked out. Normal, Wonder and Off are neither. FixedUpdate has
    /// no per-step routine for Off, Shoot is entered only from Track or Wonder, and MegaAttack is
    /// reached through SetAttackState.
    /// </summary>
    public enum State { Normal, Shoot, Track, Wonder, Sleep, Fight, Attack, MegaAttack, Hit, Float, Block,Off }
    /// <summary>
    /// Start honours only Normal, Track, Sleep and Off here. Any other value leaves state at its
    /// default, Normal, without InitState or a path request. OnEnable runs before Start and sets
    /// this to Sleep when the saved story already holds this character.
    /// </summary>
    public State initState = State.Normal;
    /// <summary>
    /// Start copies this into life. SetDamage also uses it to scale star colours: a star at half of
    /// lifeMax is pure yellow, lower stars shade toward red and higher ones toward green.
    /// </summary>
    public float lifeMax = 5;
    /// <summary>
    /// A shot lowers this by one only while it is positive and the weapon reports that it fired.
    /// Zero stops all shooting. A negative value, which Start sets for look-outs, is never lowered,
    /// so it never runs out.
    /// </summary>
    public int ammo = 10;
    /// <summary>
    /// Real seconds spent in the last FixedUpdate pass, measured up to the water-contact step. It
    /// keeps its old value when the pass returns early for optimisation or pause.
    /// </summary>
    public float fixedUpdateTime;
    /// <summary>
    /// Start sets this to 2. InitState uses it for the speaker offset, and OnTriggerStay uses half
    /// of it as the depth test for floating.
    /// </summary>
    private float height;
    private float radius;
    /// <summary>
    /// OnCollisionStay sets this, and every unpaused FixedUpdate clears it after running the state
    /// routine. Hit therefore sees only ground contacts reported since the previous clear.
    /// </summary>
    private bool isGrounded = false;
    /// <summary>
    /// Position recorded by the previous Move call. Move compares against it to decide whether the
    /// character actually advanced.
    /// </summary>
    private Vector3 lastPos;
    /// <summary>
    /// Horizontal knock-back velocity of the last hit. Hit and Sleep turn toward its opposite, so
    /// the character faces the side the blow came from.
    /// </summary>
    private Vector3 lastImpact;
    [HideInInspector]
    public bool keepCalm = false;

    public Texture2D attackIcon;
    /// <summary>
    /// Robots ignore damage while asleep, take triple damage from "magneticArrow", and explode and
    /// are destroyed when knocked out or floating. GuildWarriors block every hit whose origin is
    /// not "bomb".
    /// </summary>
    public enum IAType { Pirate, Robot, GuildWarrior }
    public IAType iaType = IAType.Pirate;
    /// <summary>
    /// Each value is an index into heldWeapon, hungWeapon and the shoot-origin arrays, and Max is
    /// their length. The same integer is written to the Animator's GetWeaponNb and GetBackWeaponNb,
    /// where 0 (None, the fist) means no request is pending.
    /// </summary>
    public enum WeaponType { None, Anchor, Cimetar, Sword, Crossbow, RobotLaser, Cannon, LaunchArrow, Max}
    /// <summary>
    /// The weapon currently in hand. GetWeapon changes it only after the Animator's GetWeapon curve
    /// confirms a draw or sheathe, or at once for weapons whose held and hung objects are the same.
    /// </summary>
    private WeaponType selectedWeapon = WeaponType.None;
    /// <summary>
    /// SetDamage sets this when a hit is not blocked, and MegaAttack clears it when it spawns a new
    /// pre-hit zone. While it is set, Update advances the pre-hit particles by an extra 11 ×
    /// deltaTime each frame, so a hit shortens the wind-up.
    /// </summary>
    private bool fastForward;
    private ParticleSystem prehitZoneParticles;
    /// <summary>
    /// SetBuzz sets this true. Update then jitters the Animator's transform by up to buzzScale on
    /// each axis for as long as MasterManager.timeFreeze stays above zero, and afterwards clears it
    /// and re-centres the transform.
    /// </summary>
    private bool buzzOn;
    private Vector3 buzzInitPosition;
    private float buzzScale;

    // variable visibility properties
    private int nbTimesSeen = 0;
    /// <summary>
    /// Seconds of uninterrupted visibility. It is reset to zero on any step the player is not seen.
    /// Normal compares it with a distance-scaled delay to decide when to start tracking.
    /// </summary>
    private float timeSeen = 0f;
    /// <summary>
    /// Seconds since the player was last seen. Track gives up after trackMaxDelay. Wonder pins it
    /// to 6 while walking and treats values above wonderMaxDelay as the end of a wait.
    /// </summary>
    private float timeNotSeen = 0f;

    /// <summary>
    /// seen is this step's visibility result and lastSeen the previous one. nbTimesSeen counts only
    /// false-to-true changes, so a long sighting counts once.
    /// </summary>
    private bool seen = false;
    private bool lastSeen = false;

    /// <summary>
    /// A frame slot from 0 to 59. Normal runs CheckSurroundings only on frames whose count modulo
    /// 60 equals it, which spreads the overlap queries of many characters across frames.
    /// </summary>
    private int randomFrameOffset;

    //////////////////////////////////////////////////////////////////////////////////
    // Component Declaration
    //////////////////////////////////////////////////////////////////////////////////

    // GameObject state
    private State state;
    /// <summary>
    /// Value of myTime when InitState last ran. Attack measures its 0.25 s and 2 s MegaAttack marks
    /// from it.
    /// </summary>
    private float stateStartTime;

    // Varaibles
    private float life;


    // Wonder parameters
    private float seenDelay = 2f; // player visibility delay before tracking
    /// <summary>
    /// Radius for fighting. Track and Wonder switch to Fight inside it, and Fight and Block fall
    /// back to Track once the player leaves it.
    /// </summary>
    public float meleeDistance = 2f; 
    /// <summary>
    /// Used as the sight ray length, the radius for CheckSurroundings, the divisor of the tracking
    /// delay in Normal, and, multiplied by reinitDistanceCoeff, the distance at which CheckReinit
    /// destroys the character. Start multiplies it by 1.3 for look-outs.
    /// </summary>
    public float visibilityDistance = 30f; // vision distance

    /// <summary>
    /// Path markers farther than this are ignored by FindClosestPath. The comparison uses the
    /// squared value, 25.
    /// </summary>
    private float normalPathMaxDistance = 5f;

    private float normalSpeed = 1f;
    private float trackSpeed = 5f;
    private int trackedTimes = 0;
    /// <summary>
    /// Wonder increments trackedTimes each time a wait ends and rolls a new point only while the
    /// count stays below this. With 2 that allows one re-roll before Wonder returns to Normal.
    /// </summary>
    private int trackMaxTimes = 2;
    /// <summary>
    /// Track switches to Wonder once timeNotSeen exceeds this many seconds.
    /// </summary>
    public float trackMaxDelay = 20f;

    /// <summary>
    /// Upward speed given by an unblocked hit or a knock-out. The horizontal part comes from the
    /// impact.
    /// </summary>
    private float stunnedVerticalSpeed = 3f;
    /// <summary>
    /// Upward speed given by a blocked hit, a little lower than a stun.
    /// </summary>
    private float blockedVerticalSpeed = 2f;

    // Wonder parameters
    private float wonderMaxDelay = 10f;
    /// <summary>
    /// Half-width of the square around wonderPosition from which Wonder picks its re-roll point, so
    /// offsets range from -10 to 10 m on x and z.
    /// </summary>
    private float wonderRadius = 10f;
    /// <summary>
    /// While Wonder walks, it pins timeNotSeen to wonderMaxDelay minus this, which is 6. After
    /// arriving, timeNotSeen climbs from 6 to 10, so the character waits about 4 s before the next
    /// decision.
    /// </summary>
    private float wonderWaitDelay = 4f;
    /// <summary>
    /// Position of the water trigger that started Float. Float holds the body near 0.2 m above its
    /// y.
    /// </summary>
    private Vector3 floatingRef = new Vector3();
    private Vector3 wonderPosition = new Vector3();

    /// <summary>
    /// Fight and Block start an attack on a step with probability deltaTime / attackPeriod, which
    /// averages one attack every 2 s of fighting.
    /// </summary>
    public float attackPeriod = 2f;
    /// <summary>
    /// Fight starts a block on a step with probability deltaTime / blockPeriod. With a 0.02 s step
    /// that is about 6.7 % per step, averaging one block every 0.3 s.
    /// </summary>
    public float blockPeriod = 0.3f;

    /// <summary>
    /// Chance that SetAttackState picks a plain Attack. The rest become MegaAttack, unless the
    /// player is on the head.
    /// </summary>
    public float normalAttackRatio = 0.5f;
    /// <summary>
    /// Chance that an alerted character blocks a hit while it is not attacking, asleep or floating.
    /// </summary>
    public float hitBlockRatio = 0.5f;


    // Weapon References
    public WeaponType rangePref = WeaponType.Anchor;
    public WeaponType meleePref = WeaponType.Anchor;
    /// <summary>
    /// Weapons shown in the hand, indexed by WeaponType. A scale of zero hides one. Crossbow,
    /// RobotLaser and LaunchArrow store the same object here and in hungWeapon, which GetWeapon
    /// treats as needing no draw animation.
    /// </summary>
    private GameObject[] heldWeapon = new GameObject[(int)WeaponType.Max];
    /// <summary>
    /// Weapons shown on the body while not in hand. Only Anchor, Cannon and Sword have a separate
    /// object here.
    /// </summary>
    private GameObject[] hungWeapon = new GameObject[(int)WeaponType.Max];
    /// <summary>
    /// The "origin" child of each held weapon. Shoot fires from the selected weapon's entry.
    /// </summary>
    private Transform[] weaponShootOrigin = new Transform[(int)WeaponType.Max];
    /// <summary>
    /// Each non-null entry points to the same "cachedWeaponOrigin" child of this character.
    /// IsPlayerShootable casts its ray from there, so the test does not depend on which weapon is
    /// drawn.
    /// </summary>
    private Transform[] cachedWeaponShootOrigin = new Transform[(int)WeaponType.Max];


    // Player vision properties
    private float horizontalFov = 0.86f;
    private float verticalFov = 0.86f;

    // Player vision properties
    private float reinitDistanceCoeff = 8f;

    /// <summary>
    /// Prefabs that MegaAttack copies and parents to this character: the warning zone at 0.25 s and
    /// the damaging zone at 2 s.
    /// </summary>
    public GameObject preHitZone;
    public GameObject hitZone;

    // Secondary variables
    private int lastHitNumber = -10;

    /// <summary>
    /// Full names of knocked-out characters that CheckSurroundings has already reported. Each
    /// knocked-out character therefore sends this one into Wonder only once.
    /// </summary>
    private Dictionary<string, string> alreadySeen;
    /// <summary>
    /// Position after Start's 0.1 m lift. CheckReinit requires it to be behind the camera as well
    /// as the current position.
    /// </summary>
    private Vector3 positionInit;

    // Pathfinding variables
    public GameObject path;
    /// <summary>
    /// Patrol points in world space. Normal walks to transforms[index] and then on to the next one.
    /// It is filled by ComputePathTransforms, or set directly.
    /// </summary>
    public Transform[] transforms;
    [HideInInspector]
    public int index;
    [HideInInspector]
    public int size;
    private bool navOK = false;
    private float timeMoveOK = 0f;

    // Smoke particles
    private ParticleSystem[] smokeParticleSystems;
    /// <summary>
    /// Emission rate at full running. SetRunSmokeRate multiplies it by a factor from 0 to 1.
    /// </summary>
    public float runSmokeMasterRate = 2f;

    // Basic references
    private GameObject player;
    private CharacterController controller;
    private CapsuleCollider capsuleCollider;

    private Rigidbody rigidbody;

    /// <summary>
    /// Requests A* paths. ComputePath sends a request only while the seeker is idle, and the result
    /// arrives through onPathComplete.
    /// </summary>
    private Seeker seeker;
    /// <summary>
    /// Last path returned by the seeker, or null after an error or after InitState. Routines walk
    /// its vectorPath points in order.
    /// </summary>
    private Pathfinding.Path currentPath;
    /// <summary>
    /// Index into currentPath.vectorPath of the point being walked to. onPathComplete resets it to
    /// 1 because index 0 is the start position.
    /// </summary>
    private int currentPathPoint;
    /// <summary>
    /// Time.time when the last good path arrived. Track waits trackingComputePathPeriod after it
    /// before asking again.
    /// </summary>
    private float currentPathFoundTime;
    /// <summary>
    /// A path point counts as reached when the horizontal distance to it is under 0.1 m.
    /// </summary>
    private float nextWayPointDistance = 0.1f;
    /// <summary>
    /// Minimum gap in seconds between Track's re-path requests toward a visible player.
    /// </summary>
    private float trackingComputePathPeriod = 0.5f;

    // magic number that corrects the direction of front for robot ia
    private float headForwardCorrectionFactor = 1f;

    // head tracking component
    private Transform head;

    // sigth line
    private LineRenderer lineRenderer;

    /// <summary>
    /// May be absent. FixedUpdate hands it the running flag, velocity and vertical correction only
    /// when the component exists.
    /// </summary>
    private WaterContact waterContact;

    /// <summary>
    /// Instance material of the first skinned mesh. Robots fade its "_EmissiveColor" toward a
    /// colour for the current state.
    /// </summary>
    private Material mainMaterial;

    // item drop -> add rigidbody cube into the scene
    private bool itemDropped;
    /// <summary>
    /// When true, a knock-out starts DropItems. itemDropped then keeps it to one item for this
    /// character.
    /// </summary>
    public bool enableDrop = true;

    private bool optim = false;
    /// <summary>
    /// Distance in metres beyond which CheckOptim turns optimisation on and FixedUpdate does
    /// nothing.
    /// </summary>
    private float optimDistance = 70;

    /////////////////////////////////////////////////////////////////////
    // CheckOptim :
    //		 Launch at the beginning and check the distance between
    //		 player and IA -> if < ... ia is optimized -> no collisions and visual
    ////////////////////////////////////////////////////////////////////
    IEnumerator CheckOptim(int offset)
    {
        // ofsfet to shift in time optim checks for IA
        yield return new WaitForSeconds((offset % 60) / 60f);
        // Loops for as long as the coroutine lives, checking once a second, so a character can
        // stay optimised for up to a second after the player comes within range. The first wait
        // shifts each instance, for example ID 125 gives 125 % 60 = 5 and 5/60 ≈ 0.083 s.
        while (true)
        {
	        // With no player, optim keeps its last value.
	        if (MasterManager.player != null) {
	            float dist = Vector3.Distance(transform.position, MasterManager.player.transform.position);
	            if (optim && dist <= optimDistance) {
	                optim = false;
	            } else if (!optim && dist > optimDistance) {
	                optim = true;
	            }
	        }
            yield return new WaitForSeconds(1f);
        }
    }


    /////////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////////
    // Item drop
    /////////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////////

    IEnumerator DropItems(float delay)
    {
        // SetDamage passes 1.9 s for robots, whose object SetSleepState destroys after 2 s. A
        // coroutine stops with its object, so the item is generated just before that.
        yield return new WaitForSeconds(delay);
        // The flag makes repeated knock-outs, such as Sleep followed by more damage, generate a
        // single item.
        if (!itemDropped)
        {
            Utils.GenerateItem(transform.position);
            itemDropped = true;
        }
        yield break;
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Pathfinding functions
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    // pathting algorithms
    // we wait the callback then we get the path
    private void onPathComplete(Pathfinding.Path p)
    {
        // On failure the old path is dropped rather than kept, so routines see null and stand
        // still until a new request succeeds.
        if (p.error)
        {
            currentPath = null;
            Debug.Log("Path Finding Error : " + p.errorLog);
        }
        else
        {
            currentPath = p;
            currentPathFoundTime = Time.time;
        }
        // Index 0 of vectorPath is the start position. Walking begins at the second point so the
        // character does not first turn back to where it stood.
        currentPathPoint = 1;
    }

    private void ComputePath(Vector3 start, Vector3 end)
    {
        // A request made while a previous one is still pending is dropped, not queued. Callers
        // keep calling every step and the next free call goes through.
        if (seeker.IsDone())
        {
            seeker.StartPath(start, end, onPathComplete);
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Public functions
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    public bool Seen()
    {
        return seen;
    }

    public int NbTimesSeen()
    {
        return nbTimesSeen;
    }

    /// <summary>
    /// Records the jitter scale and asks MasterManager to freeze time for delay seconds. Update
    /// shakes the model while the freeze lasts and then re-centres it.
    /// </summary>
    private void SetBuzz(float delay, float s)
    {
        buzzOn = true;
        buzzInitPosition = transform.position;
        buzzScale = s;
        MasterManager.SetTimeFreeze(delay);
        Debug.Log("Buzz " + delay + " " + s);
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Set Damage and derivated types
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    
    // impultion speed applyed to the rigidbody
    // origin = maybe we can use collider name
    // hit number = for secondary Effect
    // type = visual effect and behaviour
    // c = maybe for damage on individual bodypart
    public override void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c)
    {
        // A sleeping robot ignores all damage. A sleeping pirate still goes through the rest of
        // this method and can be hit again.
        if (state == State.Sleep && iaType == IAType.Robot)
        {
            return;
        }

        // Origins that IsSensitive rejects leave the character untouched, with no effects or
        // sound.
        if (!IsSensitive(origin)) {
            return;
        }

        // chck one hit prossesed only once unless it is -1 (projectile for instance)
        if (hit != lastHitNumber || hit == -1) {
            
            // A repeated hit number is dropped and -1 always passes. lastHitNumber starts at -10,
            // so the first numbered hit is never dropped as a repeat.
            Debug.Log("Set Damage IA! " + origin + " " + hit + " " + lastHitNumber);
            lastHitNumber = hit;

            // Alert the camera for a vibration
            MasterManager.mainCameraControl.SetBuzz(transform.position, 5f, 0.2f, 0.25f, 0.25f);
            // A SoundEcho of radius 5 is spawned at chest height for every accepted hit, blocked
            // or not, and is flagged to run in unscaled time so the time freeze does not stall it.
            GameObject soundEcho = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + Vector3.up, Quaternion.identity) as GameObject;
            soundEcho.GetComponent<SoundEcho>().radius = 5f;
            soundEcho.GetComponent<SoundEcho>().unscaledTime = true;

            // Block State : type block = 0.5 chance to block damage
            // don't care if the attack is "super" or "bomb" case never blocked

            if ((lc.GetCurrentAnimatorStateInfo(0).IsName("Block") && origin != "super" && origin != "bomb")
                || (iaType == IAType.GuildWarrior && origin != "bomb")
                || (state != State.Attack && state != State.MegaAttack && state != State.Sleep &&
                    state != State.Float && UnityEngine.Random.Range(0f, 1f) < hitBlockRatio && IsAlerted())
               ) {

                // A hit is blocked when the Animator is already in Block (unless the origin is
                // "super" or "bomb"), when a GuildWarrior is hit by anything but "bomb", or, for
                // an alerted character not in Attack, MegaAttack, Sleep or Float, with chance
                // hitBlockRatio. A guild warrior also switches to Block state.
                if (iaType == IAType.GuildWarrior) {

                    SetBlockState();
                    // Range(0, 10) == 0 gives one taunt in ten blocks. The key suffix from
                    // Range(0, 3) is 0, 1 or 2.
                    if (UnityEngine.Random.Range(0, 10) == 0) {
                        string k = "warriorCantBeatMe" + UnityEngine.Random.Range(0, 3).ToString();
                        GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(k), Color.red);
                    }
                }

                Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/clingParticles"), transform.position + Vector3.up, Quaternion.identity);
                Utils.Instantiate(Resources.Load("Prefabs/Effects/blockParticle"), transform.position + Vector3.up + 0.5f * UnityEngine.Random.insideUnitSphere, Quaternion.identity);

                // The sound is chosen by the GameObject's name, not by iaType.
                if (name.Contains("pirate")) {
                    Utils.Instantiate(Resources.Load("Prefabs/Sounds/punchHitChainSound"), transform.position + Vector3.up, Quaternion.identity);
                } else {
					Utils.Instantiate(Resources.Load("Prefabs/Sounds/punchHitSound"), transform.position + Vector3.up, Quaternion.identity);
				}

                // A blocked hit pushes the character back with blockedVerticalSpeed and no stun.
                // Returning here skips the life change, stars and fast-forward below.
                SetHitState(speed, true);
                return;

            }


            // Attack Fast-Forward : Shorten the pre-attack state
            fastForward = true;

            // Speeds the pre-hit zone's animation up eightfold, so an unblocked hit landed during
            // a MegaAttack wind-up shortens the warning.
            if (prehitZoneParticles != null) {
                Animation anim = prehitZoneParticles.transform.parent.GetComponentInChildren<Animation>();
                anim[anim.clip.name].speed = 8f;
            }

            // normal hit graphic for every hit
            Utils.Instantiate(Resources.Load("Prefabs/Effects/hitParticle"), transform.position + Vector3.up + 0.5f * UnityEngine.Random.insideUnitSphere, Quaternion.identity);

            // buzzing
            if (origin == "super")
            {
                // A "super" hit freezes time for 0.25 s, any other hit for 0.15 s. Both jitter the
                // model by up to 0.05.
                SetBuzz(0.25f, 0.05f);
            }
            else
            {
                SetBuzz(0.15f, 0.05f);
            }

            // If IA is a robot, magneticArrow deals three times the damage
            if (iaType == IAType.Robot && origin == "magneticArrow")
            {
                // For example, a 1-point magnetic arrow takes 3 life from a robot.
                d = d * 3;
            }

            // If projectile is stone, damage is reduced to zero
            // strange bug, cause sometimes the ennemy appear with magnetic stone easily
            if (origin == "stone")
            {
                // A stone deals zero damage but still stuns through SetHitState below, shows no
                // stars and no "bam" text.
                d = 0;
            }
            else if(!IsAlerted())
            {
                // If target has not been attacked
                // Damage is applied in all life at once
                d = life;
            }

            // Withdraw life
            life -= d;

            // Life at or below zero knocks the character out. Otherwise it is stunned and pushed
            // by speed.
            if (life <= 0)
            {
                if (iaType == IAType.Robot && origin == "magneticArrow")
                {
                    // A robot finished by a magnetic arrow gets no horizontal push.
                    speed = Vector3.zero;
                }

                // SetSleepState sets life to exactly 0, so the stars below are coloured from zero
                // upward.
                SetSleepState(speed);


                float drop_delay = 0f;
                if (iaType == IAType.Robot)
                {
                    drop_delay = 1.9f;
                }
                if (enableDrop) {
                        StartCoroutine(DropItems(drop_delay));
                }
             
            }
            else
            {
                SetHitState(speed);
            }

            // Life and star points in top of the head
            for (int i = 0; i < d; i++)
            {
                // One star per point of damage, counting up from the new life. A fractional d such
                // as 1.5 gives two stars, because the loop runs while i < d.
                GameObject star = Utils.Instantiate(
                        Resources.Load("Prefabs/Effects/Particles/starParticle"),
                        transform.position + 2f * Vector3.up,
                        Quaternion.identity
                    ) as GameObject;
                
                ParticleSystem starParticles = star.GetComponent<ParticleSystem>();
                float starLife = life + i;
                // Stars above half of lifeMax blend yellow to green, and those below blend red to
                // yellow. With lifeMax 5 and life 2 after 3 damage, the star at 2 is Lerp(red,
                // yellow, 0.8), the one at 3 is Lerp(yellow, green, 0.2) and the one at 4 is
                // Lerp(yellow, green, 0.6).
                starParticles.startColor = starLife > lifeMax / 2 ? Color.Lerp(Color.yellow, Color.green, (starLife / lifeMax - 0.5f) * 2f) : Color.Lerp(Color.red, Color.yellow, starLife / lifeMax * 2f);
                
            }

            // Bam! if HP has withdrawn
            if (d > 0)
            {
                // The text appears only when life was actually removed, so stone hits show none.
                Utils.Instantiate(
                    Resources.Load("Prefabs/Utils/bamText"),
                    transform.position + Vector3.up * 1.5f + UnityEngine.Random.insideUnitSphere * 1f,
                    Quaternion.identity
                );
            }

            // Playback a sound of something cracked at the IA position
            Utils.Instantiate(Resources.Load("Prefabs/Utils/megaHitSound"), transform.position + Vector3.up, Quaternion.identity);
        }
        else return;

    }

    // Create a little smoken when IA jumps
    private void CreateJumpSmoke(float moveDirectionY)
    {
        Utils.Instantiate("Prefabs/Effects/Particles/Smoke/jumpSmoke", transform.position, Quaternion.identity);
    }




    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Smoke management
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    public void EnableRunSmoke()
    {
        // Reached through SetRunSmokeRate, which returns first when Start found no "runSmoke"
        // child.
        for (int i = 0; i < smokeParticleSystems.Length; i++)
        {
            smokeParticleSystems[i].enableEmission = true;
        }
        return;
    }

    public void DisableRunSmoke()
    {
        for (int i = 0; i < smokeParticleSystems.Length; i++)
        {
            smokeParticleSystems[i].enableEmission = false;
        }
        return;
    }

    // pass a value between 0 and 1 for the emission rate
    public void SetRunSmokeRate(float f)
    {
        // Without run smoke the call does nothing. This also happens in InitState before Start has
        // looked the systems up.
        if (smokeParticleSystems == null) { return; }
        if (f == 0) { DisableRunSmoke(); }
        else { EnableRunSmoke(); }

        for (int i = 0; i < smokeParticleSystems.Length; i++)
        {
            // With runSmokeMasterRate 2, running (factor 1) emits 2 and walking (factor 0.25)
            // emits 0.5.
            smokeParticleSystems[i].emissionRate = runSmokeMasterRate * f;
        }
        return;
    }


    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // State management
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    public State GetState()
    {
        return state;
    }

    private void InitState()
    {
        // Resuet variables
        lc.SetBool("IsWalking", false);
        lc.SetBool("IsRunning", false);
        lc.SetBool("IsStunned", false);
        lc.SetInteger("IsShooting", 0);
        lc.SetBool("IsFalling", false);

        // Dropping the path forces the new state to walk only a path it requested itself. Until
        // that request returns, routines treat the null path as standing still.
        currentPath = null;

        // Float raises drag to 5. Every other state starts with none.
        rigidbody.drag = 0;

        // set speaker Offset
        GetComponent<Speaker>().localOffset = height * Vector3.up;

        // store state start time
        stateStartTime = myTime;

        SetRunSmokeRate(0f);
    }

    private void SetNormalState()
    {

        state = State.Normal;
        InitState();
        
        // A random normalized start time keeps neighbouring idle characters out of step.
        lc.Play("idle", 0, UnityEngine.Random.Range(0f, 1f));

        RaycastHit hit;
        // Casts down from 0.1 m above the feet for up to 10 m. The path then starts from the
        // ground point, not from a position that may be in the air after a knock-back.
        bool raycasted = Physics.Raycast(transform.position + 0.1f * Vector3.up, -Vector3.up, out hit, 10f, Utils.iaContactAwareMoveMask);

        Vector3 start = transform.position;
        if (raycasted) { start = hit.point; }

        // Needs transforms filled and index valid, either through InitPath or LevelEditorInit or
        // as set on the component.
        ComputePath(start, transforms[index].position);

        lc.CrossFadeInFixedTime("Idle", 0.1f);
    }

    private void SetShootState()
    {
        state = State.Shoot;
        InitState();
        // Entered from Track or Wonder once IsPlayerShootable passes. Shoot draws rangePref and
        // falls back to Track when the player is lost.
        lineRenderer.enabled = false;
        Debug.Log("Shooooooooot State");
    }

    // Idle and nothing to do, move to position !
    public void SetWonderState(Vector3 position)
    {
        // A knocked-out character cannot be sent to investigate.
        if (IsKO(this.state))
        {
            return;
        }

        // Only a character that was calm speaks. Re-entering Wonder from Track stays silent.
        if (state == State.Normal) { 
            string k = "pirateWonder" + UnityEngine.Random.Range(0, 3).ToString();
            GetComponent<Speaker>().ReplaceSentence(
                    MasterManager.Get().globalLocalization.GetLine(k),
                    new Color(1,0.5f,0)
            );
        }

        state = State.Wonder;
        InitState();

        lineRenderer.enabled = false;

        // The target is moved by up to 1 m in a random horizontal direction so that several
        // characters sent to the same spot do not stack.
        Vector2 circleCorrection = UnityEngine.Random.insideUnitCircle;
        wonderPosition = position + new Vector3(circleCorrection.x, 0, circleCorrection.y);

        // Resetting both counters gives a full 10 s wait budget and one re-roll for this
        // investigation.
        trackedTimes = 0;

        timeNotSeen = 0;

        // The path starts from the character's own position with no ground raycast, unlike
        // SetNormalState and SetTrackState.
        ComputePath(transform.position, wonderPosition);

        Debug.Log("Set Wonder");
        lc.CrossFadeInFixedTime("Idle", 0.1f);
    }

    // Set Track State: track the plyer's movement
    public void SetTrackState()
    {
        // A call while already tracking is ignored. Repeated triggers from Normal, Wonder or Shoot
        // therefore do not reset the path and counters or repeat the speech.
        if (IsKO(this.state) || state == State.Track)
        {
            return;
        }

        if (state == State.Normal || state == State.Wonder) { 
            string k = "pirateTrack" + UnityEngine.Random.Range(0, 3).ToString();
            GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(k), Color.red);
        }

        state = State.Track;
        InitState();

        // Clears any pending draw or sheathe request so Track's GetWeapon call starts fresh.
        lc.SetInteger("GetWeaponNb", 0);
        lc.SetInteger("GetBackWeaponNb", 0);

        trackedTimes = 0;

        timeNotSeen = 0;

        lineRenderer.enabled = false;

        RaycastHit hit;
        bool raycasted = Physics.Raycast(transform.position + 0.1f * Vector3.up, -Vector3.up, out hit, 10f, Utils.iaContactAwareMoveMask);

        Vector3 start = transform.position;
        if (raycasted) { start = hit.point; }

        // The first path goes to where the player stands now. Track asks again at most every 0.5 s
        // while the player is visible and more than 2 m away.
        ComputePath(start, player.transform.position);

        lc.CrossFadeInFixedTime("Idle", 0.1f);
    }

    // Fight
    public void SetFightState()
    {
        state = State.Fight;
        InitState();

        lineRenderer.enabled = false;

        // Stops horizontal motion and keeps vertical speed, so a character landing from a jump
        // keeps falling.
        Move(Vector3.zero, 0f);

        lc.CrossFadeInFixedTime("Idle", 0.1f);
    }

    // Fight block
    public void SetBlockState()
    {
        state = State.Block;
        InitState();

        Debug.Log("IA Block State");

        lc.CrossFadeInFixedTime("Block", 0.1f);

        // Blocking stands still. Block then only turns to face the player.
        Move(Vector3.zero, 0f);

        lineRenderer.enabled = false;
    }

    // Fight Attack
    public void SetAttackState()
    {
        state = State.Attack;
        InitState();

        // With the player standing on the head, TopAttack plays and state stays Attack, so the
        // MegaAttack zones are not spawned.
        if (IsPlayerOnHead())
        {
            // That's an OW attack!
            lc.CrossFadeInFixedTime("TopAttack", 0.1f);
        }
        else if(UnityEngine.Random.Range(0f, 1f) < normalAttackRatio)
        {
            lc.CrossFadeInFixedTime("Attack", 0.1f);
        }
        else
        {
            // MegaAttack makes Attack spawn the warning zone at 0.25 s and the damaging zone at 2
            // s.
            state = State.MegaAttack;
            lc.CrossFadeInFixedTime("MegaAttack", 0.1f);
        }

        
        lineRenderer.enabled = false;

        // The fist at index None is always created, so the held entry for the selected weapon
        // exists whenever selection went through InitWeapons.
        Weapon weapon = heldWeapon[(int)selectedWeapon].GetComponent<Weapon>();

        if (weapon) {
            // A new hit number for each swing lets a target's repeat check, like the one in
            // SetDamage, accept every swing once.
            weapon.hitNumber++;
        }
    }

    // Mega Attack
    public void SetMegaAttackState()
    {
        // Only the state changes. There is no InitState, so stateStartTime and the animation stay
        // as they were.
        state = State.MegaAttack;
    }

    // displace the body
    public void SetHitState(Vector3 impactSpeed)
    {
        // An ordinary hit: the character is stunned and speaks.
        SetHitState(impactSpeed, false);
    }

    public void SetHitState(Vector3 impactSpeed, bool block)
    {
        State previousState = state;
        state = State.Hit;
        InitState();
        Debug.Log("IA State Hit ! " + block);

        // Only an unblocked hit sets IsStunned. A blocked one plays Block instead.
        if (!block)
        {
            lc.SetBool("IsStunned", true);
        }

        if (block)
        {
            lc.CrossFadeInFixedTime("Block", 0.1f);
        }

        lineRenderer.enabled = false;

        lastImpact = impactSpeed;
        // Horizontal velocity comes from the impact and the upward speed is fixed, 2 for a block
        // and 3 for a stun. Hit then waits until the body lands.
        rigidbody.velocity = new Vector3(impactSpeed.x, block ? blockedVerticalSpeed : stunnedVerticalSpeed, impactSpeed.z);


        if (!block)
        {

            string k = "pirateOuch" + UnityEngine.Random.Range(0, 3).ToString();
            GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(k), Color.red);
        }
    }

    // IA is now sleeping
    public void SetSleepState(Vector3 impactSpeed)
    {
        // Entered when life reaches zero, when a Float ends by leaving the water, or from Start
        // for saved or configured sleepers.
        state = State.Sleep;
        InitState();

        lc.CrossFadeInFixedTime("Idle", 0.1f);

        // Pirates play a fall and stay as bodies. Robots spawn an explosion that follows them and
        // are destroyed after 2 s.
        if (iaType == IAType.Pirate)
        {
            lc.SetBool("IsFalling", true);
        }
        else
        {
            GameObject explosion = Utils.Instantiate(
                "Prefabs/Effects/Particles/Explosion/robotExplosion",
                transform.position,
                Quaternion.identity
            );

            explosion.GetComponent<TrackTransform>().target = transform;
            Destroy(gameObject, 2f);
        }

        lineRenderer.enabled = false;

        lastImpact = impactSpeed;
        rigidbody.velocity = new Vector3(impactSpeed.x, stunnedVerticalSpeed, impactSpeed.z);

        if (iaType != IAType.Robot)
        {
            // Pirate bodies lose their collider so they stop blocking others. Robot colliders stay
            // on until the object is destroyed.
            CapsuleCollider c = GetComponent<CapsuleCollider>();
            c.enabled = false;
        }

        life = 0;

        if (iaType != IAType.Robot)
        {
            // Set after InitState, which would otherwise reset the offset to standing height, so
            // speech appears over the lying body.
            GetComponent<Speaker>().localOffset = new Vector3(0, 1f, -1.2f);
        }

        if (iaType == IAType.Robot)
        {
            GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("robotSleep"), Color.white);
        }
        else
        {
            GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.white);
        }

        Dictionary<string, string> monsters = SavedGame.Get().story;
        // Stores the full name with "x y z" at five decimals, for example "1.50000 0.10000
        // -3.25000". OnEnable splits on spaces to restore the body, and Sleep refreshes the entry
        // while the body moves.
        monsters[Utils.GetFullName(gameObject)] = "" + transform.position.x.ToString("f5")
            + " " + transform.position.y.ToString("f5")
            + " " + transform.position.z.ToString("f5");

    }

    public void SetOffState()
    {
        state = State.Off;
        InitState();
        lineRenderer.enabled = false;
        // Off is not alerted, so SetDamage removes the whole life of 1 and any non-stone hit
        // knocks the character out.
        life = 1;
    }

    public void SetFloatState(Vector3 reference)
    {
        // OnTriggerStay calls this on every step in deep water. The guard keeps the setup, speech
        // offset and explosion to the first call.
        if (state == State.Float)
        {
            return;
        }

        state = State.Float;
        InitState();

        if (iaType == IAType.Pirate)
        {
            lc.CrossFadeInFixedTime("Float", 0.1f);
            GetComponent<Speaker>().localOffset = new Vector3(0, 1f, -1.2f);
        }
        else
        {
            GameObject explosion = Utils.Instantiate(
                "Prefabs/Effects/Particles/Explosion/robotExplosion",
                transform.position,
                Quaternion.identity
            );

            explosion.GetComponent<TrackTransform>().target = transform;
            Destroy(gameObject, 2f);
        }
        // With life 0 and Float counted as knocked out, SetDamage on a floating pirate always
        // takes the knock-out path again.
        life = 0;
        // Drag 5 damps the buoyancy force in Float so the body settles instead of bobbing.
        rigidbody.drag = 5;

        // The collider is disabled and shrunk to a 0.6 m capsule centred 0.3 m up.
        CapsuleCollider c = GetComponent<Collider>() as CapsuleCollider;
        c.enabled = false;
        c.radius = 0.3f;
        c.height = 0.6f;
        c.center = Vector3.up * 0.3f;

        lineRenderer.enabled = false;

        floatingRef = reference;

        // Puts every weapon back on the body and leaves only the fist visible.
        HideAllHeldWeapons();
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Weapon management
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    // Display Held Weapon
    private void ShowHeldWeapon(WeaponType w)
    {
        // Visibility is done through scale: one shows an object, zero hides it. The Weapon's
        // selected flag follows the held copy.
        if (heldWeapon[(int)w])
        {
            heldWeapon[(int)w].transform.localScale = Vector3.one;
            heldWeapon[(int)w].GetComponent<Weapon>().selected = true;
        }

        if (hungWeapon[(int)w])
        {
            hungWeapon[(int)w].transform.localScale = Vector3.zero;
        }
        // Drawing any real weapon hides the fist. Showing the fist itself leaves it visible.
        if (w != WeaponType.None)
        {
            if (heldWeapon[(int)WeaponType.None])
            {
                heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.zero;
                heldWeapon[(int)WeaponType.None].GetComponent<Weapon>().selected = false;
            }
        }
        return;
    }

    // Hide Held Weapon
    private void HideHeldWeapon(WeaponType w)
    {
        // Reverses ShowHeldWeapon and always brings back the fist, which ends up shown even when w
        // is None.
        if (heldWeapon[(int)w])
        {
            heldWeapon[(int)w].transform.localScale = Vector3.zero;
            heldWeapon[(int)w].GetComponent<Weapon>().selected = false;
        }

        if (hungWeapon[(int)w])
        {
            hungWeapon[(int)w].transform.localScale = Vector3.one;
        }

        if (heldWeapon[(int)WeaponType.None])
        {
            heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.one;
            heldWeapon[(int)WeaponType.None].GetComponent<Weapon>().selected = true;
        }
    }

    // Hide All Weapon
    // Fist Mode
    private void HideAllHeldWeapons()
    {
        // Runs over every slot including None. The fist is hidden when its own turn comes and
        // shown again by the next slot's call, so it ends visible.
        for (int i = 0; i < (int)WeaponType.Max; i++)
        {
            HideHeldWeapon((WeaponType)i);
        }
        return;
    }

    // Get the weapon in the hand to use it
    // If not hands are cleansed first
    private bool GetWeapon(WeaponType w)
    {

        // Called every step and returns true only once w is in hand. A different real weapon in
        // hand must go first: with separate held and hung objects the Animator is asked to sheathe
        // it, otherwise selection drops straight to the fist. With the fist in hand, w is either
        // requested from the Animator or, if held and hung are the same object, selected at once.
        if (selectedWeapon != w && selectedWeapon != WeaponType.None)
        {
            // If held weapon differs from hung weapon : we sheathe it
            if (heldWeapon[(int)selectedWeapon] != hungWeapon[(int)selectedWeapon])
            {
                lc.SetInteger("GetBackWeaponNb", (int)selectedWeapon);
            }
            else
            {
                // held = hung, we hide the weapon
                selectedWeapon = WeaponType.None;
                lc.SetInteger("GetBackWeaponNb", 0);
            }
        }
        else if (selectedWeapon != w)
        {
            // held = none and we need to held weapon
            if (heldWeapon[(int)w] != hungWeapon[(int)w])
            {
                lc.SetInteger("GetWeaponNb", (int)w);
            }
            else
            {
                selectedWeapon = w;
                lc.SetInteger("GetWeaponNb", 0);
            }
        }

        // Changing
        if (lc.GetFloat("GetWeapon") > 0f && lc.GetInteger("GetWeaponNb") != 0)
        {
            // The Animator's GetWeapon curve turning positive marks the moment of grabbing. For
            // example, a request for Anchor writes 1 to GetWeaponNb, and when the curve turns
            // positive Anchor becomes selected and visible and the request is cleared.
            selectedWeapon = (WeaponType)lc.GetInteger("GetWeaponNb");
            ShowHeldWeapon(selectedWeapon);
            lc.SetInteger("GetWeaponNb", 0);
        }
        else if (lc.GetFloat("GetWeapon") < 0f && lc.GetInteger("GetBackWeaponNb") != 0)
        {
            // A negative curve marks the sheathing moment. The held copy is hidden, the hung one
            // shown, and selection returns to the fist, after which the next call can request the
            // wanted weapon.
            HideHeldWeapon(selectedWeapon);
            lc.SetInteger("GetBackWeaponNb", 0);
            selectedWeapon = WeaponType.None;
        }

        return selectedWeapon == w;
    }

    // Add weapon on body to held and 
    private void InitWeapons()
    {
        // Bones are found by name anywhere under this character. Hung weapons go on "backWeapon".
        Transform backWeaponHolder = Utils.FindTransform(transform, "backWeapon");

        // Attempt to find the correctly oriented forearm.
        Transform forearmHolder = Utils.FindTransform(transform, "handWeapon_r");

        // Attempt to find the incorrectly oriented forearm.
        if (forearmHolder == null) { forearmHolder = Utils.FindTransform(transform, "handWeapon"); }

        if (forearmHolder == null) { forearmHolder = Utils.FindTransform(transform, "hand_r"); }

        if (forearmHolder == null) { forearmHolder = Utils.FindTransform(transform, "arm_r"); }


        // Anchor
        if (rangePref == WeaponType.Anchor || meleePref == WeaponType.Anchor)
        {
            hungWeapon[(int)WeaponType.Anchor] = Utils.Instantiate(Resources.Load("Prefabs/Items/anchorRoot")) as GameObject;
            hungWeapon[(int)WeaponType.Anchor].transform.parent = backWeaponHolder;
            hungWeapon[(int)WeaponType.Anchor].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            hungWeapon[(int)WeaponType.Anchor].transform.localPosition = Vector3.zero;
            // DestroyImmediate removes the physics at once, so the decorative back copy never
            // collides or falls during this frame.
            DestroyImmediate(hungWeapon[(int)WeaponType.Anchor].GetComponent<Rigidbody>());
            DestroyImmediate(hungWeapon[(int)WeaponType.Anchor].GetComponentInChildren<Collider>());

            heldWeapon[(int)WeaponType.Anchor] = Utils.Instantiate(Resources.Load("Prefabs/Items/anchorRoot")) as GameObject;
            heldWeapon[(int)WeaponType.Anchor].transform.parent = forearmHolder;
            heldWeapon[(int)WeaponType.Anchor].transform.localPosition = new Vector3(0.0f, 0f, 0f);
            heldWeapon[(int)WeaponType.Anchor].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            // The hand copy starts at scale zero and appears only when GetWeapon draws it.
            heldWeapon[(int)WeaponType.Anchor].transform.localScale = Vector3.zero;
        }

        // Cannon
        if (rangePref == WeaponType.Cannon || meleePref == WeaponType.Cannon)
        {
            hungWeapon[(int)WeaponType.Cannon] = Utils.Instantiate(Resources.Load("Prefabs/Items/cannonWeapon")) as GameObject;
            hungWeapon[(int)WeaponType.Cannon].transform.parent = backWeaponHolder;
            hungWeapon[(int)WeaponType.Cannon].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            hungWeapon[(int)WeaponType.Cannon].transform.localPosition = Vector3.zero;
            DestroyImmediate(hungWeapon[(int)WeaponType.Cannon].GetComponent<Collider>());

            heldWeapon[(int)WeaponType.Cannon] = Utils.Instantiate(Resources.Load("Prefabs/Items/cannonWeapon")) as GameObject;
            heldWeapon[(int)WeaponType.Cannon].transform.parent = forearmHolder;
            heldWeapon[(int)WeaponType.Cannon].transform.localPosition = new Vector3(0.0f, 0f, 0f);
            heldWeapon[(int)WeaponType.Cannon].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            heldWeapon[(int)WeaponType.Cannon].transform.localScale = Vector3.zero;
        }


        // Guard Sword
        if (meleePref == WeaponType.Sword)
        {
            hungWeapon[(int)WeaponType.Sword] = Utils.Instantiate(Resources.Load("Prefabs/Items/guardSword")) as GameObject;
            hungWeapon[(int)WeaponType.Sword].transform.parent = backWeaponHolder;
            hungWeapon[(int)WeaponType.Sword].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            hungWeapon[(int)WeaponType.Sword].transform.localPosition = Vector3.zero;
            DestroyImmediate(hungWeapon[(int)WeaponType.Sword].GetComponent<Collider>());

            heldWeapon[(int)WeaponType.Sword] = Utils.Instantiate(Resources.Load("Prefabs/Items/guardSword")) as GameObject;
            heldWeapon[(int)WeaponType.Sword].transform.parent = forearmHolder;
            heldWeapon[(int)WeaponType.Sword].transform.localPosition = new Vector3(0.0f, 0f, 0f);
            heldWeapon[(int)WeaponType.Sword].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            heldWeapon[(int)WeaponType.Sword].transform.localScale = Vector3.zero;
        }

        // CrossBow
        if (rangePref == WeaponType.Crossbow)
        {
            hungWeapon[(int)WeaponType.Crossbow] = Utils.Instantiate(Resources.Load("Prefabs/Items/crossbow")) as GameObject;
            hungWeapon[(int)WeaponType.Crossbow].transform.parent = Utils.FindTransform(transform, "lowerArm_l");
            hungWeapon[(int)WeaponType.Crossbow].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            hungWeapon[(int)WeaponType.Crossbow].transform.localPosition = Vector3.zero;
            DestroyImmediate(hungWeapon[(int)WeaponType.Crossbow].GetComponent<Collider>());
            // The crossbow stays on the left forearm and serves as both held and hung copy, so
            // GetWeapon selects it without a draw animation. The laser and arrows below work the
            // same way.
            heldWeapon[(int)WeaponType.Crossbow] = hungWeapon[(int)WeaponType.Crossbow];
        }

        // Robot Laser
        if (rangePref == WeaponType.RobotLaser)
        {
            hungWeapon[(int)WeaponType.RobotLaser] = Utils.Instantiate(Resources.Load("Prefabs/Items/robotLaser")) as GameObject;
            hungWeapon[(int)WeaponType.RobotLaser].transform.parent = Utils.FindTransform(transform, "arm_l");
            hungWeapon[(int)WeaponType.RobotLaser].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            hungWeapon[(int)WeaponType.RobotLaser].transform.localPosition = Vector3.zero;
            heldWeapon[(int)WeaponType.RobotLaser] = hungWeapon[(int)WeaponType.RobotLaser];
        }

        // Launch Arrow
        if (rangePref == WeaponType.LaunchArrow)
        {
            hungWeapon[(int)WeaponType.LaunchArrow] = Utils.Instantiate(Resources.Load("Prefabs/Items/handArrows")) as GameObject;
            hungWeapon[(int)WeaponType.LaunchArrow].transform.parent = Utils.FindTransform(transform, "lowerArm_r");
            hungWeapon[(int)WeaponType.LaunchArrow].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
            hungWeapon[(int)WeaponType.LaunchArrow].transform.localPosition = Vector3.zero;
            heldWeapon[(int)WeaponType.LaunchArrow] = hungWeapon[(int)WeaponType.LaunchArrow];
        }

        // None (fist) do not need to be hung
        heldWeapon[(int)WeaponType.None] = Utils.Instantiate(Resources.Load("Prefabs/Items/fistRoot")) as GameObject;
        heldWeapon[(int)WeaponType.None].transform.parent = forearmHolder;
        heldWeapon[(int)WeaponType.None].transform.localPosition = Vector3.zero;
        heldWeapon[(int)WeaponType.None].transform.localRotation = Quaternion.identity;
        heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.one;

        // Shootable weapon init shoot origin
        for (int i = 0; i < (int)WeaponType.Max; i++)
        {
            if (heldWeapon[i] != null)
            {
                // Weapons without an "origin" child get null here.
                weaponShootOrigin[i] = heldWeapon[i].transform.Find("origin");
                cachedWeaponShootOrigin[i] = transform.Find("cachedWeaponOrigin");
            }
            else
            {
                weaponShootOrigin[i] = null;
                cachedWeaponShootOrigin[i] = null;
            }
        }

        // Every character starts with the fist selected, so the first GetWeapon call for another
        // weapon goes through the request branch.
        selectedWeapon = WeaponType.None;
        ShowHeldWeapon(WeaponType.None);

        return;
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Path management
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    // Fin the momnent's path
    // Look for a 'Path' tagged gameObject
    private void FindClosestPath()
    {
        // Index 0 is the default, even when a path was already assigned.
        index = 0;
        // An already assigned path is kept, and only index is reset.
        if (!path)
        {
            GameObject[] paths = GameObject.FindGameObjectsWithTag("Path");
            GameObject closestPath = null;

            // Squared distances avoid square roots. Markers at 3 m and 4 m give 9 < 25 and then
            // 16, which is not below 9, so the 3 m marker wins.
            float minSqrDistanceToPaths = normalPathMaxDistance * normalPathMaxDistance; 				// Ignore path further than normalPathMaxDistance (squared, like sqrDist).
            Vector3 position = transform.position;

            foreach (GameObject candidate in paths)
            {			// Find the closest path.
                Vector3 diff = candidate.transform.position - position;
                float sqrDist = diff.sqrMagnitude;

                if (sqrDist < minSqrDistanceToPaths)
                {
                    closestPath = candidate.gameObject;
                    minSqrDistanceToPaths = sqrDist;
                }
            }

            if (closestPath)
            {
                // Fix the path if we missed a point
                if (closestPath.transform.parent != null && closestPath.transform.parent.tag == "Path")
                {
                    path = closestPath.transform.parent.gameObject;
                }
                else
                {
                    path = closestPath;
                }

                // Closest init
                Transform[] ts = path.GetComponentsInChildren<Transform>();
                int i = 0;
                foreach (Transform t in ts)
                {
                    if (t.gameObject == closestPath.gameObject)
                    {
                        index = i;
                    }
                    i++;
                }
            }
        }
    }

    private void ComputePathTransforms()
    {
        if (path)
        {					// Check for a valid path.

            // The root transform itself is entry 0, so it is also a patrol point.
            transforms = path.GetComponentsInChildren<Transform>();

            size = transforms.Length;
        }
        else
        {				// Use a temporary null path under the ground if no path is found.

            // With no path, a one-point path is created at the character's own position. Normal
            // then stands there facing that point's forward.
            GameObject p = Instantiate(Resources.Load("Prefabs/Utils/path"), transform.position, transform.rotation) as GameObject;

            // Parenting to the scene root keeps the point in place while the character moves.
            p.transform.parent = transform.root;

            Transform t = p.transform;

            transforms = new Transform[1];
            transforms[0] = t;

            size = transforms.Length;

            index = 0;
        }
    }

    // IA needs to know where it needs to be
    // Let the IA compute the closest path and compute it
    private void InitPaths()
    {
        // Look for a closest path
        FindClosestPath();

        // transforms are in global coordinates.
        ComputePathTransforms();
    }

    // force to path (for monster spawner)
    public void InitPath(GameObject p)
    {
        // For example, a monster spawner calls this. The patrol starts at the path root, entry 0,
        // with no closest-point search.
        path = p;
        index = 0;
        ComputePathTransforms();
    }

    public void LevelEditorInit()
    {
        InitPaths();
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Start and methodes 
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    private void Start()
    {
        // The 0.1 m lift keeps the character from starting inside the ground.
        transform.position += Vector3.up * 0.1f;
        positionInit = transform.position;

        // Unity's object-to-bool conversion makes this a null or destroyed check. FixedUpdate
        // refreshes player anyway on every step.
        if (player == false) { player = MasterManager.player; }

        // The sight line is created here. All state setters below disable it, so it must exist
        // before the initial state is chosen.
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.material = Resources.Load("Materials/sightLine") as Material;

        mainMaterial = GetComponentInChildren<SkinnedMeshRenderer>().material;

        alreadySeen = new Dictionary<string, string>();

        height = 2f; radius = 0.6f;

        rigidbody = GetComponent<Rigidbody>();
        // Physics must not tip the body. All rotation goes through Move, SmoothOrient and LookAt.
        rigidbody.freezeRotation = true;

        lc = GetComponentInChildren<Animator>();

        head = Utils.FindTransform(transform, "head");
        headForwardCorrectionFactor = Mathf.Sign(Vector3.Dot(head.forward, transform.forward));
        waterContact = GetComponent<WaterContact>();

        // Gives the slot that Normal compares with Time.frameCount % 60 before calling
        // CheckSurroundings.
        randomFrameOffset = UnityEngine.Random.Range(0, 60);

        life = lifeMax;

        // A look-out never runs out of ammo and sees 30 % farther. FixedUpdate also requires it to
        // have a clear shot before it counts the player as seen.
        if (lookOut)
        {
            ammo = -1;
            visibilityDistance *= 1.3f;
        }

        seeker = GetComponent<Seeker>();

        InitWeapons();

        capsuleCollider = GetComponent<CapsuleCollider>();

        // Any other initState leaves state at Normal without InitState or a patrol path request.
        if (initState == State.Normal)
        {
            SetNormalState();
        }
        else if (initState == State.Track)
        {
            SetTrackState();
        }
        else if (initState == State.Sleep)
        {
            SetSleepState(Vector3.zero);
        }
        else if (initState == State.Off)
        {
            SetOffState();
        }

        // Run smoke is looked up after the initial state. The InitState call inside it therefore
        // found no systems, and SetRunSmokeRate is applied again below.
        Transform runSmokeParent = transform.Find("runSmoke");
        if (runSmokeParent != null) {
            smokeParticleSystems = runSmokeParent.GetComponentsInChildren<ParticleSystem>();
        }

        SetRunSmokeRate(0f);
    }

    void OnEnable()
    {
        // A story entry means this character was knocked out earlier. A robot is removed, and a
        // pirate is moved to its saved position and starts asleep, since OnEnable runs before
        // Start reads initState.
        if (SavedGame.Get().story.ContainsKey(Utils.GetFullName(gameObject)))
        {
            if (iaType == IAType.Robot)
            {
                Destroy(gameObject);
            }
            else
            {
                string story = SavedGame.Get().story[Utils.GetFullName(gameObject)];
                string[] story_split = story.Split(' ');
                transform.position = new Vector3(
                    float.Parse(story_split[0]),
                    float.Parse(story_split[1]),
                    float.Parse(story_split[2])
                );
            
                initState = State.Sleep;
            }
        }

        // Each enable starts its own coroutine. The instance ID staggers the first distance check
        // between characters.
        StartCoroutine(CheckOptim(GetInstanceID()));

    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Boolean functions
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    // Check car FOV
    private bool IsInFieldOfView(Vector3 pos)
    {
        Vector3 toTarget = pos - head.position;

        Vector3 biasedDirection = toTarget + headForwardCorrectionFactor * head.forward * 3;
        biasedDirection.Normalize();
        // Adding 3 × forward to the target direction biases it toward the front. The up and
        // right components of biasedDirection must stay under 0.86, so the cone narrows with
        // distance. A target 3 m to the side and 3 m ahead gives a right component of about 0.71
        // and passes. The same offset at 10 m to the side gives about 0.95 and fails. The last
        // term rejects anything behind the head plane.
        return Mathf.Abs(Vector3.Dot(biasedDirection, head.up)) < verticalFov
            && Mathf.Abs(Vector3.Dot(biasedDirection, head.right)) < horizontalFov
            && Vector3.Dot(toTarget, headForwardCorrectionFactor * head.forward) > 0;
    }


    private bool IsPlayerShootable(int weapon)
    {

        // Aims at 90 % of the player controller's height, around the head.
        Vector3 offset = player.GetComponent<CharacterController>().height * Vector3.up * 0.9f;
        Vector3 target = player.transform.position + offset;

        Vector3 weaponPosition = cachedWeaponShootOrigin[weapon].position;

        Vector3 playerDirection = target - weaponPosition;

        playerDirection.Normalize();

        RaycastHit hit;

        // Range comes from the held copy of the weapon, while the ray starts at the body's cached
        // origin.
        float range = heldWeapon[weapon].GetComponent<Weapon>().range;
        bool raycasted = Physics.Raycast(weaponPosition, playerDirection, out hit, range, Utils.iaShootMask);

        if (raycasted)
        {
            Debug.DrawLine(hit.point, hit.point + 10f*hit.normal, Color.magenta, 2f);
        }

        // The first collider hit on the shoot mask must be on the player layer. Anything closer
        // blocks the shot.
        return raycasted && hit.collider.gameObject.layer == Utils.playerLayerNumber;
    }

    private bool IsPlayerVisible()
    {
        // An invisible player is never seen, which also resets timeSeen every step.
        if (MasterManager.playerControl.invisible)
        {
            return false;
        }


        RaycastHit hit;
        // The eye point is 0.1 m below the top of the character's collider bounds.
        Vector3 headPos = GetComponent<Collider>().bounds.center + new Vector3(0, GetComponent<Collider>().bounds.extents.y - 0.1f, 0);
        Vector3 playerTarget = player.transform.position + MasterManager.playerCharacterController.height * 0.75f * Vector3.up;

        Debug.DrawLine(headPos, playerTarget, Color.red);

        Vector3 playerDirection = playerTarget - headPos;

        float maxDistance = visibilityDistance;
        
        // Crouching shortens sight by a quarter, for example 30 m to 22.5 m.
        if (MasterManager.playerControl.IsCrouching()) {
            maxDistance = visibilityDistance * 0.75f;
        }

        bool raycasted = Physics.Raycast(headPos, playerDirection, out hit, maxDistance, Utils.iaPlayerVisibilityMask);
        if (raycasted)
        {
            // Sight needs both an unobstructed ray, whose first hit is the player, and the target
            // inside the head's field of view.
            return hit.collider.gameObject.layer == Utils.playerLayerNumber && IsInFieldOfView(playerTarget);
        }
        else
        {
            return false;
        }
    }

    // check the distance between the IA and the player
    private bool IsPlayerTooNear()
    {
        // The 1.5 m used in Normal is shorter than the default 2 m meleeDistance. In any case the
        // player must be in the front half-space.
        float d = meleeDistance;
        // melee ia is a little more reactive!
        if (state == State.Normal) { d = 1.5f; }
        return Vector3.Distance(transform.position, player.transform.position) < d
            && Vector3.Dot(player.transform.position - transform.position, transform.forward) > 0;
    }

    // look to check if ia is KO to rescue it
    public bool IsKO()
    {
        return IsKO(state);
    }

    public bool IsAlerted()
    {
        // prevent from checking everything after
        return !optim && IsAlerted(state);
    }

    private bool IsKO(State state)
    {
        return state == State.Sleep || state == State.Float;
    }

    private bool IsAlerted(State state)
    {
        return state == State.Track || state == State.Shoot || state == State.Hit
            || state == State.Fight || state == State.Block
            || state == State.Attack || state == State.MegaAttack;
    }

    // return true when going for a start
    public bool IsWondering()
    {
        return !optim && state == State.Wonder;
    }

    // ia looks for other ia in the IA saurround
    private bool CheckSurroundings(out GameObject go, out State goState)
    {
        // Defaults returned when nothing is found.
        go = null;
        goState = State.Normal;

        Collider[] surroundings = Physics.OverlapSphere(
                transform.position,
                visibilityDistance, 
                Utils.iaCheckSurroundingsDetectMask
        );

        Vector3 headPos = GetComponent<Collider>().bounds.center + new Vector3(0, GetComponent<Collider>().bounds.extents.y - 0.1f, 0);

        // we take the first in the list sorry IA
        foreach (Collider c in surroundings)
        {
            Ia ia = c.GetComponent<Ia>();

            // Characters that are neither knocked out nor alerted are skipped, so calm neighbours
            // never trigger a reaction.
            goState = ia.GetState();
            if (!IsKO(goState) && !IsAlerted(goState))
            {
                continue;
            }

            Vector3 point = c.bounds.center;
            Vector3 dir = point - headPos;

            RaycastHit hit;
            // The first collider the ray hits must be this same neighbour, and it must also be in
            // the field of view.
            bool raycasted = Physics.Raycast(headPos, dir, out hit, visibilityDistance, Utils.iaCheckSurroundingsVisibilityMask);

            if (raycasted && hit.collider == c && IsInFieldOfView(point)) {

                // if ia is knocked out !
                if (IsKO(goState) && !alreadySeen.ContainsKey(Utils.GetFullName(c.gameObject)))
                {
                    // for missing brother
                    go = c.gameObject;
                    alreadySeen.Add(Utils.GetFullName(c.gameObject), "seen");
                    return true;
                }
                else if (IsAlerted(goState))
                {
                    // other ia that need help
                    go = c.gameObject;
                    return true;
                }
            }
        }
        return false;
    }

    // Turn the ia head to watch the point
    private void SmoothOrient(Vector3 direction)
    {
        // Height is dropped so the character only turns about the vertical axis.
        direction = new Vector3(direction.x, 0, direction.z);

        // do not orient it if the player is on the head!
        if (IsPlayerOnHead())
        {
            return;
        }
        

        // Very short directions are ignored because LookRotation has no meaningful result for
        // them.
        if (direction.magnitude > 0.01f)
        {
            Quaternion targetRotation = Quaternion.LookRotation(direction);
            // Turns half the remaining angle on each call, so repeated calls close in on the
            // target quickly.
            rigidbody.MoveRotation(Quaternion.Slerp(transform.rotation, targetRotation, 0.5f));
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // Move and "AI engine" for state 
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    // Tells if the IA is near the point
    private bool IsNear(Vector3 point)
    {
        return IsNear(point, nextWayPointDistance);
    }
    
    // Is the IA near the point
    private bool IsNear(Vector3 point, float radius)
    {
        Vector3 dir = this.transform.position - point;
        // Horizontal distance must be under radius and vertical difference under 2 m. A player on
        // a ledge 3 m up is therefore never near.
        return new Vector3(dir.x, 0, dir.z).magnitude < radius && Mathf.Abs(dir.y) < 2f;
    }

    private bool IsNearXZ(Vector3 point)
    {
        return IsNearXZ(point, nextWayPointDistance);
    }

    private bool IsNearXZ(Vector3 point, float radius)
    {
        Vector3 dir = this.transform.position - point;
        dir = new Vector3(dir.x, 0f, dir.z);
        // Height is ignored, which lets path points on slopes count as reached.
        return dir.magnitude < radius;
    }

    private bool Move(Vector3 dir, float speed)
    {
        // Input height is dropped and the direction is scaled to exactly speed. A zero vector
        // stays zero and stops the character.
        Vector3 moveDirection = new Vector3(dir.x, 0f, dir.z);
        moveDirection = moveDirection.normalized * speed;
        // Vertical velocity is kept so gravity and knock-backs still act while walking.
        rigidbody.velocity = new Vector3(moveDirection.x, rigidbody.velocity.y, moveDirection.z);
        
        if (moveDirection.magnitude > 0)
        {
            // now we need to rotate
            Quaternion targetRotation = Quaternion.LookRotation(moveDirection);
            // Turns toward the move direction at 5 × deltaTime of the remaining angle per call.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 5 * Time.deltaTime);
        }

        // Moving means the displacement since the previous Move call exceeds 0.1 × speed ×
        // deltaTime. At speed 5 and a 0.02 s step that is 0.01 m, so walking into a wall reports
        // false.
        bool moving = (transform.position - lastPos).magnitude > 0.1f * speed * Time.deltaTime;

        lastPos = transform.position;
        return moving;
    }

    // Distroy tfor collection purposes if the IA is far away
    // and the IA is not seen by the player camera
    private void CheckReinit()
    {
        // Destruction needs the player farther than visibilityDistance × reinitDistanceCoeff (240
        // m with the defaults), and both the current and the starting position behind the camera.
        if (
            Vector3.Distance(this.transform.position, player.transform.position) > visibilityDistance * reinitDistanceCoeff
            && Vector3.Dot(Camera.main.transform.forward, this.transform.position - Camera.main.transform.position) < 0
            && Vector3.Dot(Camera.main.transform.forward, positionInit - Camera.main.transform.position) < 0
            )
        {
            Destroy(gameObject);
        }
    }

    // Tells if player is on head
    // Needs PlayerControl
    private bool IsPlayerOnHead()
    {

        if (MasterManager.playerControl != null) {

            // A player standing on a platform parented under this character counts as being on the
            // head.
            if (MasterManager.playerControl.GetActivePlatform() != null
                && MasterManager.playerControl.GetActivePlatform().IsChildOf(transform)) {
                return true;
            }


            Vector3 diff = MasterManager.playerControl.transform.position - this.transform.position;
            Vector3 horizontalDiff = diff - diff.y*Vector3.up;
            // Otherwise the player must be above the feet, less than the capsule height plus 0.1 m
            // up, and horizontally within the two capsule radii combined.
            if (
                diff.y < capsuleCollider.height + 0.1f 
                && diff.y > 0 
                && horizontalDiff.magnitude < capsuleCollider.radius + MasterManager.playerControl.GetCharacterController().radius) {
                return true;
            }
        }
        return false;
    }



    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // States Functions
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    private void Normal()
    {
        
        // Normal always works toward holding the fist. While another weapon is still being
        // sheathed, the condition below keeps the character standing.
        GetWeapon(WeaponType.None);

        // what to do when going to PO
        if (size == 1 && IsNear(transforms[index].position) || selectedWeapon != WeaponType.None)
        {
            SmoothOrient(transforms[index].forward);
            lc.SetBool("IsWalking", false);
        }
        else
        {
            if (currentPath == null)
            {
                // Maybe we have finish the path
                lc.SetBool("IsWalking", false);
            }
            else if (currentPathPoint < currentPath.vectorPath.Count)
            {
                if (Move(currentPath.vectorPath[currentPathPoint] - transform.position, normalSpeed))
                {
                    lc.SetBool("IsWalking", true);
                }
                else
                {
                    lc.SetBool("IsWalking", false);
                }

                // adjust the position
                if (IsNearXZ(currentPath.vectorPath[currentPathPoint]))
                {
                    currentPathPoint++;

                    if (currentPathPoint >= currentPath.vectorPath.Count)
                    {
                        // Next path
                        index = (index + 1) % size;
                        ComputePath(transform.position, transforms[index].position);
                    }
                }
            }

            if (currentPath != null)
            {
                for (int i = 0; i < currentPath.vectorPath.Count - 1; i++)
                {
                    Debug.DrawLine(currentPath.vectorPath[i] + Vector3.up * 0.2f, currentPath.vectorPath[i + 1] + Vector3.up * 0.2f, Color.cyan);
                }
            }

        }

        // Computed delay with "visibility formula"!
        float computedSeenDelay = seenDelay / visibilityDistance * Vector3.Distance(player.transform.position, this.transform.position);

        // Shows the sightLine line to player/destination
        if (seen && timeSeen < computedSeenDelay)
        {
            // The sight line turns from green to red as timeSeen approaches the delay. It
            // disappears when the player is lost or tracking starts.
            Color color = Color.Lerp(Color.green, Color.red, timeSeen / computedSeenDelay);
            Vector3 origin = GetComponent<Collider>().bounds.center + new Vector3(0, GetComponent<Collider>().bounds.extents.y - 0.1f, 0);
            Vector3 destination = player.transform.position + MasterManager.playerCharacterController.height * 0.75f * Vector3.up;

            lineRenderer.enabled = true;
            lineRenderer.SetVertexCount(2);
            lineRenderer.SetColors(color, color);
            lineRenderer.SetWidth(0.1f, 0.1f);
            lineRenderer.SetPosition(0, origin);
            lineRenderer.SetPosition(1, destination);
        }
        else
        {
            lineRenderer.enabled = false;
        }

        // TRACK PLAYER
        if (timeSeen > computedSeenDelay)
        {
            SetTrackState();
        }
        // CLOSE COMBAT WITH PLAYER
        else if (IsPlayerTooNear())
        {
            SetFightState();
        }
        else
        {
            // Check IA saurrouding !
            GameObject surroundingIa;
            State surroundingIaState;
            // Checked once every 60 frames, in this character's own frame slot. A knocked-out
            // neighbour sends it to investigate at the neighbour's position, and an alerted one
            // makes it track.
            if (Time.frameCount % 60 == randomFrameOffset
                && CheckSurroundings(out surroundingIa, out surroundingIaState))
            {
                // Brother KO ! Watch him
                if (IsKO(surroundingIaState))
                {
                    SetWonderState(surroundingIa.transform.position);
                }
                // Refree IA is tracking somebody, do the same
                else
                {
                    SetTrackState();
                }
            }
        }

    }

    // chase after the player, stop X meters before player and try to attack with a distance weapon
    private void Track()
    {

        // get the corresponding weapon
        if (GetWeapon(meleePref))
        {
            // Stands when there is no path, when the path is shorter than 0.1 m, or while the
            // player is on the head.
            if (currentPath == null || currentPath.GetTotalLength() < 0.1f || IsPlayerOnHead())
            {
                lc.SetBool("IsRunning", false);
            }
            else if (currentPathPoint < currentPath.vectorPath.Count)
            {
                if (Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed))
                {
                    lc.SetBool("IsRunning", true);
                }
                else
                {
                    lc.SetBool("IsRunning", false);
                }

                // adjust the position
                if (IsNearXZ(currentPath.vectorPath[currentPathPoint]))
                {
                    currentPathPoint++;

                    if (currentPathPoint == currentPath.vectorPath.Count)
                    {
                        Move(Vector3.zero, 0f);
                    }
                }
            }
            else
            {
                // out of bounds
                ComputePath(transform.position, player.transform.position);   
            }

            // While standing, the character turns to face the player.
            if (!lc.GetBool("IsRunning"))
            {
                SmoothOrient(player.transform.position - transform.position);
            }


            // if player is visible -> shooting !
            if (seen)
            {
                // A clear shot is checked first and moves the character to Shoot. Otherwise it
                // fights in melee range, or asks for a fresh path when more than 2 m away and at
                // least 0.5 s after the last path arrived.
                if (ammo != 0 && IsPlayerShootable((int)rangePref))
                {
                    SetShootState();
                }
                else if (IsNear(player.transform.position, meleeDistance))
                {
                    SetFightState();
                }
                else if (Vector3.Distance(transform.position, player.transform.position) > 2f  
                    && Time.time > currentPathFoundTime + trackingComputePathPeriod)
                {
                    ComputePath(transform.position, player.transform.position);    
                }
            }


            // After 20 s without sight, the character investigates its own current position.
            if (timeNotSeen > trackMaxDelay)
            {
                SetWonderState(transform.position);
            }

        }
    }

    private void Shoot()
    {
        if (GetWeapon(rangePref))
        {

            // Tells the Animator which weapon fires. InitState resets it to 0 on leaving.
            lc.SetInteger("IsShooting", (int)rangePref);

            if (seen)
            {
                // Turns only about the vertical axis toward the player.
                transform.LookAt(new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z));
            }
            else
            {
                SetTrackState();
            }

            if (seen && ammo != 0 && IsPlayerShootable((int)rangePref))
            {

                Vector3 weaponPos = weaponShootOrigin[(int)selectedWeapon].position;

                // Aims at 80 % of the player's height.
                Vector3 playerHead = player.GetComponent<CharacterController>().height * 0.8f * Vector3.up;
                Vector3 playerTarget = player.transform.position + Vector3.up * playerHead.y;
                // Shoot on the weapon reports whether a shot was actually fired, so only real
                // shots use ammo.
                bool hasShot = heldWeapon[(int)selectedWeapon].GetComponent<Weapon>().Shoot(weaponPos, playerTarget);

                // Negative ammo is never lowered and stays unlimited.
                if (ammo > 0 && hasShot)
                {
                    ammo--;
                }
            }
            else
            {
                // Anyway if the player is out of sight, track him!
                SetTrackState();
            }
        }
        else
        {
            Debug.Log("No Get Weapon rangePref " + rangePref);
        }
    }

    // Random path
    private void Wonder()
    {
        if (currentPath == null)
        {
            lc.SetBool("IsRunning", false);
        }
        else if (currentPathPoint < currentPath.vectorPath.Count)
        {

            // While walking, timeNotSeen is pinned to 6, so the 10 s wait only runs down after
            // arrival, giving about 4 s of standing.
            timeNotSeen = wonderMaxDelay - wonderWaitDelay;

            if (Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed))
            {
                lc.SetBool("IsRunning", true);
            }
            else
            {
                lc.SetBool("IsRunning", false);
            }

            // adjust the position
            if (IsNearXZ(currentPath.vectorPath[currentPathPoint]))
            {
                currentPathPoint++;

                if (currentPathPoint == currentPath.vectorPath.Count)
                {
                    // target reached again
                    Move(Vector3.zero, 0f);
                }
            }
        }
        else if (timeNotSeen > wonderMaxDelay)
        {
            trackedTimes++;
            if (trackedTimes < trackMaxTimes)
            {
                float x = UnityEngine.Random.Range(-wonderRadius, wonderRadius);
                float z = UnityEngine.Random.Range(-wonderRadius, wonderRadius);
                ComputePath(transform.position, wonderPosition + new Vector3(x, 0, z));
                timeNotSeen = wonderMaxDelay - wonderWaitDelay;
            }
        }
        else
        {
            lc.SetBool("IsRunning", false);
        }


        // what to do next?
        if (seen && ammo != 0 && IsPlayerShootable((int)rangePref))
        {
            SetShootState();
        }
        else if (IsPlayerTooNear())
        {
            SetFightState();
        }
        else if (seen)
        {
            SetTrackState();
        }
        else if (timeNotSeen > wonderMaxDelay || trackedTimes >= trackMaxTimes)
        {
            SetNormalState();
        }


    }

    private void Fight()
    {
        // Nothing happens until the melee weapon is drawn.
        if (GetWeapon(meleePref))
        {
            if (!IsNear(player.transform.position, meleeDistance))
            {
                SetTrackState();
            }
            else
            {

                SmoothOrient(player.transform.position - transform.position);

                // Per-step chances from attackPeriod and blockPeriod. If both fire on the same
                // step, the block is set last and wins.
                if (selectedWeapon == meleePref
                    && UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / attackPeriod)
                {
                    SetAttackState();
                }

                if (selectedWeapon == meleePref
                    && UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / blockPeriod)
                {
                    SetBlockState();
                }
            }
        }
    }

    private void Block()
    {
        // Block keeps drawing the weapon but does not wait for it. The random transitions below
        // still require the melee weapon to be selected.
        GetWeapon(meleePref);

        if (!IsNear(player.transform.position, meleeDistance))
        {
            SetTrackState();
        }
        else
        {

            SmoothOrient(player.transform.position - transform.position);

            // attack
            if (selectedWeapon == meleePref
                && UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / attackPeriod)
            {
                SetAttackState();
            }

            // stop blocking
            if (selectedWeapon == meleePref && UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / 2f)
            {
                SetFightState();
            }
        }
    }

    private void Attack()
    {
        if (GetWeapon(meleePref))
        {

            SmoothOrient(player.transform.position - transform.position);

            // The two MegaAttack marks are tested with this step's and the previous step's elapsed
            // state time, so each zone is spawned on one step only.
            if (state == State.MegaAttack)
            {
                // 0.25s - create fight zone
                if (Utils.HasReachedValue(myTime - stateStartTime, myLastTime - stateStartTime, 0.25f))
                {
                    // The warning zone is parented to the character so it follows it. Its
                    // particles are kept so a hit can speed them up through fastForward.
                    GameObject preHitDuplicate = Instantiate(preHitZone, transform.position, transform.rotation) as GameObject;
                    preHitDuplicate.transform.parent = transform;
                    prehitZoneParticles = preHitDuplicate.GetComponentInChildren<ParticleSystem>();
                    fastForward = false;
                }

                // 2s -> attack !
                if (Utils.HasReachedValue(myTime - stateStartTime, myLastTime - stateStartTime, 2f))
                {
                    GameObject hitZoneDuplicate = Instantiate(hitZone, transform.position, transform.rotation) as GameObject;
                    hitZoneDuplicate.transform.parent = transform;

                    MasterManager.mainCameraControl.SetBuzz(transform.position, 12f, 0.1f, 0.5f, 0.5f);

                    // The echo is placed 3 m along world +Z from the character, not along its
                    // facing.
                    GameObject soundEcho = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + 3f * Vector3.forward, Quaternion.identity) as GameObject;
                    soundEcho.GetComponent<SoundEcho>().radius = 5f;
                    soundEcho.GetComponent<SoundEcho>().unscaledTime = true;
                }
            }

            // The attack ends when the melee weapon is no longer selected or when the Animator's
            // AttackEnd curve goes positive, and the character returns to Fight.
            if (selectedWeapon != meleePref || lc.GetFloat("AttackEnd") > 0f)
            {
                SetFightState();
            }

        }
    }

    private void Hit()
    {

        SmoothOrient(-lastImpact);

        // A stunned character stays in Hit until a ground contact is reported, then fights again.
        if (isGrounded)
        {
            SetFightState();
        }
    }

    // Life is withdrawn until this state guy is dead
    private void Sleep()
    {
        SmoothOrient(-lastImpact);

        // A chance of deltaTime / 10 per step gives a sleep line about every 10 s.
        if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / 10f)
        {
            if (iaType == IAType.Robot)
            {
                GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("robotSleep"), Color.white);
            }
            else
            {
                GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.white);
            }
        }

        // Once every 60 frames, in a slot set by the instance ID, the saved position is refreshed
        // so a body that was pushed reloads where it lies.
        if (Time.frameCount % 60 == Mathf.Abs(GetInstanceID() % 60))
        {
            Dictionary<string, string> monsters = SavedGame.Get().story;
            monsters[Utils.GetFullName(gameObject)] = "" + transform.position.x.ToString("f5")
                + " " + transform.position.y.ToString("f5")
                + " " + transform.position.z.ToString("f5");
        }
    }

    // on the water
    private void Float()
    {
        // How far the body is above a point 0.2 m over the water reference.
        float diff = transform.position.y - (floatingRef.y + 0.2f);
        //IA floats
        
        diff = Mathf.Clamp(diff, -1f, 0f);
        // diff is clamped to between -1 and 0, so the force is zero at or above that point. At 0.5
        // m below it the force is exactly minus gravity, which cancels it, and at 1 m or deeper it
        // is twice gravity upward.
        rigidbody.AddForce(Physics.gravity * diff / 0.5f);

        // About every 10 s a floating line is chosen. Robots always use "robotFloat", and pirates
        // pick one of three.
        if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / 10f)
        {
            string k = "robotFloat";
            if (iaType == IAType.Pirate)
            {
                k = "pirateFloat" + UnityEngine.Random.Range(0, 3).ToString();
            }
            GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(k), new Color(0.5f, 0.5f, 1f));
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////
    // END State functions
    //////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////

    protected override void Pause()
    {
        // The Animator stops and the body becomes kinematic. Its velocity is saved so Unpause can
        // restore the motion exactly.
        lc.speed = 0f;
        beforePauseVelocity = rigidbody.velocity;
        rigidbody.isKinematic = true;
    }

    protected override void Unpause()
    {
        lc.speed = 1f;
        rigidbody.isKinematic = false;
        rigidbody.velocity = beforePauseVelocity;
    }

    private void Update()
    {
        // While MasterManager holds time frozen, a buzzing character's model is offset randomly
        // each frame. Once the freeze ends it snaps back to centre.
        if (MasterManager.timeFreeze > 0)
        {
            if (buzzOn)
            {
                lc.transform.localPosition = new Vector3(
                    UnityEngine.Random.Range(-buzzScale, buzzScale),
                    UnityEngine.Random.Range(-buzzScale, buzzScale),
                    UnityEngine.Random.Range(-buzzScale, buzzScale)
                );
            }
        }
        else
        {
            lc.transform.localPosition = Vector3.zero;
            buzzOn = false;
        }

        if (fastForward && prehitZoneParticles != null)
        {
            // Advances the warning particles without restarting them, so they finish early after a
            // hit.
            prehitZoneParticles.Simulate(11 * Time.deltaTime, false, false);
        }

        // The smoke level follows the Animator's movement flags: full for running, a quarter for
        // walking, none otherwise.
        if (lc.GetBool("IsRunning"))
        {
            SetRunSmokeRate(1f);
        }
        else if (lc.GetBool("IsWalking"))
        {
            SetRunSmokeRate(0.25f);
        }
        else
        {
            SetRunSmokeRate(0f);
        }
    }

    public override void FixedUpdate()
    {
        float rtStart = Time.realtimeSinceStartup;

        if (MasterManager.player == null) {
            return;
        }

        // The player reference is refreshed every step, so a replaced player object is picked up.
        player = MasterManager.player;
        
        // An optimised character skips everything below, including pause handling, timers,
        // visibility and physics adjustments.
        if (optim) {
            return;
        }
        
        bool gameInPause =
            GameManager.GetGameState() == GameManager.GameState.Menu || GameManager.GetInGameState() != GameManager.InGameState.Normal
            || MasterManager.playerInGamePause();
        
        // Entering or leaving pause is handed to CheckPause on every step, and the step ends here
        // while paused.
        CheckPause(gameInPause);

        if (gameInPause)
        {
            return;
        }

        // The timers advance only on unpaused, unoptimised steps. myLastTime keeps the previous
        // value for the MegaAttack marks.
        myLastTime = myTime;
        myTime += Time.fixedDeltaTime;

        // The selected weapon's Weapon is marked selected only during Attack and Shoot.
        heldWeapon[(int)selectedWeapon].GetComponent<Weapon>().selected = state == State.Attack || state == State.Shoot;

        if (!IsKO())
        {
            // Check player visibility
            seen = IsPlayerVisible();

            if (lookOut)
            {
                // A look-out only counts the player as seen when it also has a clear shot with its
                // ranged weapon.
                seen = seen && IsPlayerShootable((int)rangePref);
            }

            if (seen)
            {
                if (!lastSeen)
                {
                    nbTimesSeen++;
                }
                timeSeen += Time.deltaTime;
                timeNotSeen = 0;
            }
            else
            {
                timeSeen = 0f;
                timeNotSeen += Time.deltaTime;
            }

            lastSeen = seen;
        }

        // keepCalm variable for path IA (always lazy)
        if (keepCalm)
        {
            // While keepCalm is set, any other state falls back to Normal (a patrol in Normal keeps
            // its path), and the visibility counters are reset so tracking never builds up.
            if (state != State.Normal) { SetNormalState(); }
            seen = false;
            lastSeen = false;
            timeSeen = 0f;
            timeNotSeen = 100f;
        }


        // IA engine
        if (this.state == State.Normal)
        {
            // One routine runs per step for the state current at this point. A routine that
            // changes state hands over on the next step, and Off has no routine.
            Normal();
        }
        else if (state == State.Track)
        {
            Track();
        }
        else if (state == State.Shoot)
        {
            Shoot();
        }
        else if (state == State.Wonder)
        {
            Wonder();
        }
        else if (state == State.Fight)
        {
            Fight();
        }
        else if (state == State.Block)
        {
            Block();
        }
        else if (state == State.Attack || state == State.MegaAttack)
        {
            Attack();
        }
        else if (state == State.Hit)
        {
            Hit();
        }
        else if (state == State.Sleep)
        {
            Sleep();
        }
        else if (state == State.Float)
        {
            Float();
        }

        // If IA detect someone on its head then we need him to state this
        // If Yes => Attack just over enemy's head
        if (state != State.Float && state != State.Sleep && state != State.Hit && IsPlayerOnHead())
        {
            // While the player stands on the head, an attack starts with chance deltaTime / 2.5
            // per step, and one in three of those comes with a line. SetAttackState then picks
            // TopAttack.
            if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / 2.5f)
            {
                if (UnityEngine.Random.Range(0, 3) == 0)
                {
                    if (iaType == IAType.Robot)
                    {
                        GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("robotPlayerOnHead"), Color.white);
                    }
                    else
                    {
                        GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("piratePlayerOnHead"), Color.white);
                    }
                }

                SetAttackState();
            }
        }


        // waterContact via raycast
        float verticalCorrection = 1f;
        // Sleeping bodies get a vertical correction of 0, so WaterContact applies no position
        // control to them.
        if (state == State.Sleep)
        {
            // just a bit sad but no position control on sleeping IA
            verticalCorrection = 0f;
        }

        if (waterContact)
        {
            // WaterContact is told whether the character is running outside Float, along with its
            // current velocity.
            waterContact.SetParams(state != State.Float && lc.GetBool("IsRunning"), false, rigidbody.velocity, verticalCorrection);
        }


        // do not count the water as contact space -> do aerial attack if you go into a lake
        isGrounded = false;

        // DEBUG: Check IA update mean rv (realtime)
        fixedUpdateTime = Time.realtimeSinceStartup - rtStart;

        // Robot emissive color follows its state
        if (iaType == IAType.Robot)
        {
            // Alerted states and Shoot aim for red, Normal and Float for blue, Sleep and Off for
            // black, and Wonder for orange. The emission moves 5 % of the way each step, so colour
            // changes fade in over about a second.
            Color col = Color.red;

            if (state == State.Normal || state == State.Float)
            {
                col = Color.blue;
            }
            else if (state == State.Sleep || state == State.Off)
            {
                col = Color.black;
            }
            else if (state == State.Wonder)
            {
                col = new Color(1, 0.5f, 0, 1f);
            }

            Color emissiveColor = mainMaterial.GetColor("_EmissiveColor");
            emissiveColor = Color.Lerp(emissiveColor, col, 0.05f);
            mainMaterial.SetColor("_EmissiveColor", emissiveColor);

        }

    }

    void OnTriggerStay(Collider other)
    {
        if (other.tag == "Water")
        {
            // Floating starts only once the character's position is more than half its height (1
            // m) below the water object's y.
            if (transform.position.y < other.transform.position.y - height/2f)
            {
                SetFloatState(other.transform.position);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Leaving the water while floating puts the body to sleep where it lands.
        if (other.tag == "Water" && state == State.Float)
        {
            SetSleepState(Vector3.zero);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        foreach (ContactPoint contact in collision.contacts)
        {
            // A contact counts as ground when it lies no higher than radius (0.6 m) above the
            // position, faces upward and the body is not rising. Contacts with the player do not
            // count, so standing on the player is not grounded.
            if (contact.point.y <= transform.position.y + radius)
            {
                if (contact.normal.y > 0)
                {
                    if (rigidbody.velocity.y <= 0.01f
                    && Utils.GetPlayer(collision.collider.gameObject) == null)
                    {
                        isGrounded = true;
                    }
                }
            }
            Debug.DrawRay(contact.point, 2 * contact.normal, Color.red, 2f);
        }
    }
}
