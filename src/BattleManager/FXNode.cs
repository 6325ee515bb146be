/*
 * Base component for battle effects: the object acts as a template that clones itself through
 * Spawn or SpawnAtPoint, then calls OnAfterSpawn on the clone to play the spawn sound, record the
 * attacker's selected skill and run each FXPluginBase on that object. Spawn places the clone
 * relative to parentNode according to SpawnMode, and parentActor and targetActor are set on the
 * template just before cloning. Subclasses override Spawn to start their own coroutines on the
 * clone. Plugins also take part in stats and post-attack handling through applyPluginsStats and
 * applyPluginsPostAttack.
 */
using Core;
using Core.Class.Heroes;
using UnityEngine;

namespace BattleManager {

    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Node")]
    [DisallowMultipleComponent]
    public class FXNode : MonoBehaviour {

        [Header("Common")]
        [Tooltip("Nodo al que se ata al crearse(opcional)")]
        public Transform parentNode;
        public FXCommon config;

        [HideInInspector]
        public HeroSkill parentSkill;
        [HideInInspector]
        public ActorInstance parentActor;
        [HideInInspector]
        public ActorInstance targetActor;


        /// <summary>
        /// Filled on first use by any of the three plugin methods with every FXPluginBase on this
        /// object.
        /// </summary>
        private FXPluginBase[] plugins;

        public virtual void Start() {
            // With attachOnStart the node reparents itself to parentNode, keeping its local
            // offsets.
            if (config.attachOnStart) {
                LinkToParent();
            }
        }

        public void applyPluginsPostAttack(HeroHit hit) {
            if(plugins == null) {
                plugins = GetComponents<FXPluginBase>();
            }
            for (var i = 0; i < plugins.Length; i++) {
                plugins[i].applyPostAttack(hit);
            }
        }

        public void OnAfterSpawn() {
            if (config.sndSpawn) {
                App.PlaySound(config.sndSpawn);
            }

            // The selected skill is read only when a parent actor was set.
            if(parentActor) {
                parentSkill = parentActor.GetSelectedSkill();
            }

            if(plugins == null) {
                plugins = GetComponents<FXPluginBase>();
            }
            for (var i = 0; i < plugins.Length; i++) {
                plugins[i].applyPostSpawn(this);
            }

        }

        public void applyPluginsStats(int selectedSkillID, ref HeroStats myStats) {
            if (plugins == null) {
                plugins = GetComponents<FXPluginBase>();
            }
            // The skill found for selectedSkillID is handed to each plugin along with the stats,
            // which plugins may change by reference.
            var skill = myStats.TryGetSkill(selectedSkillID);
            for (var i = 0; i < plugins.Length; i++) {
                plugins[i].applyStats(skill, ref myStats);
            }
        }

        public void LinkToParent() {
            if (parentNode) {
                transform.SetParent(parentNode, false);
            }
        }

        /// <summary>
        /// Green spheres mark where the node would sit once attached under parentNode, using its
        /// local position as the offset; red spheres mark its own position when no parent is set.
        /// </summary>
        private void OnDrawGizmosSelected() {
            if (parentNode) {
                var p = parentNode.transform.TransformPoint(transform.localPosition);

                
                Gizmos.color = new Color(0, 1, 0, 0.75f);
                Gizmos.DrawSphere(p, 0.75f);

                Gizmos.color = Color.green;
                Gizmos.DrawSphere(p, 0.1f);
            } else {
                Gizmos.color = new Color(1, 0, 0,0.35f);
                Gizmos.DrawSphere(transform.position, 0.25f);

                Gizmos.color = Color.red;
                Gizmos.DrawSphere(transform.position, 0.1f);
            }


        }

        /// <summary>
        /// Effects on the enemy team are turned 180 degrees about y to face the other way.
        /// </summary>
        public static void FlipFix(ActorInstance _parent, GameObject obj) {
            if (_parent.teamID == TeamEnum.enemies) {
                obj.transform.Rotate(0, 180f, 0);
            }
        }

