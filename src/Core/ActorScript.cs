using BattleManager;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    [AddComponentMenu("[ PeltaVex ]/Actor/ActorScript")]
    [DisallowMultipleComponent]
    public class ActorScript : MonoBehaviour
    {
        /// <summary>
        /// Group Shaders:
        ///     - normal (0)
        ///     - alpha (1)
        ///     - max
        /// </summary>
        public static class ShaderGroup {
            public const int normal = 0;
            public const int alpha  = 1;
            public const int max    = 2;
        }

        public static class MoveTag
        {
            public const int normal = 0;
            public const int endTurn = 1;
        }

        [Tooltip("TemplateKey del heroe: thor, bowman,...")]
        public string heroTemplateKey;

        // Propiedades
        [Range(-10, 30), Tooltip("Distancia a la que se coloca el atacador cuando te va a golpear. Para monstruos gigantes usar Points/Attacker")]
        public float DefendDistance;
        [Range(-10, 10), Tooltip("Distancia a la que te colocas cuando atacas")]
        public float AttackDistance;
        [Tooltip("0 = normal\n1 = alpha(spawn, dead)")]
        public Shader[] ShaderList = new Shader[2];

        [Header("Misc")]
        [Tooltip("Tiempo que tarda en desaparecer al morir. 0 = No desaparece")]
        [Range(0, 180)]
        public float dissapearTime = 5f;
        public float miniBossExtraSize = 1f;

        [Tooltip("Nodo de enlace al efecto GlowEyes")]
        public GlowEyes glowEyes;
        [Tooltip("Lista de renderizadores modificados por los shaders")]
        public List<Renderer> rendererList;
        [Tooltip("Lista de modelos que pueden ser mostrados con ShowModelID / ocultados con HideModelID")]
        public Transform[] modelList;
        [Tooltip("Lista de modelos que se ocultan / muestran al atacar")]
        public TrailRenderer[] trailAttackList;

        [Header("Modos básico/evolucionado")]
        [Tooltip("Lista de renderizadores en modo evolucionado")]
        public List<Renderer> basicRendererList;
        [Tooltip("Lista de renderizadores en modo evolucionado")]
        public List<Renderer> evolvedRendererList;
        [Tooltip("Si está marcado, las texturas evolucionadas terminan en _e.")]
        public bool addEvoTagToTextures;

        [Header("Propiedades")]
        [HideInInspector]
        public Color Tint = Color.white;
        [HideInInspector]
        public Color DefaultTintColor = Color.grey;

       // Iconos
       [Header("Icons (DEPRECATED)")]
       [HideInInspector]
       public Sprite[] skillsIcons;
       [HideInInspector]
       public Sprite heroIcon;

       // Sounds
       [Header("Sounds")]
       public List<AudioClip> soundList;
       public List<AudioClip> soundReceive;
       public List<AudioEvent> soundSkills;

       public AudioClip soundDead;
       public AudioClip soundSpawn;
       [Range(0, 5)]
       public float soundDeadDelay;

       public AudioClip soundMiniBoss;
       [Range(0, 5)]
       public float soundMiniBossDelay;

       [Range(0, 180)]
       public float delayDestroy;

       [Tooltip("En casos especiales, el punto de ataque es desplazado en Z (Ex.Cosmus) por la perspectiva de la cámara")]
       public bool attackPointUseXZ;
       [Tooltip("Cuando aparece como recompensa, se ocultan algunos efectos, ya que interfieren en el UI")]
       public List<GameObject> hideOnReward;

       [Header("Runtime - Debug")]
       // Runtime
       [Tooltip("Debe coincidir con el tipo de objeto. Es rellenado en runtime en las batallas")]
 	   public ActorInstance meInstance;
       [HideInInspector]
       public ActorEvents   meEvents;
       [HideInInspector]
       public Transform     battleOrigin;
       [HideInInspector]
       public ActorInstance targetActor;
       [HideInInspector]
       public DecalShadow   shadow;
       [HideInInspector]
        public FlatScale     mFlatScale;
       private Dictionary<string, FXNode>      mNodes;
       private Dictionary<string, FXNode>       mFX;

        [HideInInspector]
       public Color cTint;
       private Animator animator;
       private string mParentName;
       private bool   isInitialized;

       void Start()
       {
           Init();

           iMovingActive = false;
           iAlreadyGoingBack = false;
       }

       string getParentName()
       {
           if(transform.parent)
           {
               return transform.parent.name;
           }

           return "?";
       }

       public void Init(bool forceReaply = false)
       {
           if(!App.isInitialized())
           {
               Debug.LogWarning("ActorScript - Init Warning\nNo se ha inicializado la App.");
           }

           // forceReaply clears the guard so that the whole setup runs again, including the spawn
           // fade.
           if(forceReaply)
           {
               isInitialized = false;
           }

           if(isInitialized)
           {
               return;
           }

           // Nodo padre, hijo del BattleField
           if(transform.parent)
           {
               mParentName = transform.parent.name;
           }
           else
           {
               mParentName = "?";
           }

           // Comprobación necesaria. Si fallan los FX fallará todo el sistema de batalla.
           if( heroTemplateKey == null ||
               heroTemplateKey.Length < 1)
           {
               Debug.LogError("No se ha definido 'heroTemplateKey'\nEjemplos: thor, cabrito, bowman,...");
           }

           animator = GetComponent<Animator>();
           BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
		   MenuManager mm                 = MenuManager.getSceneInstance();
           GymManager gm                  = GymManager.getSceneInstance();


           // FX
           mFX = new Dictionary<string, FXNode>();
           Transform fxNodes = transform.Find("Nodes/FX");
           if(fxNodes == null)
           {
               Debug.LogWarning("<b>Falta el nodo 'Nodes/FX' en el actor: " + mParentName + "</b>");
           }
           else
           {
               for(int i = 0; i < fxNodes.childCount; i++)
               {
                   Transform cur = fxNodes.GetChild(i);
                   if(cur)
                   {
                       // Every FX child starts disabled; only those with an FXNode can later be
                       // found by name.
                       cur.gameObject.SetActive(false);

                       FXNode fx = cur.gameObject.GetComponent<FXNode>();
                       if(fx)
                       {
                           // Dictionary.Add throws on a duplicate child name, which stops Init at
                           // that point.
                           mFX.Add(cur.name, fx);
                       }
                   }
               }
           }

           // Lista de nodos, solo en escena de batalla
           mNodes = new Dictionary<string, FXNode>();
           // Attachment points are collected only when a battle, menu or gym manager is present in
           // the scene.
           if(bm || mm || gm)
           {
               Transform lnodos = transform.Find("Nodes/Points");
               if(lnodos)
               {
                   // QUÉ HACE: atraviesa el nodo 'point' con todos sus hijos.
                   //           si uno no tiene el script 'FXNode', da una alerta y lo descarta.
                   //           encontrado propiedades como el 'follow', se desacoplan de su padre.
                   for(int i = 0; i < lnodos.childCount; i++)
                   {
                       Transform child = lnodos.GetChild(i);
                       if(child && child.name != "FX") // pilla 'point' y excluye el nodo de los FX.
                       {
                           FXNode node = child.gameObject.GetComponent<FXNode>();
                           if(node == null)
                           {
                               Debug.LogWarningFormat("El nodo <b>{0}</b> de {1} no contiene el script 'FXNode'.\nDESCARTADO.", child.name, getParentName());
                           }
                           else
                           {
                               
                               // A duplicate point name makes Add throw, in the same way as for
                               // FX.
                               mNodes.Add(child.name, node);
                               
                           }
                       }
                   }

                   // desacoplar hijos es necesario, porque si el padre se mueve y se adjunta el hijo (como el follow),
                   // provocará movimientos indeseados.
                   foreach(var kvp in mNodes)
                   {
                       if(kvp.Value)
                       {
                           kvp.Value.LinkToParent();
                       }
                   }
               } // end if child node 'point'
           } // only for 'bm'


           // Object FlatScale - OBSOLETO
           Transform cModel = transform.Find("Model");
           if(cModel && bm)
           {
               mFlatScale = cModel.gameObject.AddComponent<FlatScale>();
           }

           // Componente vital: Gestiona los subfragmentos del FBX del personaje
           meEvents = GetComponent<ActorEvents>();
           if(meEvents == null)
           {
               Debug.LogWarningFormat("<b>Falta el nodo 'ActorEvents' en el actor {0} </b>\nCada actor debe de tener un script 'ActorEvents'", this.name);
           }


           // Decal Shadow
           if(bm)
           {
               shadow = GetComponentInChildren<DecalShadow>(false);
           }

           // In battle a shadow is created from the cache when none exists; outside battle the
           // shadow reference is always cleared below.
           if(shadow == null)
           {
               // LLegados aquí es OBLIGATORIO que haya una sombra
               if(bm)
               {
                   GameObject g = bm.nodeCacheManager.Instantiate("Objects/decalShadow/decalShadow");
                   g.name = "DecalShadow";
                   g.transform.SetParent(this.transform, false);
               }
               
               shadow = GetComponentInChildren<DecalShadow>();
           }

           if(bm==null)
           {
               shadow = null;
           }


           // Iconos (Deprecated: en UI)
           if(bm != null)
           {
              skillsIcons = App.getHeroList().getAllTemplateSkillSprites(heroTemplateKey);
           }


           // Ocultar los trails al comienzo
           ShowTrails(0);

           // Mostrar siempre el actor al activarlo. Permite ocultar los actores desde el editor.
           gameObject.SetActive(true);

           // Procesar
           StartCoroutine(iProcessSpawnFX());

           // Marcar
           isInitialized = true;
       }

       /// <summary>
	   /// Reproducir animación y que se repita si ya estaba en ejecución.
	   /// </summary>
	   /// <remarks> Ejemplo: AnimationName="idle"
       /// </remarks>
       public void PlayAnimation(string name)
       {
           if( animator == null)
           {
               animator = GetComponent<Animator>();
           }
           
           animator.Play(name);
       }

       /// <summary>
       /// Reproducir animación y si no existe, devuelve false.
       /// Nota: sin ejecutar desde la animación
       /// </summary>
       public bool PlayAnimationSafe(string name)
       {
           if (animator == null)
           {
               animator = GetComponent<Animator>();
           }

           // Only layer 0 is checked, so states on other layers report false.
           if( animator.HasState(0, Animator.StringToHash(name)) )
           {
               animator.Play(name);
               return true;
           }
           else 
           {
               return false;
           }
       }

       /// <summary>
       /// Reproducir como un Trigger.
       /// Cómo funciona  Unity: permite disparar animaciones un par de frames despupes,
       /// mientras que si estás en un frame, éste le afecta.
       /// Ej Animator 'idle' encadenada al evento 'attack' con "exit-time" especificado.
       /// A veces NO hay que calcular el fotograma en el cuál se dispara la acción, simplemente
       /// funciona cuando corresponde como 'trigger'.
       /// </summary>
       /// <param name="triggerName">Trigger name.</param>
       public void PlayAnimationTrigger(string triggerName)
       {
           if( animator == null)
           {
               animator = GetComponent<Animator>();
           }
           
           animator.SetTrigger(triggerName);
       }


       /// <summary>
       /// Reproducir el estatus de true o false a un bool del Animator.
       /// </summary>
       /// <param name="triggerName">Bool name.</param>
       public void PlayAnimationBool(string triggerName, bool status)
       {
           if (animator == null)
           {
               animator = GetComponent<Animator>();
           }

           animator.SetBool(triggerName, status);
       }

       public void SetRendererLayer(int layerID)
       {
           foreach (var r in rendererList)
           {
               r.gameObject.layer = layerID;
           }
       }

       void Update()
       {
           Color tok = Tint;

           if(meInstance != null)
           {
               if(meInstance.HasStunGFX())
               {
                   tok = Constants.COLOR_ACTOR_STUN;
               }
           }

           // Materials are only rewritten while the current colour still differs from the target,
           // which avoids writing to every material on each frame.
           if(rendererList != null && !Util.Compare(this.cTint, tok))
           {
               // Eases cTint toward the target at a rate of 4 per second; with the stun graphic
               // active the target is the stun colour instead of Tint.
               cTint = Color.LerpUnclamped(cTint, tok, 4 * Time.deltaTime);
               SetMaterialsColor(cTint);
           }
       }

       /// <summary>
       ///  Ajustar color sin lerp - spawn/death
       /// </summary>
       public void SetCurrentTint(Color c)
       {
           // Both colours are set together so that Update sees no difference and does not lerp.
           cTint = Tint = c;
           SetMaterialsColor(cTint);
       }

       /// <summary>
       /// Efecto flash. Hace más blanco el sprite, regresa suavizado.
       /// </summary>
       public void Flash(int scale)
       {
           // scale multiplies every channel including alpha, e.g. 2 gives (2,2,2,2); Update then
           // eases it back toward Tint.
           cTint = Color.white * scale;
           SetMaterialsColor(cTint);
       }

       /// <summary>
       /// Aplicar shader a todos los renderer.
       /// </summary>
       /// <remarks>_materialID → ShaderGroup.normal, ShaderGroup.alpha</remarks>
       public void SetShaderGroup(int _materialID)
       {
           if(rendererList == null)
           {
               return;
           }

           // _materialID must be 0 or 1 to stay inside ShaderList; a missing shader leaves the
           // materials unchanged.
           Shader s = ShaderList[_materialID];
           if (s == null)
           {
               return;
           }

           for (int i = 0; i < rendererList.Count; i++)
           {
               // Renderer.materials hands back per-renderer material instances, so these changes
               // affect only this actor.
               for (int j = 0; j < rendererList[i].materials.Length; j++)
               {
                   rendererList[i].materials[j].shader = s;
               }
           }
       }

       /// <summary>
       /// Ajustar color en sólo materiales. Muy rápido
       /// </summary>
       public void SetMaterialsColor(Color c)
       {
           if(rendererList == null)
           {
               return;
           }
           
           for(int i = 0; i < rendererList.Count; i++) 
		   {
				for(int j = 0; j < rendererList[i].materials.Length; j++) 
                {
                    rendererList[i].materials[j].color = c;
                }
           }
       }
       
       /// <summary>
       /// Obtener nodo o NULL → al grabar mNodes tiene el nombre del actor.
       /// </summary>
       public Transform getNodeIfExist(string n)
       {
           if(n == null) 
           {
               return null;
           }

           FXNode nodeTransform = null;
           if(mNodes != null)
           {
               mNodes.TryGetValue(n, out nodeTransform);
           }
           // Unlike getNode, a missing node returns null here, so callers must check it.
           if(nodeTransform == null)
           {
               Debug.LogWarningFormat("getNodeIfExist: Nodo <b>'{0}'</b> no encontrado.\nActor: {1}", n, mParentName);
               return null;
           }
           else
           {
               return nodeTransform.transform;
           }
       }

       /// <summary>
       /// Obtener nodo o nodo raíz del personaje - al grabar mNodes tiene el nombre del actor.
       /// </summary>
       public Transform getNode(string n)
       {
           // Empty or unknown names fall back to the actor's root transform, so callers always get
           // a transform back.
           if(n == null || n == string.Empty) 
           {
               return transform;
           }

           FXNode nodeTransform = null;
           if(mNodes != null)
           {
               mNodes.TryGetValue(n, out nodeTransform);
           }
           if(nodeTransform == null)
           {
               Debug.LogWarningFormat("getNode: Nodo <b>'{0}'</b> no encontrado.\nActor: {1}", n, mParentName + "/" + name);
               return transform;
           }
           else
           {
               return nodeTransform.transform;
           }
       }

       // ------------------------ FXs

       public bool IsPlayingAnimation(string animation)
       {
            // Without an instance nothing counts as playing, even if an animator is present.
            if (meInstance == null || animator == null)
            {
                return false;
            }

            return IsPlayingAnimation(Animator.StringToHash(animation));
       }

        public bool IsPlayingAnimation(int animationHash)
        {
            if (meInstance == null || animator == null)
            {
                return false;
            }

            return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == animationHash;
        }

        /// <summary>
        /// Mostrar/ocultar efectos especiales
        /// </summary>
       public void ShowFX(AnimationEvent e)
       {
           string fxName = e.stringParameter;

           FXNode fx;
           // Unlike getNode, this reads mFX without a null check, so calling it before Init
           // throws.
           mFX.TryGetValue(fxName, out fx);
           if(fx == null)
           {
               UnityEngine.Debug.Log("<b>FX no encontrado:</b> " + fxName + "\nEn el actor " + name);
               return;
           }

           fx.Spawn((SpawnMode)e.intParameter, this.meInstance, this.targetActor);
       }

       public void TryActivateFX(string pname)
       {
           FXNode fx;
           mFX.TryGetValue(pname, out fx);
           if (fx == null)
           {
               return;
           }

           fx.Spawn(SpawnMode.ParentLinked, this.meInstance, this.targetActor);
       }

       /// <summary>
       /// Muestra un modelo (hijo en animator)
       /// </summary>
       public void ShowModelID(int idModel)
       {
           Transform t = Util.TryGetValue<Transform>(modelList, idModel);
           if(t)
           {
                t.gameObject.SetActive(true);
           }
           else
           {
               Debug.LogWarningFormat("<b>ShowModel en {0}</b>\nNo encontrado el nodo ID: {1}", name, idModel);
           }
       }

       /// <summary>
       /// Oculta un modelo (hijo en animator)
       /// </summary>
       public void HideModelID(int idModel)
       {
           Transform t = Util.TryGetValue<Transform>(modelList, idModel);
           if(t)
           {
               t.gameObject.SetActive(false);
           }
           else
           {
               Debug.LogWarningFormat("<b>HideModel en {0}</b>\nNo encontrado el nodo ID: {1}", name, idModel);
           }
       }

       /// <summary>
       /// Muestra u oculta los trails de ataque.
       /// </summary>
       public void ShowTrails(int m)
       {
           if(trailAttackList == null || trailAttackList.Length < 1)
           {
               return;
           }

           foreach(var t in trailAttackList)
           {
               if(t)
               {
                   // 0 hides the trails and any other value shows them.
                   t.enabled = (m == 0 ? false : true);
               }
           }
       }

       public void FlashEyes(float time)
       {
           if (glowEyes)
           {
               glowEyes.Show(time);
           }
       } // END:: Particles

       // ------------------------ Sound

       /// <summary>
       /// Reproducir sonido. Clip almacenado en el personaje.
       /// </summary>
       public void PlaySound(int id)
       {
           // Out-of-range ids are ignored without a warning.
           if(soundList==null || id < 0 || id >= soundList.Count)
           {
               return;
           }

           App.PlaySound(soundList[id], 0f, false);
       }



        public Vector3 GetAttackEndPoint(ActorInstance target, float distanceExtra=0)
        {
            if (target == null)
            {
                return this.transform.position;
            }

            Vector3 me = this.transform.position;
            float y = me.y;

            Vector3 op      = target.transform.position;
            // getNode returns the target's root transform when there is no Attacker node, so its
            // local position then stands in as the offset.
            Vector3 attacker = target.actor.getNode("Attacker").transform.localPosition;
            // The target's Attacker node depth, both distances and the extra distance are summed
            // along X, e.g. Attacker z 1, AttackDistance 2, DefendDistance 3 gives X offset 6. The
            // sign is flipped for enemy targets, so the attacker stands on the side facing its own
            // team.
            op.x = op.x + (attacker.z + AttackDistance + target.actor.DefendDistance + distanceExtra) * (target.teamID != TeamEnum.enemies ? 1 : -1);
            // The attacker keeps its own height and only X (and Z when enabled) follow the target.
            op.y = y;


            if(target.actor.attackPointUseXZ)
            {
                op.z = op.z + attacker.x;
            }

            return op;
        }

        public void MoveToTarget(float time)
        {
            // Caso doble ataque obliga a comprobar TODOS los movimientos.
            if(iMovingActive)
            {
                Debug.Log("No MovingToTarget(due is Active):" + name);
                return;
            }

            // Throws if meInstance is null, because meInstance.target is read without a check.
            Vector3 tok = GetAttackEndPoint(this.meInstance.target);
            // The move always starts from battleOrigin, not from the current position, so a move
            // requested while away from origin begins with a jump back to origin.
            activeMoveCR = this.iMoveToPosition(battleOrigin.position, tok, time, MoveTag.normal);
            StartCoroutine(activeMoveCR);
        }

        /// <summary>
        /// Mover a la posición del target en que teoricamente recibe los golpes.
        /// </summary>
        public void MoveToTargetEx(AnimationEvent e)
        {
            // Caso doble ataque obliga a comprobar TODOS los movimientos.
            if (iMovingActive)
            {
                Debug.Log("No MovingToTargetEx(due is Active):" + name);
                return;
            }

            // intParameter is read in hundredths, e.g. 150 adds 1.5 units of extra distance;
            // floatParameter is the move duration in seconds.
            Vector3 op = GetAttackEndPoint(this.meInstance.target, e.intParameter * 0.01f);
            activeMoveCR = this.iMoveToPosition(battleOrigin.position, op, e.floatParameter, MoveTag.normal);

            StartCoroutine(activeMoveCR);
        }

        public void MoveToOrigin(float time = 0)
        {
            // Caso doble ataque obliga a comprobar TODOS los movimientos.
            // A la segunda, si ya se estaba moviendo, OJO CON EL MOVIMIENTO ANTERIOR
            // YA QUE EN LA MAYORIA DE CASOS NO TERMINARÁ.
            if (iMovingActive)
            {
                Debug.Log("CALLING MOVE-TO-ORIGIN AND MOVING ACTIVE:" + name);
                // Clearing the flag before stopping lets the end-turn move below pass its
                // iMovingActive check; the stopped coroutine never reaches its own reset code.
                iMovingActive = false;
                if (activeMoveCR != null)
                {
                    if(App.verbose)
                    {
                        Debug.LogWarning("STOP PREV. ACTIVEMOVE DUE MOVE TO ORIGIN - " + name);
                    }
                    StopCoroutine(activeMoveCR);
                    activeMoveCR = null;
                }
            }
    
            Vector3 me = this.transform.position;
            // This coroutine is not stored in activeMoveCR, so a later MoveToOrigin cannot stop
            // it.
            StartCoroutine(this.iMoveToPosition(me, battleOrigin.position, time, MoveTag.endTurn));
        }

        private bool checkInstance(string fncName)
        {
            if (meInstance == null)
            {
                UnityEngine.Debug.LogErrorFormat("Error en función '{0}' actor:{1}\nInstancia no encontrada", fncName, this.name);
                return false;
            }

            return true;
        }

		public void ShowPanoramic(string hexColor)
		{
            if (!checkInstance("ShowPanoramic"))
            {
                return;
            }

            meInstance.ShowPanoramic(1, hexColor);
		}

		public void ShowColor(string hexColor)
		{
			if(!checkInstance("ShowColor"))
            {
                return;
            }

            meInstance.ShowPanoramic(0, hexColor);
		}


		public void ShowShadow(int status)
		{
            if (shadow)
			{
                shadow.gameObject.SetActive(status == 1 ? true : false);
			}
		}
		
		public void ShowHUD(int status)
		{
			// meInstance is read without the checkInstance guard used by the other handlers.
			if(meInstance.HUD)
            {
                meInstance.HUD.gameObject.SetActive(status == 1 ? true : false);
            }
		}
		
		public void ShowMe(int status)
		{
            gameObject.SetActive(status == 1 ? true : false);
		}
		
		public void FlatMe(float t)
		{

		}

        public void FocusCamera(AnimationEvent e)
        {
            if(!checkInstance("FocusCamera")) 
            {
                return;
            }
            meInstance.FocusCamera(e.floatParameter, e.intParameter, 1f);
		}

        public void FocusCamera2X(AnimationEvent e)
        {
            if(!checkInstance("FocusCamera2X")) 
            {
                return;
            }
            meInstance.FocusCamera(e.floatParameter, e.intParameter, 4f);
		}

        public void ShakeCamera(AnimationEvent e) 
        {
            if(!checkInstance("ShakeCamera")) 
            {
                return;
            }
            meInstance.ShakeCamera(e);
        }

        public bool iMovingActive = false;
        private IEnumerator activeMoveCR = null;
        public bool iAlreadyGoingBack = false;
        public IEnumerator iMoveToPosition(Vector3 originPosition, Vector3 newPosition, float time, int tag)
        {
            // An end-turn move runs at most once until iAlreadyGoingBack is cleared elsewhere; a
            // second return-to-origin request is dropped here before it can end the turn twice.
            if (tag == MoveTag.endTurn)
            {
                if (iAlreadyGoingBack)
                {
                    Debug.LogWarning("!!! SKIP MOVE TO ORIGIN - V2:" + name);
                    yield break;
                }
                // The flag is set before the iMovingActive check, so an end-turn move that aborts
                // below still blocks later end-turn moves.
                iAlreadyGoingBack = true;
            }

            // Descarte obvio - NO MOVER MIENTRAS EL MOVIMIENTO ESTÁ ACTIVO
            if (iMovingActive)
            {
                Debug.Log("ABORT MOVE TO POSITION FOR " + name);
                yield break;
            }

            // El combate siempre lo finaliza un actor, solo en posición de origen
            // Condición obvia: end-turn pasa por aquí y termina el turno.
            if (meInstance && tag == MoveTag.endTurn)
            {
                meInstance.SetEndTurnAttackBar();
            }
            
            // Comenzar el movimiento...
            iMovingActive = true;

            // MOVIMIENTO LOCAL ----------------------------------------------
            int frame       = 0;
            float delta     = 0f;
            Vector3 goBack  = originPosition; 
            Vector3 pToMove = newPosition;
            // Movement is skipped when origin and destination are within 0.5 units, so a near-zero
            // distance never divides into a zero-length lerp; the position is still snapped to the
            // destination below.
            float d = (goBack - pToMove).magnitude;
            if(d > 0.5f)
            {
                // The lerp factor is elapsed time over duration, e.g. time 0.5 gives step 2, so
                // after 0.25 s the actor is halfway. A time of 0 makes step infinite and the first
                // frame jumps straight to the end.
                float step = 1f / time;

                // The loop runs while delta is still within time, so the last frame can push the
                // lerp factor slightly past 1; Vector3.Lerp clamps it, and the position is set
                // exactly to the destination afterwards.
                while (delta <= time)
                {
                    delta += Time.deltaTime;
                    
                    float cstep = delta * step;
                    this.transform.position = Vector3.Lerp(goBack, pToMove, cstep);
                    frame++;

                    yield return null;
                }
				
				this.transform.position = pToMove;
            }
    		
            
            this.transform.position = pToMove;
            // ---------------------------------------------------------- END movimiento.

            // Si ha movido al origen, comprobar que la animación terminó para sacarlo de 'iMovingActive'
            // e intervenir en otras funciones como LT(SkipTurn) y demás.
            // En éste ejemplo siempre comprueba que no está Idle el actor...
            if(tag == MoveTag.endTurn)
            {
                int idleHash    = Animator.StringToHash("Idle");
                int stunHash    = Animator.StringToHash("Stun");
                float timeWait  = 0f;
                
                // After returning to origin, this polls about every 0.05 s of real time (plus one
                // frame) until the animator reaches Idle or Stun, the turn is no longer active, or
                // roughly 3 s have been counted, whichever comes first.
                while(this.meInstance != null && this.animator != null)
                {
                    // timeWait counts 0.05 per poll and ignores the extra frame, so the 3 s limit
                    // is about 60 polls and takes somewhat longer in wall time.
                    timeWait += 0.05f;

                    yield return null;
                    yield return new WaitForSecondsRealtime(0.05f);


                    // Esperar a que termine ciclo ataque - Comprobar idle u otra
                    try
                    {
                        if (IsPlayingAnimation(idleHash) || IsPlayingAnimation(stunHash))
                        {
                            break;
                            // si están en modo iddle, sales del while...
                        }

                        // If the turn has already moved on and no counter-attack is running, the
                        // coroutine leaves early. onEndTurn is called only when the turn manager
                        // still reports this instance as active.
                        if (!this.meInstance.IsTurnActive() && !this.meInstance.isCounterAttacking)
                        {
                            Debug.LogFormat("Skip EndAttack. This={0} Turn={1}", this.meInstance.name, meInstance.getTurnManager().getActiveInstance().name);
                            this.iMovingActive = false;

                            // arreglo emergencia
                            if (this.meInstance != null && this.meInstance.getTurnManager().getActiveInstance() == meInstance)
                            {
                                Debug.LogWarning("FORCE END-TURN");
                                this.meInstance.onEndTurn(); // desactiva el cambio de turno
                            }
                            // Desactivar de batalla es obvio
                            yield break;
                        }

                        // BUG REINO UNIDO
                        if (timeWait > 3f)
                        {
                            Debug.LogWarning("EXIT WAITING IDLE STATUS..." + ((object)this.name).ToString());
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning("EXCEPTION MOVE TO ORIGIN:" + ((object)ex).ToString());
                        this.iMovingActive = false;

                        // arreglo emergencia
                        if (this.meInstance != null && this.meInstance.getTurnManager().getActiveInstance() == meInstance)
                        {
                            Debug.LogWarning("FORCE END-TURN(EXCEPTION)");
                            this.meInstance.onEndTurn(); // desactiva el cambio de turno
                        }

                        break;
                    }
                }

                // On the normal path the turn always ends here once waiting finishes, whether Idle
                // was reached or the 3 s limit expired.
                if(meInstance)
                {
                    meInstance.onEndTurn();
                }
            }

            // This is the single normal exit that clears the movement state; the early yield
            // breaks above leave activeMoveCR as it was.
            iMovingActive       = false; // tengo un único punto de salida, por eso lo dejo tan abajo...
            this.activeMoveCR   = null;
            yield return null;

            yield break;
        }

        //*********************** ANIMACIONES *************************************************
        //*************************************************************************************

        // PROCESOS ---------------------------------------------------
        // Se supone, los actores nunca se mueven del centro, pero en futuros niveles pueden haber actores en diferentes
        // posiciones. Lo pongo aquí por si acaso...
        public IEnumerator iProcessSpawnFX()
        {
            if(rendererList == null)
            {
                yield break;
            }

            Tint = Color.white;
            SetShaderGroup(1);
            SetMaterialsColor(Color.clear);
            // Waiting one frame after switching to the alpha shader with clear colour keeps the
            // actor hidden for a full frame before it fades in.
            yield return new WaitForEndOfFrame();

            float t = 0;
            while (t <= 1f)
            {
                Color useTint = Color.LerpUnclamped(Color.clear, Tint, t);
                SetMaterialsColor(useTint);
                // The fade advances 0.1 per frame regardless of frame time, so the fade-in takes
                // about 11 frames.
                t += 0.05f * 2f;
                yield return null;
            }

            // The normal shader comes back only after the fade ends; Tint becomes DefaultTintColor
            // here, replacing the white used for the fade.
            SetShaderGroup(0);
            Tint = DefaultTintColor;
            // cTint is set to a value far from the default tint, so Update keeps lerping toward
            // Tint and eases from an over-bright colour down to it.
            cTint = new Color(2, 2, 2, 2);
            SetMaterialsColor(cTint);
            yield break;
        }

        /// <summary>
        /// Eliminar fxs con destroyOnDead
        /// </summary>
       public void RemoveDeadFXs()
       { 
           if (shadow != null)
           {
               shadow.doDissapear();
           }

           FXNode[] childs = GetComponentsInChildren<FXNode>();
           foreach(var c in childs)
           {
               if(c.config.destroyOnDead)
               {
                   c.gameObject.SetActive(false);
               }
           }
       }

       /// <summary>
	   /// Desaparecer gradualmente.
	   /// </summary>
       public IEnumerator iProcessDeadFX()
        {
            if(rendererList == null)
            {
                // Antes de mostrar al siguiente
                if(meInstance)
                {
                    meInstance.actorDestroyCallback(1f);
                }

                yield break;
            }

            // Ocultar dependencias
            RemoveDeadFXs();


            // Below 0.01 the body stays on the field, and actorDestroyCallback is never called on
            // this path.
            if(dissapearTime < 0.01f)
            {
                // No desaparece
               yield break;
            } 

           // Esperar unos segundos antes de morir, no demasiados, 
           // ya que el jugador se va de la parada
           float t = 0f;
           // The wait is counted in half-second steps, so e.g. 5 gives ten waits; a value that is
           // not a multiple of 0.5 is rounded up to the next half second.
           while(t < dissapearTime)
           {
                t += 0.50f;
                yield return new WaitForSeconds(0.5f);
           }

            // Espera suplementaria a terminar la farola...
            yield return new WaitForSeconds(0.50f);

            // SFX - desaparición
            App.PlaySound(AudioCommon.sfx_shw_gp_enemy_dissolve, 0f, false);


            // Inicio lerp
            Tint = Color.white;
            SetShaderGroup(1);
            SetMaterialsColor(Tint);
            t = 0;
            while (t <= 1f)
            {
                // At 1.25 per second the fade-out lasts about 0.8 s of game time, depending on
                // frame rate.
                t += 1.25f * Time.deltaTime;
                Color useTint = Color.LerpUnclamped(Tint, Color.clear, t);
                SetMaterialsColor(useTint);
                yield return null;
            }

            SetMaterialsColor(Color.clear);
            cTint = Color.clear;
            Tint = Color.clear;


            // tiempo extra para el EXP
            if(delayDestroy > 0)
            {
                yield return new WaitForSeconds(delayDestroy);
            }

            
            // Avisar a quien debe procesar el EXP
            if(meInstance)
            {
                // This callback comes after the fade and any delayDestroy, so the next step waits
                // until the body has fully vanished.
                meInstance.actorDestroyCallback(1f);
            }
       }

        public void ApplySustanceGFX(string heroClassKey, int evolveLevel)
        {
            foreach(var r in basicRendererList)
            {
                // Level 0 shows only the basic renderers; any positive level shows only the
                // evolved ones.
                r.gameObject.SetActive(evolveLevel == 0);
            }
            
            foreach(var r in evolvedRendererList)
            {
                r.gameObject.SetActive(evolveLevel > 0);
            }

            Core.Class.Heroes.HeroDefinition hd = App.getHeroList()[heroClassKey];
            if(hd == null)
            {
                return;
            }

            Dictionary<string, Texture2D> dcacheTextures = new Dictionary<string, Texture2D>();
            foreach(var r in this.rendererList) 
            {
               // Using r.material creates an instance, which is why "(Instance)" is stripped from
               // the name before the texture lookup.
               string matName = r.material.name; // ej: Material (Instance) M_Thor_Eye
               if (r.enabled)
               {   
                   string textureValue = matName.Replace("(Instance)", string.Empty).Trim();
                   // Only materials whose cleaned name starts with "M" get a texture swap; the
                   // rest keep theirs.
                   if(textureValue.StartsWith("M"))
                   {
                       if(this.addEvoTagToTextures && evolveLevel > 0)
                       {
                           textureValue += "_e";
                       }

                       // Renderers sharing a material name load the texture only once per call.
                       if (!dcacheTextures.ContainsKey(textureValue))
                       {
                           dcacheTextures[textureValue] = hd.getTexture(textureValue);
                       }
                       r.material.mainTexture =  dcacheTextures[textureValue]; 
                   }  
               }
            }
        }

        public void PreloadSustanceGFX(string heroClassKey, int evolveLevel)
        {
            Core.Class.Heroes.HeroDefinition hd = App.getHeroList()[heroClassKey];
            if(hd == null)
            {
                return;
            }

            Dictionary<string, Texture2D> dcacheTextures = new Dictionary<string, Texture2D>();
            foreach (var r in this.rendererList)
            {
                // sharedMaterial is read so that preloading does not create material instances.
                string matName = r.sharedMaterial.name; // ej: Material (Instance) M_Thor_Eye
                string textureValue = matName.Replace("(Instance)", string.Empty).Trim();
                if(textureValue.StartsWith("M"))
                {
                    if(this.addEvoTagToTextures && evolveLevel > 0)
                    {
                        textureValue += "_e";
                    }

                    if (!dcacheTextures.ContainsKey(textureValue))
                    {
                        // The result is discarded, and the cache dictionary is never filled, so a
                        // repeated name calls getTexture again.
                        hd.getTexture(textureValue);
                    }
                }   
            }
        }
    }


}
