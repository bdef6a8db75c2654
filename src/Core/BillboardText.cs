/*
 * Keeps a world-space TextMeshPro label facing the main camera, scales it with distance, and hides
 * it when far, when a menu is open, or when something blocks the view.
 */
using UnityEngine; using TMPro;
namespace MurderMystery.Core { public class BillboardText:MonoBehaviour { Camera _c; TMP_Text _text;
 void LateUpdate(){ if(!_c)_c=Camera.main; if(!_c)return;
  transform.rotation=Quaternion.LookRotation(transform.position-_c.transform.position);
  if((object)_text==null) _text=GetComponent<TMP_Text>(); if(_text==null) return;
  float distance=Vector3.Distance(transform.position,_c.transform.position);
  transform.localScale=Vector3.one*Mathf.Min(0.68f,distance/9f);
  // Alpha is 1 within 5 units and 0 from 9; at 7 units it is 0.5.
  float alpha=1-Mathf.InverseLerp(5,9,distance);
  // Reading a screen is meaningful; world titles must never occupy menu space.
  if(MurderMystery.UI.CaseFlowUI.IsModalOpen||MurderMystery.NPC.NPCDialogueUI.IsOpen||MurderMystery.UI.InventoryUI.IsOpen)alpha=0;
  if(alpha>0){
    Vector3 to=transform.position-Vector3.up*0.75f-_c.transform.position;
    RaycastHit[] blockers=Physics.RaycastAll(_c.transform.position,to.normalized,to.magnitude,~4,QueryTriggerInteraction.Ignore);
    foreach(RaycastHit h in blockers){
      // Hits on the parent's own hierarchy don't hide the label.
      if(transform.parent==null||!h.transform.IsChildOf(transform.parent)){alpha=0;break;}
    }
  }
  _text.alpha=alpha; } } }
