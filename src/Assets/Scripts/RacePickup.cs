/*
 * Three race components share one RaceGame reference. A pickup hands itself to the game when the
 * game's car touches it. A camera effect widens field of view with speed and can jitter the active
 * camera. A turn gate times the car's steering after the car enters it and reports a wrong turn.
 */
using UnityEngine;

namespace KrutoiPovorot
{
    public class RacePickup : MonoBehaviour
    {
        public RaceGame game; [Min(1)] public int value = 1; public string variant = "Small";
        public bool Collected { get; set; }
        private Vector3 initialPosition;
        private void Awake() { initialPosition = transform.position; }
        public void ResetPickup() { Collected = false; gameObject.SetActive(true); }
        /// <summary>
        /// Only the game's own car counts; a collider on a child object of that car still matches
        /// through GetComponentInParent.
        /// </summary>
        private void OnTriggerEnter(Collider other) { if (game && other.GetComponentInParent<AutoDriveCar>() == game.car) game.Collect(this); }
    }
    public class RaceSpeedFeedback : MonoBehaviour
    {
        public RaceGame game; public bool widenFov = true; [Range(0,20)] public float extraFov=5; public bool subtleShake; [Range(0f,.02f)] public float shakeAmount=.001f;
        private float[] baseFov; private Vector3[] basePositions;
        /// <summary>
        /// Records each camera's starting field of view and local position, so later frames offset
        /// from these values rather than adding up; empty camera slots are skipped.
        /// </summary>
        private void Start(){ if(!game)game=GetComponent<RaceGame>(); if(!game){enabled=false;return;} baseFov=new float[game.cameras.Length]; basePositions=new Vector3[game.cameras.Length]; for(int i=0;i<baseFov.Length;i++)if(game.cameras[i]){baseFov[i]=game.cameras[i].fieldOfView;basePositions[i]=game.cameras[i].transform.localPosition;}}
        /// <summary>
        /// t is speed over raceSpeed, clamped to 0..1; for example 15 of 30 gives 0.5, so an
        /// extraFov of 5 adds 2.5 degrees. Outside Racing, t is 0 and the field of view eases back.
        /// </summary>
        private void LateUpdate(){ if(baseFov==null)return; float t=game.State==RaceState.Racing?Mathf.Clamp01(game.car.CurrentSpeed/Mathf.Max(.1f,game.raceSpeed)):0; for(int i=0;i<baseFov.Length;i++){var c=game.cameras[i]; if(!c)continue; c.fieldOfView=Mathf.Lerp(c.fieldOfView,baseFov[i]+(widenFov?extraFov*t:0),Time.deltaTime*4); c.transform.localPosition=basePositions[i]+(subtleShake&&i==game.CameraIndex?Random.insideUnitSphere*shakeAmount*t:Vector3.zero);} }
    }
    public class RaceTurnGate : MonoBehaviour
    {
        public RaceGame game; public bool turnLeft; public float window=.8f; public float steeringThreshold=.2f; private bool evaluating; private float elapsed; private float correct; private int usedAttempt=-1;
        /// <summary>
        /// Storing the attempt number means each gate judges a turn only once per attempt.
        /// </summary>
        private void OnTriggerEnter(Collider other){ if(!game||!game.checkTurnWindows||game.State!=RaceState.Racing||usedAttempt==game.Attempt||other.GetComponentInParent<AutoDriveCar>()!=game.car)return; usedAttempt=game.Attempt; evaluating=true; elapsed=correct=0; }
        /// <summary>
        /// Leaving the ground cancels the check without an error. Otherwise correct steering must
        /// last at least half the elapsed time; with a window of 0.8 that is about 0.4 seconds.
        /// </summary>
        private void Update(){ if(!evaluating||!game)return; if(usedAttempt!=game.Attempt||game.State==RaceState.Countdown||game.State==RaceState.Finished){evaluating=false;return;} if(game.State!=RaceState.Racing)return; if(!game.car.IsGrounded){evaluating=false;return;} elapsed+=Time.deltaTime; float s=game.car.Steering; if(turnLeft?s<-steeringThreshold:s>steeringThreshold)correct+=Time.deltaTime; if(elapsed<window)return; evaluating=false; if(correct<elapsed*.5f)game.RegisterError("Неверное руление в повороте"); }
    }
}
