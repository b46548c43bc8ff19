/*
 * Steers one bot vehicle per physics step. fixStepBot picks a target point from the current
 * intent: a race path point, a flag, the player, a victim home, a victim or a fly-away point. For
 * jets it then bends that point with obstacle raycasts, spacing from other bots and a decaying
 * offset, and finally turns it into car throttle and steer, or hands control to the UFO's own
 * step. Intent is set by decideIntent or by the public intend* methods, most of which return at
 * once if that intent is already active, so repeated calls keep the current state. Start must run
 * first to cache the transform, rigidbody, car and layer mask; fixStepBot returns early while tf
 * is still null.
 */
using UnityEngine;
using System.Linq;
using System;


namespace Zalritor {
    public class BotBrain : MonoBehaviour {
        /// <summary>
        /// Squared at use and compared with squared distances, so only bots closer than this value
        /// push the target away.
        /// </summary>
        public float minDistToOtherBots = 1000;
        /// <summary>
        /// Multiplies the difference of squared distances, not plain distances. With
        /// minDistToOtherBots 1000 and a bot 900 away, the shift is (1000000 - 810000) * rate =
        /// 190000 * rate.
        /// </summary>
        public float evadeOtherBotsRate = 1;
        /// <summary>
        /// Sets (not adds to) the vertical evasion offset as the height gap to the client times
        /// this rate, but only while collisionPanic is below 0.02.
        /// </summary>
        public float getUnderClientRate = 0.05f;
        public float respawnDelay = 2;
        /// <summary>
        /// Applied to throttleCoef after the 0.8–1.2 clamp, so it can push the result outside that
        /// range.
        /// </summary>
        public float speedCoef = 1;

        public Vector3 flyAwayGoalPos;
        public float steerCoef = 4f;
        /// <summary>
        /// Steer damping near the player is clamp01(0.01 + distToTarget * this). At 0.005 and a
        /// distance of 50 this gives 0.26, so the steer is cut to about a quarter.
        /// </summary>
        public float distSteerCoef = 0.005f;
        /// <summary>
        /// Throttle loss on turns is |dir| * this * 0.1. With dir 0.5 (target 90° to the side) and
        /// 1.2, the throttle drops from 1 to 0.94.
        /// </summary>
        public float slowOnTurnsCoef = 1.2f;
        /// <summary>
        /// Scaled by the client's speed + 1, so a client at speed 30 gets a GetInFront point 5 * 31
        /// = 155 units ahead.
        /// </summary>
        public float getInFrontMinDist = 5;
        [Range(0.1f, 1f)]
        public float minThrottleOnTurns = 0.25f;
        [Range(0f, 1f)]
        public float extraBotFriction;
        /// <summary>
        /// When above zero it overwrites anger every step, and it stops a healthy Defend bot from
        /// dropping its AttackClient intent. Only intendTargetClient with a positive argument sets
        /// it.
        /// </summary>
        private float permaAnger;
        public float minAnger;

        public float jetLiftNoseOnTurnsCoef = 1;
        public float jetTiltAgainstGravX = 0.15f;
        public float dogfightLerpYrate = 2f;
        public int shootBuildingFreq = 10;
        public int shootPlayerFreq = 20;

        public float badAim = 10;
        public float bulletVelocityCoef = 0.5f;

        public float raycastDelay = 1; //how often should the bot check surroundings for collisions?
        public float scanDist = 1000; // how far to look ahead for potential collisions
        /// <summary>
        /// Scales collisionPanic, which grows with the size of the evasion offset and shortens the
        /// wait between raycasts.
        /// </summary>
        public float collisionRaycastPanic = 5f;
        public float evadeSpeedH = 1; //how fast should the bot evade obstacles laterally?
        public float evadeSpeedV = 1; //how fast should the bot evade obstacles vertically?
        public float dampRate = 1; //how quickly to reduce the evasion target's offset

        /// <summary>
        /// World-space evasion offset added to the jet's target each step. It builds up from
        /// raycast hits and loses dampRate percent per step.
        /// </summary>
        Vector3 tempOffsetTargetPos = Vector3.zero;

