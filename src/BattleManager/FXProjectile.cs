/*
 * Drives a projectile effect from the caster's node to a named node on the target. Spawn clones
 * the node and runs iProcess on the clone. iProcess aims during startDelay, fires the muzzle
 * effect, then moves the projectile forward until it passes or reaches the target. After that it
 * plays the impact effect and sound and applies one or more hits through the caster's onDoAttack.
 * Unless the impact effect takes over, it then focuses the camera, returns the caster to its
 * origin and destroys itself.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Class;

namespace BattleManager
{

    // FXProyectile es el efecto 

    [
        AddComponentMenu("[ PeltaVex ]/FX Node/FX-Projectile"),
        DisallowMultipleComponent
    ]
    internal class FXProjectile : FXNode
    {

        [Header("Projectile"), Range(0, 16)]
        public float startDelay;
        [Range(0, 90)]
        public float angle;
        
        public FXNode muzzleFX;
        public AudioClip soundImpact;
        
        [Range(0, 4.0f)]
        public float impactSpawnDelay;
        [Range(0, 4.0f)]
        public float impactHitDelay;


        public AudioClip soundImpactRepeat;

        public FXNode impactFX;

        public bool impactAtGround;
        [Tooltip("El proyectil se dirige a este punto")]
        public string dockAtGround = "ArrowHitPoint";
        [Tooltip("El impacto real lo realiza ImpactFX. Si activo, este objeto se destruye despues del impacto.")]
        public bool impactIsDoneByFX;

        [Tooltip("Activado en la mayoría de casos, oculta este objeto al poco de impactar.")]
        public bool hideOnHit = true;

        [Header("Impact")]
        public bool impactFinishTurn = true;

        [Header("Focus Camera")]
        public bool onHitFocusCamera;
        [Range(0,1)]
        public float focusCameraTime;

        [Range(1, 5)]
        public int impactCount = 1;

        [Header("Hide"), Tooltip("Oculta este objeto en el momento de colisionar.")]
        public bool HideOnCollision;

        [Tooltip("Oculta este objeto en el momento de crear el ImpactFX.")]
        public bool HideOnImpact;

        // READ ONLY variables.
        Transform targetPoint;

        [Range(.1f,2.0f)]
        public float speedScale = 1.0f;

        //
        //
        // Spawn del objeto FXProjectile
        //
        // En caso de no haber objetivo retorna null.
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            GameObject obj = base.Spawn(SpawnMode.ParentPosition, _parent, _target);
            
            // if no target, dont spawn, return null.
            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXProjectile {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            if (obj == null)
            {
                return null;
            }
            FXProjectile fxNodeRef = obj.GetComponent<FXProjectile>();
            // The coroutine runs on the clone, with this node passed as originData; angle is read
            // from originData, every other setting from the clone.
            fxNodeRef.StartCoroutine(fxNodeRef.iProcess(_target, _parent, this ));

            return obj;
        }

        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXProjectile originData)
        {
            targetActor = _target;
            float t = 0;

            // A do-while runs at least one frame even when startDelay is 0. Re-aiming every frame
            // keeps the projectile on the caster's node and pointed at the dock node while either
            // one moves.
            do
            {
                // forzamos a que se coloque en el nodo de origen
                transform.position = parentNode.transform.position;
                transform.rotation = Quaternion.identity;
                targetPoint = targetActor.actor.getNode(dockAtGround);
                transform.LookAt(targetPoint.position);
                if (originData.angle > 0.001f)
                {
                    // A negative turn about the local x axis raises the nose. With angle 30, the
                    // shot leaves 30 degrees above the direct line and keeps that heading, because
                    // the flight loop never re-aims.
                    transform.Rotate(-originData.angle, 0, 0, Space.Self);
                }
                t += Time.deltaTime;
                yield return null;

            } while (t < startDelay);

            // Muzzle FX ( Punto de Origen )
            if (muzzleFX)
            {
                muzzleFX.Spawn(SpawnMode.ParentTransform, this.parentActor, this.targetActor);
            }

            //
            // lanzamos el proyectil al target
            t = 0;
            float d0 = 999999.9f;
            bool isMoving = true;

            while(isMoving == true)
            {

                // Two sub-steps per frame, each moving 45 * deltaTime * speedScale units along the
                // projectile's forward axis. Arrival is checked after each sub-step.
                for(int i = 0; i != 2; i++)
                {
                    Vector3 offset = transform.position - targetPoint.position;
                    // Height is dropped, so a raised shot is judged only by how close it gets
                    // across the ground; dir is the squared distance.
                    offset.y = 0;
                    float dir = offset.sqrMagnitude;

                    float delta = 90.0f * Time.deltaTime * 0.5f * speedScale;
                    transform.Translate(0, 0, delta, Space.Self);

                    t += Time.deltaTime * speedScale;

                    // estamos acercándonos cada vez mas??
                    if (d0 > dir)
                    {
                        d0 = dir;
                    }

                    // comienza a alejarse => ha llegado al punto mas cerca del objetivo
                    if (dir > d0)
                    {
                        // The distance grew after shrinking, so the closest point has been passed.
                        // The projectile is snapped onto the target instead of flying on.
                        transform.position = targetPoint.position;
                        isMoving = false;
                        break;
                    }

                    // Llegamos a distancia ??
                    if (dir < 2 || t > 1)
                    {
                        transform.position = targetPoint.position;
                        isMoving = false;
                        break;
                    }
                }

                if (isMoving == false)
                    break;

                yield return null;
            }

            if (HideOnCollision)
            {
                HideRenderer();
            }

            // Delay to Spawn Impact ( if any )
            if (impactSpawnDelay > 0.01f)
            {
                yield return new WaitForSeconds(impactSpawnDelay);
            }

            // Impact Sound
            if (soundImpact)
            {
                App.PlaySound(soundImpact);
            }

            // Proyectile Impacto FX. Si marcado como pasGround, llamamos a FX con ese parámetro
            if (impactFX)
            {

                // Impact is travel
                impactFX.parentNode = this.targetActor.transform;

                // Impact FX:
                // if Travel with impact, special config
                if (impactIsDoneByFX)
                {
                    // On this path the projectile destroys itself at once. The hit loop, camera
                    // focus and MoveToOrigin below never run, so the spawned impact has to do the
                    // damage and end the turn.
                    GameObject e2 = impactFX.Spawn(SpawnMode.ParentPosition, _parent, _target );
                    if (e2 != null)
                    {
                        FlipFix(_parent, e2);
                    }

                    // we destroy this projectile, FXNode of impaactFX all done the work.
                    Destroy(this.gameObject);
                    yield break;
                }
                else
                {

                    GameObject e;
                    if (impactAtGround)
                    {
                        // impactAtGround places the impact at the target's root position;
                        // otherwise it uses the dock node's position and rotation.
                        e = impactFX.SpawnAtPoint(this.targetActor.transform.position);
                    }
                    else
                    {
                        e = impactFX.SpawnAtPoint(this.targetPoint.position, this.targetPoint.eulerAngles);
                    }
                    FlipFix(_parent, e);
                }

                if(HideOnImpact)
                {
                    HideRenderer();
                }
            }

            // delay to call do attack
            if (impactHitDelay > 0.01f)
            {
                yield return new WaitForSeconds(impactHitDelay);
            }           

            // Attack !!
            for(int i = 0; i != impactCount; i++)
            {
                DamageClass dc = DamageClass.normal;
                if(i == impactCount - 1)
                {
                    dc = (DamageClass) config.damageClass;
                }
                parentActor.onDoAttack(this, _target, (int)dc, i, config.fatalityFX);
                yield return new WaitForSeconds(0.125f);
                if (hideOnHit)
                {
                    HideRenderer();
                }
                if (soundImpactRepeat)
                {
                    App.PlaySound(soundImpactRepeat);
                }
            }

            if (hideOnHit)
            {
                HideRenderer();
            }

            if (onHitFocusCamera)
            {
                _parent.FocusCameraUnsafe(focusCameraTime);
                yield return new WaitForSeconds(focusCameraTime);
            }

            // The caster's turn ends here only if impactFinishTurn is set and the caster is still
            // alive.
            if (impactFinishTurn && !parentActor.IsDead())
            {
                parentActor.actor.MoveToOrigin(0);
            }

            // Destruimos el objeto, se supone que no se ocupa mas
            Destroy(gameObject, config.autoDestroyTimeOut);
        }
    }
}