        /// <summary>
        /// Hides the effect without destroying it, so coroutines already running keep going.
        /// </summary>
        public void HideRenderer() {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers) {
                renderer.enabled = false;
            }
        }

        public void HideLights() {
            var renderers = gameObject.GetComponentsInChildren<Light>();
            foreach (var renderer in renderers) {
                renderer.enabled = false;
            }
        }

        /// <summary>
        /// Point spawns clear the actor references first, so the clone and its plugins get no
        /// parent or target; this overload sets rotation from Euler angles.
        /// </summary>
        public virtual GameObject SpawnAtPoint(Vector3 p, Vector3 euler) {
            GameObject result = null;

            targetActor = null;
            parentActor = null;
            result = Instantiate<GameObject>(gameObject, p, Quaternion.Euler(euler));

            result.SetActive(true);

            var binder = result.GetComponent<FXNode>();
            if (binder) {
                binder.OnAfterSpawn();
            }
            return result;
        }

        /// <summary>
        /// Keeps the template's rotation and moves the clone to p.
        /// </summary>
        public virtual GameObject SpawnAtPoint(Vector3 p) {
            GameObject result = null;

            targetActor = null;
            parentActor = null;
            result = Instantiate<GameObject>(gameObject);
            result.transform.position = p;
            result.SetActive(true);

            var binder = result.GetComponent<FXNode>();
            if (binder) {
                binder.OnAfterSpawn();
            }
            return result;
        }


        /// <summary>
        /// Unlike the other point spawns, this one records parent and target; the clone takes t's
        /// position but keeps the template's rotation.
        /// </summary>
        public virtual GameObject SpawnAtPoint(Transform t, ActorInstance _parent, ActorInstance _target) {
            targetActor = _target;
            parentActor = _parent;
            GameObject result = null;

            result = Instantiate<GameObject>(gameObject);
            result.transform.position = t.position;

            result.SetActive(true);

            var binder = result.GetComponent<FXNode>();
            if (binder) {
                binder.OnAfterSpawn();
            }

            return result;
        }

        public virtual GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target) {
            targetActor = _target;
            parentActor = _parent;
            GameObject result = null;

            // Every mode except ParentTransform needs parentNode; without it nothing is spawned.
            if (parentNode == null && mode != SpawnMode.ParentTransform) {
                Debug.LogWarningFormat("Spawn FX <b>{0}</b>\nNo se ha definido 'ParentNode'", name);
                return null;
            }

            switch(mode) {
                // ParentLinkedKeep keeps the clone's world pose when parented, while ParentLinked
                // keeps its local offsets relative to parentNode.
                case SpawnMode.ParentLinkedKeep:
                    result = Instantiate<GameObject>(gameObject);
                    result.transform.SetParent(parentNode, true);
                    result.SetActive(true);
                    break;
                case SpawnMode.ParentLinked:
                    result = Instantiate<GameObject>(gameObject);
                    result.transform.SetParent(parentNode, false);
                    result.SetActive(true);
                    break;
                // ParentPosition resets rotation to identity; ParentPositionKeepRotation keeps the
                // template's rotation.
                case SpawnMode.ParentPosition:
                    result = Instantiate<GameObject>(gameObject, parentNode.transform.position, Quaternion.identity);
                    result.SetActive(true);
                    break;
                case SpawnMode.ParentPositionKeepRotation:
                    result = Instantiate<GameObject>(gameObject);
                    result.transform.position = parentNode.transform.position;
                    result.SetActive(true);
                    break;
                // Parenting with local offsets and then detaching leaves the clone at the pose it
                // would have under parentNode, but free of it.
                case SpawnMode.ParentTransform:
                    result = Instantiate<GameObject>(gameObject);
                    result.transform.SetParent(parentNode, false);
                    result.transform.SetParent(null);
                    result.SetActive(true);
                    break;
                default:
                    Debug.LogWarningFormat("Spawn FX <b>{0}</b>\nModo de spawn no definido {1}", name, mode);
                    break;
            }

            var binder = result.GetComponent<FXNode>();
            if (binder) {
                binder.OnAfterSpawn();
            }

            return result;
        }
    }
}