        [Space(10)]
        //defend mode
        public float magnetTargetRange = 150;
        public float magnetTargetForce = 100;
        public float magnetTargetAltitude = 150;
        public Building targetBuilding;
        public Victim attackVictim;


        [Header("HideInInspector")]
        public Vector3 botTargetPos;
        /// <summary>
        /// Counts consecutive steps the bot throttles while nearly motionless; above 300 the bot is
        /// reset or killed.
        /// </summary>
        public int cStuckframes;
        /// <summary>
        /// Distance from home base beyond which a GetInFront bot in Capture the Flag turns back
        /// (1.25 times the distance between bases).
        /// </summary>
        float maxDistToBase;
        /// <summary>
        /// Accumulated nose-up pitch in degrees, capped at 0.5 and decaying by 5% per step.
        /// </summary>
        float jetLiftNoseOnTurnsCurrent;
        /// <summary>
        /// Seeds cFrame, so each bot's sine-based wandering has a different phase. Its parity also
        /// splits Capture the Flag bots between flag runs and hunting the client.
        /// </summary>
        public int id;
        public int cFrame;
        public float anger; //DEFEND mode: 1.0 means very angry. When 0, bot stops hunting the player

        public Player player;

        public enum Intention {
            None,
            CaptureFlag,
            AttackClient,
            AttackVictimHomes,
            AttackVictims,
            Kamikaze,
            WaitForPassenger,
            FlyAway,
            FlyStraight
        }

        public enum IntentMode {
            None,
            GetInFront,
            ShootAt,
            ReturnToBase
        }

        public Intention intent;
        public IntentMode intentMode;
        /// <summary>
        /// Derived each jet step from the size of the evasion offset. The higher it is, the sooner
        /// the next raycast, and above 0.1 bot spacing and near-player steer damping are skipped.
        /// </summary>
        public float collisionPanic;

        [HideInInspector]
        public float distToTarget;
        /// <summary>
        /// Compared with Time.time to end FlyAway after 12 seconds.
        /// </summary>
        private float startFlyAwayTime = -9999;

        float timeOfLastRaycast;
        private float intendThrottle;
        [HideInInspector]
        public bool withinTargetMagnetRange;

        /// <summary>
        /// True while heading for an unattached flag within 700 units; it disables raycasts and
        /// multiplies the steer by 9.
        /// </summary>
        bool approachingFlag;

        int layerMask;

        /// <summary>
        /// Runway state for the trigger handlers. Re-entry is ignored for 4 seconds after leaving.
        /// </summary>
        bool isOnRunway;
        float timeExitedRunway;


        UFO ufo;
        mgCar car;
        Rigidbody rb;
        Transform tf;

        Game g;

        /// <summary>
        /// Destroy(this) takes effect only at the end of the frame, so the rest of Start still runs
        /// for a car that is not a bot.
        /// </summary>
        void Start() {
            g = Game.s;
            player = GetComponent<Player>();


            car = GetComponent<mgCar>();
            ufo = GetComponent<UFO>();
            if( car ) {
                if( !car.player || !car.player.isBot ) {
                    Destroy( this );
                }
                tf = car.tf;
                rb = car.rb;
                // In multiplayer, bots copy the upgrade list stored in the client owner's
                // "upgrades" property and then lose 20% of their armor coefficient.
                if( !Game.isSinglePlayer && g.client && g.client.netPlayer.photonView.owner.CustomProperties["upgrades"] != null ) {
                    car.assignUpgrades( phpLogin.getUpgradesList( (string)g.client.netPlayer.photonView.owner.CustomProperties["upgrades"] ) );
                    car.armorCoef *= 0.8f;
                }
            } else {
                tf = transform;
                rb = GetComponent<Rigidbody>();
            }


            // Ground and Default layers only; every obstacle raycast in this class uses this mask.
            int groundMask = 1 << LayerMask.NameToLayer( "Ground" );
            int defaultMask = 1 << LayerMask.NameToLayer( "Default" );
            layerMask = groundMask | defaultMask;

            cFrame = id;

            maxDistToBase = g.distBetweenBases * 1.25f;
        }


        public void explode() {
            if( ufo ) {
                ufo.explode();
            }
        }

