/*
 * Holds a sign at its starting rotation, turning it 180 degrees whenever the main camera is on the
 * side its starting forward points to.
 */
using UnityEngine;
namespace MurderMystery.Core {
 public sealed class ReadableSign : MonoBehaviour {
  Quaternion _front; Vector3 _normal; Camera _camera;
  void Awake(){_front=transform.rotation;_normal=transform.forward;}
  void LateUpdate(){
   if(_camera==null)_camera=Camera.main;if(_camera==null)return;
   bool faceBack=Vector3.Dot(_camera.transform.position-transform.position,_normal)>0;
   transform.rotation=faceBack?_front*Quaternion.Euler(0,180,0):_front;
  }
 }
}
