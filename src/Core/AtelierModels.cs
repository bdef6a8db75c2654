/*
 * Loads prop prefabs from Resources under "Atelier/", caches them by asset name, and places a copy
 * under the parent at a local position turned by yaw. It can also recolour one named material slot
 * without editing the shared material.
 */
using System.Collections.Generic;using UnityEngine;
namespace MurderMystery.Core
{
    /// <summary>Places prefab props loaded from Resources, optionally tinting one material slot.</summary>
    public static class AtelierModels
    {
        static readonly Dictionary<string,GameObject> Prefabs=new Dictionary<string,GameObject>();

        public static Transform Place(string asset,Transform parent,string name,Vector3 position,float yaw=0,string tintSlot=null,Color? tint=null)
        {
            // Reloads on a cache miss or when a cached prefab was destroyed; a failed load returns
            // null and is not cached, so later calls try again.
            if(!Prefabs.TryGetValue(asset,out var prefab)||prefab==null){prefab=Resources.Load<GameObject>("Atelier/"+asset);if(prefab==null)return null;Prefabs[asset]=prefab;}
            var t=Object.Instantiate<GameObject>(prefab,parent,false).transform;t.name=name;t.localPosition=position;t.localRotation=Quaternion.Euler(0,yaw,0);
            // Tints only when both tint and slot are given. Slot "Wood" matches materials named
            // "Atelier_Wood", including on inactive children. The property block targets that
            // material index only.
            if(tint!=null&&tintSlot!=null)foreach(var r in t.GetComponentsInChildren<Renderer>(true)){var m=r.sharedMaterials;for(int i=0;i<m.Length;i++)if(m[i].name=="Atelier_"+tintSlot){var b=new MaterialPropertyBlock();b.SetColor("_BaseColor",tint.Value);r.SetPropertyBlock(b,i);}}
            return t;
        }
    }
}