        public void revive() {
            print( "REVIVE!" );
            timeExitedRunway = 0;
            isOnRunway = false;
            if( ufo ) {
                ufo.revive();
            }
        }



        /// <summary>
        /// Per-step control, in this order: freeze and gating checks, anger decay, stuck detection,
        /// choosing the target for the current intent, jet avoidance and attitude, and finally
        /// throttle and steer. Returning early anywhere before the end leaves the car's previous
        /// throttle and steer in place.
        /// </summary>
        public void fixStepBot() {
            if( g == null ) { return; }//game is exiting
            if( tf == null ) {
                return;
            }
            // Waiting for a passenger freezes the rigidbody every step until another intent is
            // set; intendFlyAway calls stopFreezeMode on leaving.
            if( intent == Intention.WaitForPassenger ) {
                rb.constraints = RigidbodyConstraints.FreezeAll;
                car.startFreezeMode();
                return;
            }
            if( intent == Intention.AttackClient && g.client == null ) {
                return;
            }
            if( !car.isActive ) {
                return;
            }

            // Anger decays by 1% per step, so 1.0 falls to about 0.5 after 69 steps.
            cFrame++;
            if( permaAnger > 0 ) {
                anger = permaAnger;
            } else {
                anger *= 0.99f;
            }

            if( g.gameState == GameState.Results ) {
                rb.constraints = RigidbodyConstraints.FreezeAll;
                return;
            } else {
                rb.constraints = RigidbodyConstraints.None;
            }
            intendThrottle = 1;
            withinTargetMagnetRange = false;
            distToTarget = Vector3.Distance( tf.position, botTargetPos );

            if( !car ) { return; }

            // Race bots are checked only after passing three path points. A bot counts as stuck
            // when throttle is non-zero, speed is under 2 (sqrMagnitude < 4) and angular
            // sqrMagnitude is under 2 for more than 300 steps in a row.
            if( !car.isRaceBot || car.cPathsMetCurLap > 3 ) {
                if( car.throttle != 0 ) //bot shouldnt be NOT-sitting-still, but is
                  {
                    if( rb.velocity.sqrMagnitude < 4 ) {
                        if( rb.angularVelocity.sqrMagnitude < 2 ) {
                            cStuckframes++;

                            if( cStuckframes > 300 ) {
                                print( tf.name + " is STUCK" );
                                cStuckframes = 0;
                                if( car.isRaceBot ) {
                                    car.resetToTrack();
                                } else {
                                    car.addHealth( -100, PlayerEntity.InjuryCause.Suicide );
                                }
                            }
                        } else {
                            cStuckframes = 0;
                        }
                    } else {
                        cStuckframes = 0;
                    }
                } else {
                    cStuckframes = 0;
                }
            }

            if( car.isRaceBot ) {

                // The bonus is 5% per unlock level, capped at 25%; level 3 multiplies throttleCoef
                // by 1.15. Because throttleCoef is multiplied in place each step, the 0.8–1.2
                // clamp below is what bounds it.
                float extraSpeedFromUnlocks = (float)g.unlockLevel * 0.05f;
                if( extraSpeedFromUnlocks > 0.25f ) { extraSpeedFromUnlocks = 0.25f; }
                car.throttleCoef *= 1 + extraSpeedFromUnlocks;

                if( car.throttleCoef < 0.8f ) { car.throttleCoef = 0.8f; }
                if( car.throttleCoef > 1.2f ) { car.throttleCoef = 1.2f; }

                car.throttleCoef *= speedCoef;

                float inverse = ( 1 - extraBotFriction );
                car.rb.velocity = new Vector3( car.rb.velocity.x * inverse, car.rb.velocity.y, car.rb.velocity.z * inverse );

                if( Paths.s.points.Count > 0 ) {
                    // Race bots aim at the point of their current goal path; no jet avoidance is
                    // applied to them.
                    botTargetPos = Paths.s.points[car.goalPathNum].position;

                    int deltaLap = 0;
                    if( car.curLap == g.client.drivingCar.curLap ) {
                        deltaLap = car.curPathNum + 1 - g.client.drivingCar.curPathNum;
                    }
                }

            } else {
                // An intent left at None, including by decideIntent outside Defend and Capture the
                // Flag, makes this run again on the next step.
                if( intent == Intention.None ) {
                    decideIntent();
                }


                if( intent == Intention.CaptureFlag ) {
                    if( car.flagAttached == null ) {
                        // Without the flag, aim 10 above it; carrying it, aim 100 above the home
                        // base.
                        botTargetPos = car.targetFlag.transform.position + Vector3.up * 10;

                    } else {
                        botTargetPos = car.homeBase.transform.position + Vector3.up * 100;
                    }
                } else if( intent == Intention.AttackClient ) {
                    if( Game.playMode == PlayMode.Defend ) {
                        // A Defend bot at over 90 health with no permanent anger gives up the
                        // chase. With intentMode None, no case below matches this step, and the
                        // target stays where it was.
                        if( car.health > 90 && permaAnger == 0 ) {
                            intent = Intention.None;
                            intentMode = IntentMode.None;
                        }
                    }

                    switch( intentMode ) {
                    case IntentMode.GetInFront:
                        botTargetPos = g.client.tf.position + g.client.tf.forward * getInFrontMinDist * ( g.client.curEntity.curVelocityMag + 1 );
                        botTargetPos.y = g.client.tf.position.y + 20;
                        // Switch to shooting once hurt below 80 health or within 800 of the point
                        // ahead of the client.
                        if( car.health < 80 || distToTarget < 800 ) {
                            intentMode = IntentMode.ShootAt;
                        } else if( Game.arenaMode == ArenaMode.CaptureTheFlag ) {

                            if( Vector3.Distance( tf.position, car.homeBase.transform.position ) > maxDistToBase ) {
                                intentMode = IntentMode.ReturnToBase;
                            }
                        } else if( Game.playMode == PlayMode.Defend ) {
                            // In Defend, a GetInFront bot that is neither hurt nor close goes
                            // after victim homes instead.
                            intent = Intention.AttackVictimHomes;
                            intentMode = IntentMode.ShootAt;
                        }

                        break;
                    case IntentMode.ShootAt:
                        // ShootAt aims 10 units ahead of the client at the client's own height.
                        botTargetPos = g.client.tf.position + g.client.tf.forward * 10;
                        botTargetPos.y = g.client.tf.position.y;

                        //if player passed bot
                        Vector3 localPos = g.client.tf.InverseTransformPoint( tf.position );
                        if( localPos.z < 0 ) {
                            intentMode = IntentMode.GetInFront;
                        }
                        break;

                    case IntentMode.ReturnToBase:
                        botTargetPos = car.homeBase.transform.position + Vector3.up * 200;

                        if( Vector3.Distance( tf.position, car.homeBase.transform.position ) < 600 ) {
                            // Within 600 of base the bot re-decides, which may send it after the
                            // flag.
                            decideIntent();
                        }

                        break;
                    }

                } else if( intent == Intention.AttackVictimHomes && GameManagerDefend.s.victimHomes.Count > 0 ) {

                    // The building is picked once and kept until something clears targetBuilding.
                    if( !targetBuilding ) {
                        targetBuilding = GameManagerDefend.s.getIdealVictimHomeToAttack( this );
                    }

                    // Compares against last step's target, so the first step inside range still
                    // uses the plain point above the building.
                    if( Vector3.Distance( tf.position, botTargetPos ) < magnetTargetRange ) {
                        withinTargetMagnetRange = true;

                        intendThrottle = 0;
                        //random walk near target
                        Vector3 randomFloat = new Vector3( Mathf.Sin( cFrame * 0.01f ) * 80f, Mathf.Sin( cFrame * 0.02f ) * 40f, Mathf.Sin( cFrame * 0.017f ) * 70f );

                        botTargetPos = targetBuilding.tf.position + randomFloat + Vector3.up * magnetTargetAltitude;

                        // The pull grows with distance, mass, deltaTime and magnetTargetForce,
                        // while a 5% velocity cut each step keeps the hover from swinging out.
                        rb.AddForce( ( botTargetPos - rb.position ) * rb.mass * Time.deltaTime * magnetTargetForce );
                        rb.velocity *= 0.95f;
                    } else {
                        botTargetPos = targetBuilding.tf.position + Vector3.up * magnetTargetAltitude;
                    }
                } else if( intent == Intention.AttackVictims ) {
                    // Fallback order: keep or choose a victim, else attack the remaining homes,
                    // else hunt the client using the difficulty level as permanent anger.
                    if( !attackVictim ) {
                        attackVictim = GameManagerDefend.s.chooseVictim( this );
                    }
                    if( attackVictim ) {
                        botTargetPos = attackVictim.tf.position;
                        if( ufo && Vector3.Distance( tf.position, botTargetPos ) < ufo.minAltitude ) { ufo.detectVictim( attackVictim ); } // over its victim: the beam takes it (distToTarget is to the avoidance point); from farther its 5 s run out before the lift
                    } else if( GameManagerDefend.s.victimHomes.Count > 0 ) {
                        intendAttackVictimHomes();
                    } else {
                        intendTargetClient( GameManagerDefend.s.difficultyLevel );
                    }
                } else if( intent == Intention.FlyAway ) {
                    botTargetPos = flyAwayGoalPos;


                    float timeInFlyAway = Time.time - startFlyAwayTime;
                    // After 12 seconds in FlyAway, the bot is handed to GameManagerDefend to
                    // finish.
                    if( timeInFlyAway > 12 ) {
                        GameManagerDefend.s.finishFlyAway( this );
                    }

                }


                if( car.carType == CarType.Jet ) {
                    // Moves the target height only part of the way each step; at deltaTime 0.02
                    // and rate 2, 4% of the height gap.
                    botTargetPos.y = Mathf.Lerp( tf.position.y, botTargetPos.y, Time.deltaTime * dogfightLerpYrate );

                    //not during flyawaymode or attackvictimmode MOST of the time
                    if( intent == Intention.FlyAway || intent == Intention.FlyStraight || ( intent == Intention.AttackVictimHomes && withinTargetMagnetRange ) ) {

                    } else {
                        //jet obstacle avoidance
                        Vector3 offset = ( botTargetPos - tf.position ).normalized;
                        // Replaces the goal with a point 100 units along the same direction, so
                        // the offsets added below act on a fixed lever arm whatever the goal
                        // distance.
                        botTargetPos = offset * 100 + tf.position;

                        float timeSinceRaycast = Time.time - timeOfLastRaycast;

                        // Example: an offset of 200 with collisionRaycastPanic 5 gives 200 * 0.001
                        // * 5 = 1.0, so with raycastDelay 1 a ray is cast every step.
                        collisionPanic = tempOffsetTargetPos.magnitude * 0.001f * collisionRaycastPanic;
                        bool shouldRaycast = false;
                        if( timeSinceRaycast + collisionPanic > raycastDelay ) {
                            shouldRaycast = true;
                        }
                        if( intent == Intention.CaptureFlag && car.flagAttached == null && Vector3.Distance( tf.position, car.targetFlag.transform.position ) < 700 ) {
                            shouldRaycast = false;
                            approachingFlag = true;
                        } else {
                            approachingFlag = false;
                        }
                        if( shouldRaycast ) {
                            if( BotManager.s.dbMode ) {
                                print( "ray" );
                            }
                            timeOfLastRaycast = Time.time;

                            RaycastHit hit = new RaycastHit();
                            // Adding a quarter of down tilts the probe ray about 14° below the
                            // nose, so it catches ground ahead.
                            Vector3 forward = ( tf.forward + ( Vector3.down ) / 4 ).normalized;
                            Ray ray = new Ray( tf.position, forward );

                            float dist = 0;
                            if( Physics.Raycast( ray, out hit, scanDist, layerMask ) ) {
                                if( hit.collider ) {
                                    // Hits on either team's base are ignored, so bots can fly into
                                    // their base areas.
                                    if( hit.collider.transform.root.gameObject != g.baseBlue && hit.collider.transform.root.gameObject != g.baseRed ) {

                                        dist = Vector3.Distance( tf.position, hit.point );

                                        //shift up or down by diffrence between dist and scanDist, times evadeSpeed times x
                                        tempOffsetTargetPos += Vector3.up * scanDist * ( scanDist - dist ) * evadeSpeedV * 0.00001f;

                                        if( BotManager.s.dbMode ) {
                                            db.line( tf.position, hit.point, .1f );
                                        }
                                    }
                                }
                            }

                            if( dist > 0 ) {
                                // Same example: 1000 * 400 * 0.0001 = 40 units sideways. The sign
                                // comes from getBestTurnDir, and the saved y keeps this shift
                                // horizontal.
                                float turnDir = getBestTurnDir( dist ) * evadeSpeedH * 0.0001f;
                                float currentY = tempOffsetTargetPos.y;
                                tempOffsetTargetPos += tf.right * turnDir;
                                tempOffsetTargetPos.y = currentY;
                            }

                        }
                        // Spacing is skipped while evading an obstacle. The loop finds the nearest
                        // other bot by squared distance.
                        if( collisionPanic < 0.1f ) {
                            Transform closestBot = null;
                            float closest = minDistToOtherBots * minDistToOtherBots; //check with sqrMagnitude
                            float closestCache = Mathf.Infinity;
                            foreach( Player pl in BotManager.s.bots ) {
                                if( pl == player ) { continue; }
                                float closestCacheSqrMagnit = ( pl.tf.position - tf.position ).sqrMagnitude;
                                if( closestCacheSqrMagnit < closestCache ) {
                                    closestBot = pl.tf;
                                    closestCache = closestCacheSqrMagnit;
                                }
                            }
                            if( closestCache < closest ) {
                                Vector3 shift = ( tf.position - closestBot.position ).normalized * ( ( closest - closestCache ) * evadeOtherBotsRate );
                                botTargetPos += shift.ClampY0();
                            }
                        }

                        if( collisionPanic < 0.02f && g.client ) {
                            // Overwrites the vertical offset each step, so raycast climbs are lost
                            // when panic is below 0.02.
                            float diffY = g.client.tf.position.y - botTargetPos.y;
                            tempOffsetTargetPos.y = diffY * getUnderClientRate; //stay under the player to benefit from speed
                        }

                        //dampRate is a percentage per step to reduce the tempoffsettargetpos value by
                        tempOffsetTargetPos *= 1 - dampRate * 0.01f;

                        // dampRate 1 removes 1% of the offset per step, shrinking it to about a
                        // third after 100 steps.
                        botTargetPos += tempOffsetTargetPos;

                        if( rb.useGravity ) {
                            // Pitches the nose up by a fixed number of degrees every step while
                            // gravity acts.
                            tf.Rotate( -jetTiltAgainstGravX, 0, 0 );
                        }
                        // Climbing while still sinking builds nose-up pitch in proportion to the
                        // steer; it is capped at 0.5 degrees and given a matching upward force
                        // below.
                        if( botTargetPos.y > tf.position.y ) {
                            if( rb.velocity.y < 0 ) {
                                float lift = Mathf.Abs( car.steer ) * jetLiftNoseOnTurnsCoef;
                                lift = Mathf.Clamp( lift, 0, jetLiftNoseOnTurnsCoef );
                                jetLiftNoseOnTurnsCurrent += lift * 0.03f;
                                if( jetLiftNoseOnTurnsCurrent > .5f ) {
                                    jetLiftNoseOnTurnsCurrent = .5f;
                                }
                            }
                        }
                        jetLiftNoseOnTurnsCurrent *= 0.95f;
                        if( jetLiftNoseOnTurnsCurrent > 0.001f ) {
                            tf.Rotate( -jetLiftNoseOnTurnsCurrent, 0, 0 );
                            Vector3 lift = Vector3.up * jetLiftNoseOnTurnsCurrent * rb.mass * 100f;
                            rb.AddForce( lift );
                        }
                    }
                }

            }
            Vector3 localTargetPos = tf.InverseTransformPoint( botTargetPos );
            // Atan2 of local x and z divided by PI gives -1 to 1: 0 straight ahead, 0.5 at 90°
            // right, ±1 directly behind.
            float dir = Mathf.Atan2( localTargetPos.x, localTargetPos.z ) / Mathf.PI;

            // A zero intendThrottle (hovering) is kept as zero instead of being raised to
            // minThrottleOnTurns.
            if( intendThrottle > 0 ) {
                car.throttle = Mathf.Clamp( intendThrottle - Mathf.Abs( dir * slowOnTurnsCoef * 0.1f ), minThrottleOnTurns, Mathf.Infinity );
            } else {
                car.throttle = intendThrottle;
            }

            if( ufo ) {
                // A UFO takes the throttle and target and steers itself, so the car steering below
                // is skipped.
                ufo.fixStep();
                return;
            }
            car.steer = dir * steerCoef;

            if( approachingFlag ) {
                car.steer *= 9;
            }
            if( intent == Intention.AttackClient && car.isInFront && collisionPanic < 0.1f ) {
                // Near the player, steer is softened by distance and, once anger exceeds minAnger,
                // scaled by anger, so calm bots turn more gently.
                float distCoef = Mathf.Clamp01( 0.01f + distToTarget * distSteerCoef );
                car.steer *= distCoef;
                if( anger > minAnger ) {
                    car.steer *= anger;
                }
            }
            if( car.player.botIsFinished ) {
                // A finished bot keeps running the logic above but gets no throttle, steer or
                // turbo.
                car.throttle = 0;
                car.steer = 0;
                car.turboActive = false;
            }
        }

