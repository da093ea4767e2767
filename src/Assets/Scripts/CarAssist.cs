/*
 * Watches the car during a race and offers a backward push when it gets stuck. Each frame it
 * measures how far the car moved across the ground. If the car is grounded and barely moving for
 * long enough, it sets OfferVisible. Pressing the chosen key then calls the car's BeginRecovery
 * and replays the push particles. The wheel visuals spin from the race speed and turn backwards
 * while a recovery runs. When game.Attempt changes, the timers are reset, any recovery is
 * cancelled and the particles are cleared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KrutoiPovorot
{
    [DisallowMultipleComponent]
    public class CarAssist : MonoBehaviour
    {
        [Header("One backward push per confirmation")]
        public float stuckSeconds=1.4f, recoveryDistance=.55f, recoverySeconds=.45f, offerCooldown=4f;
        public string preferredKey="R";
        [Header("Wheel visuals (local axis; change for your model if needed)")]
        public Transform[] wheels;
        public Vector3 spinAxis=Vector3.right;
        public float wheelRadius=.12f, spinDirection=1f;
        [Header("Optional explicit particle systems; otherwise find партикл children")]
        public ParticleSystem[] pushParticles;
        public RaceGame game;

        AutoDriveCar car; Quaternion[] wheelBase; Vector3 samplePosition;
        /// <summary>
        /// attempt starts at -1, so the first Update resets state unless game.Attempt is also -1.
        /// </summary>
        float stillTime,cooldownUntil,angle; int attempt=-1;
        public bool OfferVisible{get;private set;}
        public string RecoveryKey{get;private set;}="R";

        void Start(){car=GetComponent<AutoDriveCar>();if(!game)game=FindFirstObjectByType<RaceGame>();
            if(wheels==null||wheels.Length==0){var list=new List<Transform>();foreach(var t in GetComponentsInChildren<Transform>(true)) if(t.name=="wheel-back-left"||t.name=="wheel-back-right"||t.name=="wheel-front-left"||t.name=="wheel-front-right")list.Add(t);wheels=list.ToArray();}
            // Rest rotations are cached so each frame sets the spin from the model's own
            // orientation instead of adding to the last frame.
            wheelBase=new Quaternion[wheels.Length];for(int i=0;i<wheels.Length;i++)if(wheels[i])wheelBase[i]=wheels[i].localRotation;
            // A particle system is kept if it, or any parent below this object, has either name
            // fragment in its name, ignoring case.
            if(pushParticles==null||pushParticles.Length==0){var list=new List<ParticleSystem>();foreach(var fx in GetComponentsInChildren<ParticleSystem>(true)){var t=fx.transform;while(t && t!=transform){if(t.name.IndexOf("партик",System.StringComparison.OrdinalIgnoreCase)>=0||t.name.IndexOf("particle",System.StringComparison.OrdinalIgnoreCase)>=0){list.Add(fx);break;}t=t.parent;}}pushParticles=list.ToArray();}
            foreach(var fx in pushParticles)if(fx){var m=fx.main;m.playOnAwake=false;m.loop=false;fx.Stop(false,ParticleSystemStopBehavior.StopEmittingAndClear);}samplePosition=transform.position;}
        void Update(){
            if(!game || !car) return; RecoveryKey=ChooseKey();
            if(attempt!=game.Attempt){attempt=game.Attempt;stillTime=0;cooldownUntil=0;OfferVisible=false;car.CancelRecovery();foreach(var fx in pushParticles)if(fx)fx.Stop(false,ParticleSystemStopBehavior.StopEmittingAndClear);}
            // The sample is refreshed before the state check, so movement made outside Racing
            // never counts on the first racing frame.
            Vector3 moved=transform.position-samplePosition;moved.y=0;samplePosition=transform.position;
            if(game.State!=RaceState.Racing){stillTime=0;OfferVisible=false;return;}
            // The spin rate is speed divided by radius, in radians per second; for example, speed
            // 3 and radius .12 give 25 rad/s, about 1432° per second.
            float dir=car.RecoveryActive?-1:1;angle=Mathf.Repeat(angle+dir*spinDirection*game.raceSpeed/Mathf.Max(.01f,wheelRadius)*Mathf.Rad2Deg*Time.deltaTime,360);
            for(int i=0;i<wheels.Length;i++)if(wheels[i])wheels[i].localRotation=wheelBase[i]*Quaternion.AngleAxis(angle,spinAxis.sqrMagnitude>.001f?spinAxis.normalized:Vector3.right);
            if(car.RecoveryActive||!car.IsGrounded||Time.time<cooldownUntil){stillTime=0;OfferVisible=false;return;}
            float frameSpeed=moved.magnitude/Mathf.Max(.0001f,Time.deltaTime);
            // The car counts as still below 6% of raceSpeed, with a floor of .03; speed 5 gives .3
            // units per second.
            if(frameSpeed<Mathf.Max(.03f,game.raceSpeed*.06f))stillTime+=Time.deltaTime;else {stillTime=0;OfferVisible=false;}
            if(stillTime>=Mathf.Max(.3f,stuckSeconds))OfferVisible=true;
            if(OfferVisible && !game.CapturingBinding && RaceControls.Pressed(RecoveryKey))ConfirmPush();
        }
        /// <summary>
        /// The first valid key not bound to left, right or pause is used, or "R" if none is free.
        /// </summary>
        string ChooseKey(){foreach(var key in new[]{preferredKey,"R","E","Q","F","G","T","Y"})if(RaceControls.Valid(key)&&key!=game.save.leftKey&&key!=game.save.rightKey&&key!=game.save.pauseKey)return key;return "R";}
        public void ConfirmPush(){
            if(!OfferVisible||!game||game.State!=RaceState.Racing||!car)return;
            // The cooldown starts before BeginRecovery, so a blocked push also delays the next
            // offer by at least 1 second.
            OfferVisible=false;stillTime=0;cooldownUntil=Time.time+Mathf.Max(1,offerCooldown);
            if(!car.BeginRecovery(recoveryDistance,recoverySeconds)){Debug.Log("Backward push blocked: no safe road space behind the car.",this);return;}
            // Inactive parents up to this object are switched on, since a particle system under an
            // inactive parent will not play.
            foreach(var fx in pushParticles)if(fx){for(Transform t=fx.transform;t && t!=transform;t=t.parent)t.gameObject.SetActive(true);fx.Stop(false,ParticleSystemStopBehavior.StopEmittingAndClear);fx.Play(false);}
        }
    }
}
