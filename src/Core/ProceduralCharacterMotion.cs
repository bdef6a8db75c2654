/*
 * Animates a character's visual through its Animator's Speed parameter or, lacking a controller,
 * by swinging arm and leg transforms procedurally. Configure must run first: it records rest poses
 * and the start position, and LateUpdate does nothing until a visual is set. Speed comes from this
 * transform's horizontal movement between frames.
 */
using UnityEngine;

namespace MurderMystery.Core { public class ProceduralCharacterMotion : MonoBehaviour {
 Transform _visual,_leftArm,_rightArm,_leftLeg,_rightLeg; Vector3 _visualHome; Quaternion _leftArmHome,_rightArmHome,_leftLegHome,_rightLegHome; Vector3 _lastPosition; bool _followMovement; float _walkReferenceSpeed=4f,_moveAmount,_stride,_phase;

 public void SetWalkReferenceSpeed(float speed){_walkReferenceSpeed=Mathf.Max(0.1f,speed);}
 /// <summary>
 /// visual must not be null; missing limbs get identity rest rotations and are skipped later. style
 /// only offsets the idle phase, e.g. style 2 gives 1.46 radians, so different styles sway out of
 /// step.
 /// </summary>
 public void Configure(Transform visual,Transform leftArm,Transform rightArm,Transform leftLeg,Transform rightLeg,bool followMovement,int style){
  _visual=visual;_leftArm=leftArm;_rightArm=rightArm;_leftLeg=leftLeg;_rightLeg=rightLeg;_followMovement=followMovement;
  _visualHome=visual.localPosition;_leftArmHome=leftArm!=null?leftArm.localRotation:Quaternion.identity;_rightArmHome=rightArm!=null?rightArm.localRotation:Quaternion.identity;
  _leftLegHome=leftLeg!=null?leftLeg.localRotation:Quaternion.identity;_rightLegHome=rightLeg!=null?rightLeg.localRotation:Quaternion.identity;
  _lastPosition=transform.position;_phase=Mathf.Abs(style*0.73f)%6.2831855f;
  Animator animator=visual.GetComponentInChildren<Animator>(true);
  // An Animator with no controller counts as absent, so the procedural path runs.
  _animator=animator!=null&&animator.runtimeAnimatorController!=null?animator:null;
 }

 private static readonly int SpeedParameter=Animator.StringToHash("Speed");
 private Animator _animator;

 void LateUpdate(){
  if(!_visual)return;
  if(_animator!=null){UpdateAnimator();return;}
  if(_followMovement){UpdateWalkCycle();}else UpdateIdleCycle();
 }

 void UpdateAnimator(){
  Vector3 delta=transform.position-_lastPosition;_lastPosition=transform.position;delta.y=0;
  // When not following movement the Animator gets speed 0; the deltaTime floor avoids dividing by
  // zero.
  float speed=_followMovement?delta.magnitude/Mathf.Max(Time.deltaTime,0.0001f):0f;
  // Speeds up to 0.05 map to 0 and the reference speed maps to 1, e.g. 2 of 4 gives about 0.49.
  float normalized=Mathf.InverseLerp(0.05f,_walkReferenceSpeed,speed);
  _animator.SetFloat(SpeedParameter,normalized,0.12f,Time.deltaTime);
 }

 void UpdateWalkCycle(){
  Vector3 delta=transform.position-_lastPosition;_lastPosition=transform.position;delta.y=0;
  float speed=delta.magnitude/Mathf.Max(Time.deltaTime,0.0001f);
  float target=Mathf.InverseLerp(0.05f,_walkReferenceSpeed,speed);
  // The blend eases toward its target at 7 per second; the stride advances 6 to 11 radians per
  // second as it rises.
  _moveAmount=Mathf.MoveTowards(_moveAmount,target,Time.deltaTime*7f);_stride+=Time.deltaTime*Mathf.Lerp(6f,11f,_moveAmount);
  // Idle sway blends in only when the reference speed is below 2, and fades as walking takes over.
  float sine=Mathf.Sin(_stride),idle=_walkReferenceSpeed<2f?Mathf.Sin(Time.time*1.35f+_phase)*(1f-_moveAmount):0,sway=sine*18*_moveAmount+idle*2.5f;
  if(_leftArm)_leftArm.localRotation=_leftArmHome*Quaternion.Euler(sway,0,-3); if(_rightArm)_rightArm.localRotation=_rightArmHome*Quaternion.Euler(-sway,0,3);
  if(_leftLeg)_leftLeg.localRotation=_leftLegHome*Quaternion.Euler(-sway,0,0); if(_rightLeg)_rightLeg.localRotation=_rightLegHome*Quaternion.Euler(sway,0,0);
  float bounce=Mathf.Abs(sine)*0.02f*_moveAmount+idle*0.008f; _visual.localPosition=_visualHome+Vector3.up*bounce;
  _visual.localRotation=Quaternion.Euler(0,0,Mathf.Sin(_stride*2)*1.5f*_moveAmount+idle*0.7f);
 }

 void UpdateIdleCycle(){
  float sway=Mathf.Sin(Time.time*1.35f+_phase),degrees=sway*2.5f;
  if(_leftArm)_leftArm.localRotation=_leftArmHome*Quaternion.Euler(degrees,0,-3);
  if(_rightArm)_rightArm.localRotation=_rightArmHome*Quaternion.Euler(-degrees,0,3);
  if(_leftLeg)_leftLeg.localRotation=_leftLegHome; if(_rightLeg)_rightLeg.localRotation=_rightLegHome;
  _visual.localPosition=_visualHome+Vector3.up*(sway*0.008f); _visual.localRotation=Quaternion.Euler(0,0,sway*0.7f);
 }
}}