        /// <summary>
        /// Casts rays about 11° left and right of the nose and returns a signed offset (positive
        /// moves the target right) of scanDist * (scanDist - hit distance). With hits on both sides
        /// it turns toward the farther hit, with a hit on one side it turns away from it, and with
        /// no hits it keeps the current steer direction, using the forward hit distance.
        /// </summary>
        float getBestTurnDir( float distToCollisionForward ) {
            RaycastHit hit = new RaycastHit();
            Vector3 forwardRight = ( tf.forward + tf.right / 5 ).normalized;
            Ray rayRight = new Ray( tf.position, forwardRight );

            Vector3 forwardLeft = ( tf.forward - tf.right / 5 ).normalized;
            Ray rayLeft = new Ray( tf.position, forwardLeft );

            float distRight = 0;
            float distLeft = 0;

            bool hitSomethingRight = false;
            bool hitSomethingLeft = false;

            if( Physics.Raycast( rayLeft, out hit, scanDist, layerMask ) ) {
                if( hit.collider ) {
                    if( BotManager.s.dbMode ) {
                        db.line( tf.position, hit.point, 1, cFrame + "-L" );
                    }
                    hitSomethingLeft = true;
                    distLeft = Vector3.Distance( tf.position, hit.point );
                }
            }

            if( Physics.Raycast( rayRight, out hit, scanDist, layerMask ) ) {
                if( hit.collider ) {
                    if( BotManager.s.dbMode ) {
                        db.line( tf.position, hit.point, 1, cFrame + "-R" );
                    }
                    hitSomethingRight = true;
                    distRight = Vector3.Distance( tf.position, hit.point );
                }
            }

            if( !hitSomethingRight && !hitSomethingLeft ) {
                return ( ( car.steer >= 0 ) ? scanDist * ( scanDist - distToCollisionForward ) : -scanDist * ( scanDist - distToCollisionForward ) );
            }

            if( hitSomethingRight && hitSomethingLeft ) {
                if( distLeft > distRight ) {
                    return -scanDist * ( scanDist - distLeft );
                } else {
                    return scanDist * ( scanDist - distRight );
                }
            }

            if( hitSomethingRight ) {
                return -scanDist * ( scanDist - distRight );
            }
            if( hitSomethingLeft ) {
                return scanDist * ( scanDist - distLeft );
            }
            print( "OOPS!" );
            return 0;
        }

