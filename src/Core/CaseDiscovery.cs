/*
 * Reads evidence-prop definitions once from a JSON text asset. Each CaseDiscovery component then
 * ties a definition to an interactable and its prop. Inspecting opens the field-discovery UI,
 * which calls Recover; Recover posts to the session API and adds the evidence to the inventory
 * only after the server confirms it. The prop and its interaction stay visible only while the
 * discovery is available and not yet recovered. Availability may wait on a story event, and
 * recovery is also marked when matching evidence arrives in the inventory from anywhere else.
 * Configure must run before the other members, since they read Definition.
 */
using System;using System.Threading.Tasks;using UnityEngine;using UnityEngine.Networking;
using MurderMystery.Mystery;using MurderMystery.NPC;using MurderMystery.UI;

namespace MurderMystery.Core
{
    /// <summary>
    /// Field names match the JSON keys because JsonUtility maps JSON keys to fields by name.
    /// </summary>
    [Serializable] public sealed class CaseDiscoveryDefinition
    {
        public string key;public string environment;public string label;public string location;public string after_event;
        public string socket;public string appearance;public float[] position;public float yaw;
    }
    public static class CaseDiscoveryCatalog
    {
        static CaseDiscoveryDefinition[] _all;
        /// <summary>
        /// The first read loads and caches the result, including an empty array when the asset is
        /// absent, so later reads never reload.
        /// </summary>
        public static CaseDiscoveryDefinition[] All=>_all??(_all=Load());
        static CaseDiscoveryDefinition[] Load()
        {
            var text=Resources.Load<TextAsset>("Investigation/case_discoveries");
            if(text==null)return Array.Empty<CaseDiscoveryDefinition>();
            // JsonUtility cannot parse a top-level array, so the list is read through the
            // wrapper's "discoveries" field.
            return JsonUtility.FromJson<Export>(text.text).discoveries;
        }
        [Serializable] sealed class Export{public CaseDiscoveryDefinition[] discoveries;}
    }

    /// <summary>Server-owned evidence prop. The client prompts and presents;
    /// the API persists and reveals the one authoritative record.</summary>
    public sealed class CaseDiscovery:MonoBehaviour
    {
        public CaseDiscoveryDefinition Definition{get;private set;}
        public string EvidenceKey=>Definition.key;
        public bool Available{get;private set;}
        public bool Recovered{get;private set;}
        public bool Busy{get;private set;}
        EnvironmentContentSocket _socket;EnvironmentInteractable _interaction;GameObject _prop;
        public void Configure(CaseDiscoveryDefinition definition,EnvironmentInteractable interaction,GameObject prop,
            EnvironmentContentSocket socket=null)
        {
            Definition=definition;_socket=socket;
            // An empty or whitespace after_event makes the discovery available at once; otherwise
            // it waits for ApplyStoryEvent with that exact key.
            Available=string.IsNullOrWhiteSpace(definition.after_event);_interaction=interaction;_prop=prop;
            interaction.Activated+=Inspect;EvidenceInventory.OnAdded+=OnEvidence;
            // Replays evidence already held, so a discovery recovered earlier starts hidden.
            foreach(var entry in EvidenceInventory.Entries)OnEvidence(entry);
            UpdateAppearance();
        }
        public void ApplyStoryEvent(string key)
        {
            if(key!=Definition.after_event)return;
            Available=true;UpdateAppearance();
        }
        void Inspect(EnvironmentInteractable _)
        {
            FindFirstObjectByType<CaseFlowUI>()?.ShowFieldDiscovery(this);
        }

        /// <summary>Commits recovery through the API. Returns null on success or
        /// a player-facing failure reason; evidence is never added locally first.</summary>
        public async Task<string> Recover()
        {
            // Guards run in this order. Busy comes first, so a second tap during a request sends
            // no second POST, and an already recovered discovery reports success as null.
            if(Busy)return "The discovery is being recorded…";
            if(Recovered)return null;
            if(!Available)return "There is nothing to collect here yet.";
            if(_socket!=null&&!_socket.IsAccessible)return "Open the compartment first.";
            var gm=GameManager.Instance;if(gm==null||string.IsNullOrWhiteSpace(gm.SessionId))
                return "Reconnect to your investigation, then inspect the object again.";
            // The ids are captured so the reply can be checked against a session or player change
            // during the await.
            Busy=true;var sessionId=gm.SessionId;var playerId=gm.PlayerId;
            try
            {
                var body=JsonUtility.ToJson(new DiscoveryRequest{player_id=playerId});
                // Both path parts are URL-escaped, giving base +
                // "/sessions/{session}/discoveries/{key}".
                var request=new UnityWebRequest(gm.ApiBaseUrl+"/sessions/"+UnityWebRequest.EscapeURL(sessionId)+
                    "/discoveries/"+UnityWebRequest.EscapeURL(EvidenceKey),"POST");
                request.uploadHandler=new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body));
                request.downloadHandler=new DownloadHandlerBuffer();request.timeout=12;
                using(request){
                    request.SetRequestHeader("Content-Type","application/json");
                    var operation=PlaytestConnection.Send(request);
                    while(!operation.isDone)await Task.Yield();
                    // this==null uses Unity's equality to catch a component destroyed during the
                    // request.
                    if(this==null||gm==null||gm.SessionId!=sessionId||gm.PlayerId!=playerId)
                        return "The investigation has changed.";
                    if(request.result!=UnityWebRequest.Result.Success)
                        return "Couldn't save the discovery. Inspect the object again to retry.";
                    var wire=JsonUtility.FromJson<DiscoveryResponse>(request.downloadHandler.text);
                    // The reply must name this discovery's key; otherwise nothing is added.
                    if(wire?.evidence==null||wire.evidence.key!=EvidenceKey)
                        return "The discovery could not be confirmed. Inspect the object again.";
                    var entry=wire.evidence;
                    EvidenceInventory.Add(new EvidenceEntry{Key=entry.key,Name=entry.name,
                        Description=entry.description,Source=entry.source});
                    Recovered=true;UpdateAppearance();return null;
                }
            }catch(Exception error){
                // Any thrown error is logged and turned into a retry message.
                Debug.LogWarning("[CaseDiscovery] "+error.Message);
                return "The connection was interrupted. Inspect the object again to retry.";
            }finally{
                // Clears Busy on every return path, so the player can retry.
                Busy=false;
            }
        }
        void OnEvidence(EvidenceEntry entry)
        {
            // Ignores entries for other evidence keys.
            if(entry.Key!=EvidenceKey)return;
            Recovered=true;
            UpdateAppearance();
        }
        void UpdateAppearance()
        {
            bool visible=Available&&!Recovered;
            if(_prop!=null)_prop.SetActive(visible);
            if(_interaction!=null)_interaction.enabled=visible;
        }
        void OnDestroy()
        {
            // Unsubscribes from the static inventory event so a destroyed discovery is no longer
            // called.
            if(_interaction!=null)_interaction.Activated-=Inspect;
            EvidenceInventory.OnAdded-=OnEvidence;
        }

        [Serializable] sealed class DiscoveryRequest{public string player_id;}
        [Serializable] sealed class DiscoveryResponse{public EvidencePayload evidence;}
    }
}
