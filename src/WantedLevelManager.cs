/*
 * Keeps a count of destructions and a wanted level of 0 to 6 stars during flight, and sends
 * physics-driven chaser objects after the active vessel. Part deaths and collapsing KSC structures
 * feed RegisterDestruction, which turns the running count into stars. SetWantedLevel then either
 * tops up the chaser list through SyncChaserFleet and SpawnMIBOMBO or, at six stars, destroys the
 * player vessel through SummonKraken. Each MIBOMBOController steers toward a lead point on its
 * target, can lock the target's controls, and ends the chase by detonating. The level, the count
 * and the chaser list are static and shared by both classes, and ClearWantedStatus resets all
 * three whenever a chase ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorvoRo
{
    /// <summary>
    /// KSP creates a new instance each time a flight scene starts (false means not once per game),
    /// while the static state below outlives it, which is why OnDestroy resets that state.
    /// </summary>
    [KSPAddon(KSPAddon.Startup.Flight, false)]
    public class WantedLevelManager : MonoBehaviour
    {
        /// <summary>
        /// Current stars; it is raised only through SetWantedLevel and reset to 0 by
        /// ClearWantedStatus.
        /// </summary>
        public static int WantedLevel = 0;
        /// <summary>
        /// Running count since the last reset, used as the input to CalculateStarsFromDestructions.
        /// </summary>
        public static int TotalDestructions = 0;
        /// <summary>
        /// Spawned chasers; entries can become Unity-null once destroyed, so every reader either
        /// purges or null-checks them.
        /// </summary>
        public static List<GameObject> ActiveChasers = new List<GameObject>();

        void Awake()
        {
            // The same handlers are removed in OnDestroy, so the static event lists do not keep
            // calling into a destroyed instance.
            GameEvents.onPartDie.Add(OnPartDie);
            GameEvents.OnKSCStructureCollapsing.Add(OnBuildingDestroyed);
        }

        void OnDestroy()
        {
            GameEvents.onPartDie.Remove(OnPartDie);
            GameEvents.OnKSCStructureCollapsing.Remove(OnBuildingDestroyed);
            // A null message resets state without posting anything when the scene ends.
            ClearWantedStatus(null);
        }

        void Update()
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                if (Input.GetKeyDown(KeyCode.KeypadDivide))
                {
                    // Alt plus keypad divide forces one star, and the count is raised to at least
                    // 1 so it matches the one-star threshold.
                    if (TotalDestructions < 1) TotalDestructions = 1;
                    ScreenMessages.PostScreenMessage("fraud", 3f, ScreenMessageStyle.LOWER_CENTER);
                    SetWantedLevel(1);
                }
            }
        }

        void OnPartDie(Part p)
        {
            // While the active vessel is missing or not commandable, a part death ends the chase
            // instead of being counted.
            if (!IsVesselAliveAndCommandable(FlightGlobals.ActiveVessel))
            {
                ClearWantedStatus("L + RATIO");
                return;
            }
            // Every part death counts while the active vessel is commandable, including parts of
            // the player's own vessel; a missing partInfo falls back to a fixed title.
            RegisterDestruction("public indecency time die " + (p.partInfo?.title ?? "Unknown Part"));
        }

        void OnBuildingDestroyed(DestructibleBuilding building)
        {
            // Unlike part deaths, a collapse seen while the player is not commandable is just
            // ignored and does not clear the wanted status.
            if (!IsVesselAliveAndCommandable(FlightGlobals.ActiveVessel)) return;
            RegisterDestruction("FACILITY / STRUCTURE DESTROYED");
        }

        /// <summary>
        /// Counts, announces, and only ever raises the level. For example, the 5th destruction
        /// gives 2 stars, and if the level is already 2 nothing else happens.
        /// </summary>
        public static void RegisterDestruction(string reason)
        {
            TotalDestructions++;
            int newStars = CalculateStarsFromDestructions(TotalDestructions);
            ScreenMessages.PostScreenMessage($"[DESTRUCTION #{TotalDestructions}] {reason}", 2.5f, ScreenMessageStyle.LOWER_CENTER);

            if (newStars > WantedLevel)
            {
                SetWantedLevel(newStars);
            }
        }

        static int CalculateStarsFromDestructions(int count)
        {
            // Thresholds 1, 5, 9, 14, 19 and 24 give 1 to 6 stars, and 0 or less gives 0. For
            // example, 13 gives 3 stars and 14 gives 4.
            if (count >= 24) return 6;
            if (count >= 19) return 5;
            if (count >= 14) return 4;
            if (count >= 9) return 3;
            if (count >= 5) return 2;
            if (count >= 1) return 1;
            return 0;
        }

        public static bool IsVesselAliveAndCommandable(Vessel v)
        {
            // A null, partless or uncommandable vessel counts as not alive; this is the gate for
            // every level change and for chaser behaviour.
            if (v == null || v.parts == null || v.parts.Count == 0) return false;
            return v.isCommandable;
        }

        public static void SetWantedLevel(int level)
        {
            Vessel player = FlightGlobals.ActiveVessel;
            // Levels are not applied while the player cannot command a vessel, so no chasers spawn
            // in that state.
            if (!IsVesselAliveAndCommandable(player)) return;

            WantedLevel = level;

            // Six or more stars is clamped to 6 and ends the chase through SummonKraken, which
            // itself drops the level back to 0 through ClearWantedStatus.
            if (WantedLevel >= 6)
            {
                WantedLevel = 6;
                ScreenMessages.PostScreenMessage("kraken woke up", 5f, ScreenMessageStyle.UPPER_LEFT);
                SummonKraken(player);
            }
            else
            {
                ScreenMessages.PostScreenMessage($"★ WANTED LEVEL: {WantedLevel} STAR(S) TIME TO DIE ★", 3f, ScreenMessageStyle.UPPER_LEFT);
                SyncChaserFleet(player);
            }
        }

        public static void OnChaserCrashedOrDestroyed(GameObject chaser)
        {
            // When the player is still commandable, a lost chaser counts as another destruction,
            // which can raise the level and spawn replacements.
            if (ActiveChasers.Contains(chaser)) ActiveChasers.Remove(chaser);
            Destroy(chaser);

            if (IsVesselAliveAndCommandable(FlightGlobals.ActiveVessel))
            {
                ScreenMessages.PostScreenMessage("WE LOOSING CONTROLL FUCK YOUUUUU", 3f, ScreenMessageStyle.UPPER_LEFT);
                RegisterDestruction("MAY DIH MAY DI- (dead)");
            }
        }

        public static void SyncChaserFleet(Vessel target)
        {
            // Destroyed chasers are purged first so they do not count toward the quota. Only the
            // shortfall is spawned and extras are never removed. For example, 3 stars needs 4
            // planes, and with 1 alive, indices 1, 2 and 3 are spawned.
            ActiveChasers.RemoveAll(c => c == null);
            int targetCount = GetTargetPlaneCount(WantedLevel);
            int existing = ActiveChasers.Count;

            if (existing < targetCount)
            {
                int diff = targetCount - existing;
                for (int i = 0; i < diff; i++) SpawnMIBOMBO(target, i + existing, targetCount);
            }
        }

        static int GetTargetPlaneCount(int stars)
        {
            // Star-to-chaser table; 0 and 6 stars both map to 0 chasers.
            switch (stars)
            {
                case 1: return 1;
                case 2: return 2;
                case 3: return 4;
                case 4: return 6;
                case 5: return 9;
                default: return 0;
            }
        }

        static void SpawnMIBOMBO(Vessel target, int index, int totalChasers)
        {
            string bomboURL = "NorvoRo/Plugins/wanted level/MIBOMBO";
            // Returns null when the model is not in the game database, which selects the capsule
            // branch below.
            GameObject bomboPrefab = GameDatabase.Instance.GetModel(bomboURL);

            // The spawn point is 6000 m ahead of the target along its surface velocity, so the
            // chaser comes head-on. A near-zero velocity normalises to a zero vector (sqrMagnitude
            // < 0.1), so the vessel's forward is used instead.
            Vector3 targetDir = target.GetSrfVelocity().normalized;
            if (targetDir.sqrMagnitude < 0.1f) targetDir = target.transform.forward;

            float distanceAway = 6000f;
            Vector3 spawnPos = target.transform.position + (targetDir * distanceAway);
            Vector3 interceptDir = (target.transform.position - spawnPos).normalized;

            // Local vertical from the body centre, or world up when there is no main body.
            Vector3 upDir = Vector3.up;
            if (FlightGlobals.currentMainBody != null)
            {
                upDir = (spawnPos - FlightGlobals.currentMainBody.position).normalized;
            }

            // Euler(0,180,180) equals a half turn about local X, so transform.forward points away
            // from the target; FixedUpdate uses the same flip and moves along -transform.forward.
            Quaternion spawnRotation = Quaternion.LookRotation(interceptDir, upDir) * Quaternion.Euler(0, 180f, 180f);

            GameObject newBombo;
            if (bomboPrefab != null)
            {
                newBombo = Instantiate(bomboPrefab, spawnPos, spawnRotation);
            }
            else
            {
                // Without the model, a 3×10×3 capsule primitive is created so that a chase still
                // happens.
                newBombo = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                newBombo.transform.position = spawnPos;
                newBombo.transform.rotation = spawnRotation;
                newBombo.transform.localScale = new Vector3(3f, 10f, 3f);
            }

            // Makes sure the object is active so the controller added below gets its Start and
            // FixedUpdate calls.
            newBombo.SetActive(true);

            MIBOMBOController controller = newBombo.AddComponent<MIBOMBOController>();
            // SetTarget runs right after AddComponent and before the controller's Start, so Start
            // can already read targetVessel.
            controller.SetTarget(target);

            ActiveChasers.Add(newBombo);
            ScreenMessages.PostScreenMessage("YOU MUST DIE!", 3.5f, ScreenMessageStyle.UPPER_LEFT);
        }

        static void SummonKraken(Vessel target)
        {
            // Chasers are destroyed before the vessel's parts are.
            ClearAllChasers();

            if (target != null && target.loaded && target.parts != null)
            {
                // Parts are copied into a new list so the loop does not enumerate target.parts
                // while Die is being called.
                var partsToDestroy = new List<Part>(target.parts);
                foreach (Part p in partsToDestroy)
                {
                    if (p != null)
                    {
                        if (p.rb != null)
                        {
                            // Each part with a rigidbody gets a 1e8 impulse and torque in random
                            // directions before it dies.
                            p.rb.AddForce(Random.onUnitSphere * 100000000f, ForceMode.Impulse);
                            p.rb.AddTorque(Random.onUnitSphere * 100000000f, ForceMode.Impulse);
                        }
                        p.Die();
                    }
                }
            }
            ClearWantedStatus("ur soo ahh kraken cracked ur ahh");
        }

        public static void ClearWantedStatus(string message)
        {
            // Counter, level and chasers reset together; a null or empty message posts nothing.
            WantedLevel = 0;
            TotalDestructions = 0;
            ClearAllChasers();
            if (!string.IsNullOrEmpty(message)) ScreenMessages.PostScreenMessage(message, 4f, ScreenMessageStyle.UPPER_LEFT);
        }

        public static void ClearAllChasers()
        {
            foreach (GameObject c in ActiveChasers)
            {
                if (c != null) Destroy(c);
            }
            // Clear empties the list at once, and the objects themselves go away at the end of the
            // frame because Unity's Destroy is deferred.
            ActiveChasers.Clear();
        }
    }

    /// <summary>
    /// Flies one chaser toward targetVessel each physics step while leading its motion. It zeroes
    /// the target's controls when close and turning hard, and detonates on contact with a command
    /// or root part or when within 5 units.
    /// </summary>
    public class MIBOMBOController : MonoBehaviour
    {
        private Vessel targetVessel;
        private Rigidbody rb;
        /// <summary>
        /// These sources may sit on the flight camera's object, so they must be destroyed
        /// explicitly through StopAudio.
        /// </summary>
        private AudioSource audioSource1;
        private AudioSource audioSource2;

        /// <summary>
        /// Minimum flight speed in m/s; the same value is the 3000 m range for the control lock and
        /// the placement distance after a reposition.
        /// </summary>
        private const float BaseSpeed = 3000f;
        /// <summary>
        /// Added to the target's surface speed so the chaser always outpaces it.
        /// </summary>
        private const float SpeedAdvantage = 1000f;
        /// <summary>
        /// Multiplied by fixedDeltaTime to give the Slerp fraction; with a 0.02 s step that is 0.8
        /// of the remaining turn.
        /// </summary>
        private const float TrackingTorque = 40f;
        /// <summary>
        /// Set once detonation starts; it stops both FixedUpdate and trigger handling.
        /// </summary>
        private bool isDetonating = false;
        private bool empTriggered = false;

        /// <summary>
        /// Samples from the previous step, used for jump detection and the turn rate.
        /// </summary>
        private Vector3 lastTargetPos;
        private Vector3 lastTargetVelocity;
        private float lastEMPMessageTime = 0f;
        /// <summary>
        /// Radius in metres for killing parts, demolishing buildings and applying impulse.
        /// </summary>
        private const float ExplosionRadius = 1000f;

        void Start()
        {
            rb = gameObject.GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody>();
            }

            // Gravity and drag are off, so the velocity set in FixedUpdate is the whole motion;
            // non-kinematic keeps the body in the physics step so trigger contacts are reported.
            rb.useGravity = false;
            rb.isKinematic = false;
            rb.drag = 0f;
            rb.angularDrag = 0f;
            rb.mass = 250f;

            Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
            if (colliders.Length > 0)
            {
                // All colliders become triggers, so contacts arrive in OnTriggerEnter instead of
                // as physical collisions; a 3×3×10 box trigger is added when the model has no
                // collider.
                foreach (var col in colliders) col.isTrigger = true;
            }
            else
            {
                BoxCollider collider = gameObject.AddComponent<BoxCollider>();
                collider.isTrigger = true;
                collider.size = new Vector3(3f, 3f, 10f);
            }

            SetupAudio();

            // Seeds the previous samples so the first FixedUpdate sees no jump and a zero turn
            // rate.
            if (targetVessel != null)
            {
                lastTargetPos = targetVessel.transform.position;
                lastTargetVelocity = targetVessel.GetSrfVelocity();
            }
        }

        void SetupAudio()
        {
            string engineClipURL = "NorvoRo/Plugins/wanted level/scallywag";
            string engineClipURL1 = "NorvoRo/Plugins/wanted level/scallywag1";

            AudioClip engineClip = GameDatabase.Instance.GetAudioClip(engineClipURL);
            AudioClip engineClip1 = GameDatabase.Instance.GetAudioClip(engineClipURL1);

            // Each clip is optional, and a missing clip means no source for it.
            if (engineClip != null) audioSource1 = CreateConfiguredAudioSource(engineClip);
            if (engineClip1 != null) audioSource2 = CreateConfiguredAudioSource(engineClip1);
        }

        private AudioSource CreateConfiguredAudioSource(AudioClip clip)
        {
            // Attached to the camera object when one exists; spatialBlend 0 makes the sound 2D,
            // and ignoreListenerPause keeps it playing while audio is paused.
            AudioSource src = (FlightCamera.fetch != null ? FlightCamera.fetch.gameObject : gameObject).AddComponent<AudioSource>();
            src.clip = clip;
            src.loop = true;
            src.playOnAwake = false;
            src.spatialBlend = 0f;
            src.volume = 1f;
            src.pitch = 1f;
            src.dopplerLevel = 0f;
            src.ignoreListenerPause = true;
            src.Play();
            return src;
        }

        /// <summary>
        /// Destroys only the AudioSource components, not their host object, which may be the camera
        /// and would outlive the chaser.
        /// </summary>
        private void StopAudio()
        {
            if (audioSource1 != null)
            {
                if (audioSource1.isPlaying) audioSource1.Stop();
                Destroy(audioSource1);
            }
            if (audioSource2 != null)
            {
                if (audioSource2.isPlaying) audioSource2.Stop();
                Destroy(audioSource2);
            }
        }

        public void SetTarget(Vessel target)
        {
            targetVessel = target;
        }

        void FixedUpdate()
        {
            if (isDetonating) return;

            // Losing the target resets the whole chase, which also destroys this chaser.
            if (!WantedLevelManager.IsVesselAliveAndCommandable(targetVessel))
            {
                StopAudio();
                WantedLevelManager.ClearWantedStatus("L + RATIO + GET KAMIKAZED + TOUCH GRASS");
                return;
            }

            Vector3 currentTargetPos = targetVessel.transform.position;
            Vector3 targetVelocity = targetVessel.GetSrfVelocity();
            float distanceToPlayer = Vector3.Distance(transform.position, currentTargetPos);
            float jump = Vector3.Distance(currentTargetPos, lastTargetPos);

            // Moves the chaser BaseSpeed metres ahead of the target when it is more than 25 km
            // away or the target moved over 2000 m in one step.
            if (distanceToPlayer > 25000f || jump > 2000f)
            {
                Vector3 safeDir = targetVelocity.normalized;
                if (safeDir.sqrMagnitude < 0.1f) safeDir = targetVessel.transform.forward;
                transform.position = currentTargetPos + (safeDir * BaseSpeed);
                ScreenMessages.PostScreenMessage("NOT THIS TIME BITCH", 3f, ScreenMessageStyle.UPPER_LEFT);
            }

            float targetSpeed = (float)targetVessel.srfSpeed;
            // For example, a target at 2500 m/s gives max(3000, 3500) = 3500 m/s, and any target
            // below 2000 m/s gives 3000.
            float dynamicSpeed = Mathf.Max(BaseSpeed, targetSpeed + SpeedAdvantage);

            Vector3 leadPoint = CalculateLeadPoint(currentTargetPos, targetVelocity, transform.position, dynamicSpeed);
            Vector3 directionToLead = (leadPoint - transform.position).normalized;

            // Degrees per second that the target's velocity direction turned over the last step;
            // for example, 1° over 0.02 s is 50°/s, which is above the threshold of 20.
            float playerTurnRate = Vector3.Angle(targetVelocity, lastTargetVelocity) / Time.fixedDeltaTime;
            // The lock applies only within 3000 m; once triggered, empTriggered keeps it applied
            // on every in-range step whatever the turn rate.
            if (distanceToPlayer < BaseSpeed)
            {
                if (playerTurnRate > 20f || empTriggered)
                {
                    empTriggered = true;
                    ExecuteEMPPriorityLock();
                }
            }

            Vector3 upDir = Vector3.up;
            if (FlightGlobals.currentMainBody != null)
            {
                upDir = (transform.position - FlightGlobals.currentMainBody.position).normalized;
            }

            Quaternion lookRot = Quaternion.LookRotation(directionToLead, upDir) * Quaternion.Euler(0, 180f, 180f);
            // Turns part of the way toward the lead rotation each step, using the same half-turn
            // flip as the spawn.
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, Time.fixedDeltaTime * TrackingTorque);

            // Velocity is overwritten each step, so the speed is exactly dynamicSpeed and the
            // heading changes only as fast as the rotation does.
            rb.velocity = -transform.forward * dynamicSpeed;

            // Updated only after this step's jump and turn-rate checks have used the old values.
            lastTargetPos = currentTargetPos;
            lastTargetVelocity = targetVelocity;

            // Proximity detonation works alongside trigger contact.
            if (distanceToPlayer < 5f)
            {
                DetonateOnPlayer();
            }
        }

        /// <summary>
        /// Solves |D + V·t| = s·t for the earliest positive t, which expands to (V·V − s²)t² +
        /// 2(D·V)t + D·D = 0. For example, a stationary target 3000 m away at s = 3000 gives a =
        /// −9e6, b = 0, c = 9e6 and roots ±1, so t = 1 and the lead point is the target itself.
        /// </summary>
        Vector3 CalculateLeadPoint(Vector3 targetPos, Vector3 targetVel, Vector3 interceptorPos, float speed)
        {
            Vector3 dirToTarget = targetPos - interceptorPos;
            float a = targetVel.sqrMagnitude - (speed * speed);
            float b = 2f * Vector3.Dot(dirToTarget, targetVel);
            float c = dirToTarget.sqrMagnitude;

            float discriminant = (b * b) - (4f * a * c);

            if (discriminant > 0f)
            {
                float t1 = (-b - Mathf.Sqrt(discriminant)) / (2f * a);
                float t2 = (-b + Mathf.Sqrt(discriminant)) / (2f * a);
                // Takes t1 if positive, else t2, else 0, which drops through to the fallback.
                float interceptTime = t1 > 0 ? t1 : (t2 > 0 ? t2 : 0f);

                if (interceptTime > 0f)
                {
                    return targetPos + (targetVel * interceptTime);
                }
            }

            // Without a positive root, the lead time is the straight-line distance divided by the
            // speed floored at 100.
            float fallbackTime = dirToTarget.magnitude / Mathf.Max(speed, 100f);
            return targetPos + (targetVel * fallbackTime);
        }

        /// <summary>
        /// Zeroes throttle, pitch, yaw, roll and wheel steering and switches SAS and RCS off,
        /// reapplied on every qualifying physics step.
        /// </summary>
        void ExecuteEMPPriorityLock()
        {
            if (targetVessel == null) return;

            targetVessel.ctrlState.mainThrottle = 0f;
            targetVessel.ctrlState.pitch = 0f;
            targetVessel.ctrlState.yaw = 0f;
            targetVessel.ctrlState.roll = 0f;
            targetVessel.ctrlState.wheelSteer = 0f;

            targetVessel.ActionGroups.SetGroup(KSPActionGroup.SAS, false);
            targetVessel.ActionGroups.SetGroup(KSPActionGroup.RCS, false);

            // Runs every physics step, so the message is limited to one every 0.4 s.
            if (Time.time - lastEMPMessageTime > 0.4f)
            {
                ScreenMessages.PostScreenMessage("go fuck yourelf you use cheats, i use cheats. we now fair", 0.5f, ScreenMessageStyle.UPPER_LEFT);
                lastEMPMessageTime = Time.time;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (isDetonating || targetVessel == null) return;

            // Finds the Part owning the hit collider; contacts with anything that is not a part
            // are ignored.
            Part hitPart = other.GetComponentInParent<Part>();
            if (hitPart == null) return;

            if (hitPart.vessel == targetVessel)
            {
                // Hitting a command part or the root part detonates fully; any other part of the
                // target explodes alone with a radius of 15, and the chaser flies on.
                if (hitPart.FindModuleImplementing<ModuleCommand>() != null || hitPart == targetVessel.rootPart)
                {
                    DetonateOnPlayer();
                }
                else
                {
                    FXMonger.Explode(hitPart, hitPart.transform.position, 15f);
                    hitPart.Die();
                }
            }
        }

        private void DetonateOnPlayer()
        {
            // Set first, so FixedUpdate and OnTriggerEnter stop while the reset runs.
            isDetonating = true;
            StopAudio();
            ScreenMessages.PostScreenMessage("target is now dead", 4f, ScreenMessageStyle.UPPER_LEFT);
            Trigger1KmExplosion(transform.position);
            // The reset destroys every chaser, including this one.
            WantedLevelManager.ClearWantedStatus("fuck you");
        }

        private void Trigger1KmExplosion(Vector3 origin)
        {
            // Use stock FXMonger API signature: (Part originPart, Vector3d position, double radius)
            FXMonger.Explode(null, origin, ExplosionRadius);

            // Every part of every loaded vessel within 1000 m dies, including the target's own.
            // Parts are collected first so the enumeration over v.parts finishes before any Die
            // call.
            if (FlightGlobals.VesselsLoaded != null)
            {
                foreach (Vessel v in FlightGlobals.VesselsLoaded)
                {
                    if (v == null || !v.loaded || v.parts == null) continue;
                    List<Part> toShatter = new List<Part>();

                    foreach (Part p in v.parts)
                    {
                        if (p == null) continue;
                        if (Vector3.Distance(origin, p.transform.position) <= ExplosionRadius)
                        {
                            toShatter.Add(p);
                        }
                    }

                    foreach (Part p in toShatter)
                    {
                        if (p != null) p.Die();
                    }
                }
            }

            // Any building with a collider inside the radius is demolished, and every other
            // rigidbody except the chaser's own gets a 1e6 explosion impulse with an upwards
            // modifier of 10.
            Collider[] hitColliders = Physics.OverlapSphere(origin, ExplosionRadius);
            foreach (Collider col in hitColliders)
            {
                if (col == null) continue;
                DestructibleBuilding building = col.GetComponentInParent<DestructibleBuilding>();
                if (building != null) building.Demolish();

                Rigidbody hitRb = col.attachedRigidbody;
                if (hitRb != null && hitRb.gameObject != this.gameObject)
                {
                    hitRb.AddExplosionForce(1000000f, origin, ExplosionRadius, 10f, ForceMode.Impulse);
                }
            }
        }

        /// <summary>
        /// Releases the audio sources whatever path destroys the chaser, such as ClearAllChasers.
        /// </summary>
        void OnDestroy()
        {
            StopAudio();
        }
    }
}