        /// <summary>
        /// Reports steer as x (scaled by 200, clamped to ±150) and the height gap to the target
        /// times 10 as y.
        /// </summary>
        public Vector2 getSteerVector() {
            if( car == null ) { return Vector2.zero; }

            float x = Mathf.Clamp( car.steer * 200f, -150f, 150f );

            float y = ( botTargetPos.y - tf.position.y ) * 10;
            return new Vector2( x, y );
        }


        /// <summary>
        /// Defend bots attack homes while any remain, otherwise the client. In Capture the Flag,
        /// even ids (or every bot with no client) go for the flag, and odd ids hunt the client with
        /// permanent anger 50.
        /// </summary>
        void decideIntent() {
            if( Game.playMode == PlayMode.Defend ) {
                if( GameManagerDefend.s.victimHomes.Count > 0 ) {
                    intent = Intention.AttackVictimHomes;

                } else {
                    intent = Intention.AttackClient;
                }
                intentMode = IntentMode.ShootAt;

            } else
            if( Game.arenaMode == ArenaMode.CaptureTheFlag ) {
                if( g.client == null || id % 2 == 0 ) {	//at start of game, think about capturing the flag. Or if playing solo
                    intendCaptureFlag();
                } else {
                    intendTargetClient( 50 );
                }
            }
        }
        public void intendCaptureFlag() {
            intent = Intention.CaptureFlag;
            intentMode = IntentMode.None;
        }

