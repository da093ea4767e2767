/*
 * Exposes a road object's MeshCollider and width, and when the object is selected in the editor
 * draws that collider's mesh as a wireframe placed and scaled like the object.
 */
using UnityEngine;
namespace KrutoiPovorot {
 [DisallowMultipleComponent][RequireComponent(typeof(MeshCollider))]
 public sealed class ContinuousRoadSurface:MonoBehaviour{
  public float roadWidth;
  public Collider SurfaceCollider=>GetComponent<MeshCollider>();
  void OnDrawGizmosSelected(){var mc=GetComponent<MeshCollider>();if(!mc||!mc.sharedMesh)return;Gizmos.color=new Color(.1f,1,.8f,.6f);Gizmos.DrawWireMesh(mc.sharedMesh,transform.position,transform.rotation,transform.lossyScale);}
 }
}
