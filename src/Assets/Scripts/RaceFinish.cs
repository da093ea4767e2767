using UnityEngine;
namespace KrutoiPovorot { public class RaceFinish:MonoBehaviour{public RaceGame game;void OnTriggerEnter(Collider other){if(game && other.GetComponentInParent<AutoDriveCar>()==game.car)game.Finish();}} }