        public void intendWaitForPassenger() {
            if( intent == Intention.WaitForPassenger ) { return; }
            intent = Intention.WaitForPassenger;
        }

        /// <summary>
        /// Aims 10000 units along the escape spawn's forward and 100 up, starts the 12-second
        /// timer, and releases the car from freeze and pick-up state.
        /// </summary>
        public void intendFlyAway() {
            if( intent == Intention.FlyAway ) { return; }
            startFlyAwayTime = Time.time;
            intent = Intention.FlyAway;

            car.stopFreezeMode();
            car.isPickUp = false;

            Transform escapeSpawnTF = GameManagerDefend.s.escapeVehicleSpawnTF;
            flyAwayGoalPos = escapeSpawnTF.position + escapeSpawnTF.forward * 10000f + Vector3.up * 100;

            GameManagerDefend.s.startFlyAway( this );
        }

        public void intendTargetVictim() {
            if( intent == Intention.AttackVictims ) { return; }
            intent = Intention.AttackVictims;
        }

        /// <summary>
        /// Starts in GetInFront mode. permaAnger is changed only by a positive argument, so the
        /// default 0 keeps any earlier value.
        /// </summary>
        public void intendTargetClient( float _permaAnger = 0 ) {
            if( intent == Intention.AttackClient ) { return; }
            intent = Intention.AttackClient;
            intentMode = IntentMode.GetInFront;
            car.isTrackingPlayer = true;
            if( ufo ) {
                ufo.detectPlayer( true );
            }

            if( _permaAnger > 0 ) { permaAnger = _permaAnger; }

        }

        /// <summary>
        /// Stops any UFO abduction and beam before choosing a new home to attack.
        /// </summary>
        public void intendAttackVictimHomes() {
            if( intent == Intention.AttackVictimHomes ) { return; }
            if( ufo ) {
                if( ufo.abductingVictim ) {
                    ufo.stopAbductingVictim();
                }
                ufo.setBeam( false );
            }
            intent = Intention.AttackVictimHomes;
            targetBuilding = GameManagerDefend.s.getIdealVictimHomeToAttack( this );
        }

        public void dmgByPlayer( Player enemy, float dmg ) {
            // Anger drops by half the damage and can go negative; a positive permaAnger overwrites
            // it on the next step.
            anger -= dmg / 2;
            if( ufo ) {
                ufo.notifyIncreasedAnger( anger, enemy );
            }
        }
        void OnTriggerStay( Collider col ) {
            // Ignored while on the runway or within 4 seconds of leaving it, so a bot does not
            // snap back to FlyStraight.
            if( isOnRunway || ( timeExitedRunway > 0 && Time.time - timeExitedRunway < 4f ) ) {
                return;
            }
            if( col.name == "AirCraftCarrier" ) {
                isOnRunway = true;
                intent = Intention.FlyStraight;
            }
        }

        void OnTriggerExit( Collider other ) {
            if( other.name == "AirCraftCarrier" ) {
                isOnRunway = false;
                // Sets the intent directly rather than through intendTargetClient, so intentMode
                // and player tracking are left as they were.
                intent = Intention.AttackClient;
                timeExitedRunway = Time.time;
            }
        }
    }
}
