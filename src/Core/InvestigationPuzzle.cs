/*
 * Loads a catalog of investigation puzzles from a JSON resource, tracks each puzzle's arrangement
 * in InvestigationState, and drives a scene component that opens the puzzle UI, restores progress
 * from the evidence inventory and posts a solved state to the server in exchange for evidence. A
 * second pair of components models a laundry machine: LaundryMachinePuzzle enforces an interlock
 * order (power off, drain with the pump, step the drum into alignment, release the hatch) and
 * animates it in Update, while LaundryMachineMechanism poses the drum, lever, pump and jacket and
 * rebuilds the water surface mesh. Both puzzle components hook the interactable's Activated event
 * and EvidenceInventory.OnAdded in Configure and unhook them in OnDestroy, so Configure must run
 * before either one is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using MurderMystery.UI;

namespace MurderMystery.Core {
  /// <summary>
  /// Field names are snake_case because JsonUtility maps them straight to the catalog's JSON keys;
  /// kind is compared against "tiles", "sequence" and "rings" to decide which moves are allowed.
  /// </summary>
  [Serializable] public sealed class InvestigationDefinition {
    public string id; public string environment; public string socket, kind, title, location, intro;
    public string guide, evidence_key, hint, apparatus, prepare_action, examine_action, imprint;
    public float probe_target; public int[] initial_order;
    public string[] labels, pieces; public int[] initial, target; public int steps; public bool optional;
  }
  public static class InvestigationCatalog {
    static InvestigationDefinition[] _all; public static InvestigationDefinition[] All {
      // Parsed on first access and then cached, so every later caller receives the same array
      // instance.
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance","RMB140:Possible allocation from calling property / method",Justification="Parsed catalog is intentionally shared after first use.")] get => _all ??= UnityEngine.JsonUtility.FromJson<Catalog>(Resources.Load<TextAsset>("Investigation/case_puzzles").text).puzzles;
    }
    [Serializable] class Catalog { public InvestigationDefinition[] puzzles; }
  }
  public sealed class InvestigationState {
    public InvestigationDefinition Definition { get; } public int[] Values { get; private set; } public int[] Order { get; private set; } public int Selected { get; private set; } = -1;
    public bool Prepared { get; private set; }
    public bool Examined { get; private set; } public float Probe { get; private set; }
    /// <summary>
    /// Values must equal target; for "tiles" the Order must also be the identity permutation
    /// 0..n-1.
    /// </summary>
    public bool ArrangementSolved => Values.SequenceEqual(Definition.target) && (Definition.kind != "tiles" || Order.SequenceEqual(Enumerable.Range(0, Order.Length)));
    /// <summary>
    /// Solved means examined, and Examine succeeds only after Prepare and with the arrangement
    /// solved.
    /// </summary>
    public bool Solved => Examined;
    public InvestigationState(InvestigationDefinition definition) { Definition = definition; Reset(); }
    public void RestoreSolved() { Values = (int[]) Definition.target.Clone(); Order = Enumerable.Range(0, Values.Length).ToArray(); Prepared = Examined = true; Probe = Definition.probe_target; Selected = -1; }
    /// <summary>
    /// The arrays are cloned so that turns and swaps never write into the definition that other
    /// states share.
    /// </summary>
    public void Reset() { Values = (int[]) Definition.initial.Clone(); Order = (int[]) Definition.initial_order.Clone(); Prepared = Examined = false; Probe = 0; Selected = -1; }
    public bool Prepare() { if (Prepared) return false; Prepared = true; return true; }
    /// <summary>
    /// A successful Examine also clears any selection and sets Probe to the definition's probe
    /// target.
    /// </summary>
    public bool Examine() { if (!Prepared || Examined || !ArrangementSolved) return false; Examined = true; Selected = -1; Probe = Definition.probe_target; return true; }
    public void Turn(int index, int direction) {
      if (!Prepared || Examined || Definition.kind == "sequence" || index < 0 || index >= Values.Length) return;
      // C# % keeps the sign of the dividend, so steps is added back before the second modulo: with
      // steps 4, value 0 and direction -1, (-1 % 4 + 4) % 4 gives 3.
      Values[index] = ((Values[index] + direction) % Definition.steps + Definition.steps) % Definition.steps;
    }
    public void Swap(int a, int b) {
      // Tiles swap their positions in Order while the other kinds swap Values; the bounds check
      // uses Values.Length for both.
      if (!Prepared || Examined || Definition.kind == "rings" || a < 0 || b < 0 || a >= Values.Length || b >= Values.Length) return;
      int[] value = Definition.kind == "tiles" ? Order : Values;
      (value[a], value[b]) = (value[b], value[a]); Selected = -1;
    }
    /// <summary>
    /// The first tap selects, tapping the same index again deselects, and tapping a different index
    /// swaps the two and clears the selection through Swap.
    /// </summary>
    public void Select(int index) {
      if (!Prepared || Examined || Definition.kind == "rings" || index < 0 || index >= Values.Length) return;
      if (Selected < 0) Selected = index;
      else if (Selected == index) Selected = -1;
      else Swap(Selected, index);
    }
    public void ClearSelection() => Selected = -1;
  }
  public sealed class InvestigationPuzzle : MonoBehaviour {
    /// <summary>
    /// The session and player ids that the current State belongs to.
    /// </summary>
    EnvironmentInteractable _interaction; EnvironmentContentSocket _socket; string _session, _player;
    public InvestigationDefinition Definition { get; private set; }
    public InvestigationState State { get; private set; }
    public InvestigationMechanism Mechanism { get; private set; }
    public bool Busy { get; private set; } public bool Recovered { get; private set; }
    public EvidenceEntry Discovery { get; private set; }
    public void Configure(InvestigationDefinition definition, EnvironmentContentSocket socket, EnvironmentInteractable interaction) {
      Definition = definition; _socket = socket; _interaction = interaction; State = new(definition);
      // Subscriptions are made before RefreshSession so evidence already in the inventory is
      // replayed once the state exists, and the mechanism is created last so it sees the
      // configured state.
      _interaction.Activated += Inspect; EvidenceInventory.OnAdded += OnEvidence; RefreshSession(); Mechanism = InvestigationMechanism.Create(this);
    }
    public void RefreshSession() {
      GameManager gm = GameManager.Instance;
      string session = gm != null ? gm.SessionId : "", player = gm != null ? gm.PlayerId : "";
      // A change of session or player discards all progress; on the first call _session is still
      // null, so the state is always rebuilt.
      if (session != _session || player != _player) { _session = session; _player = player; State = new(Definition); Recovered = false; Discovery = default; }
      // Replays the whole inventory so evidence already held marks this puzzle recovered and
      // solved.
      foreach (EvidenceEntry entry in EvidenceInventory.Entries) OnEvidence(entry);
    }
    void Inspect(EnvironmentInteractable _) {
      // Taps are ignored while the socket is inaccessible or another modal is already open.
      if (!_socket.IsAccessible || CaseFlowUI.IsModalOpen) return;
      RefreshSession(); FindFirstObjectByType<CaseFlowUI>()?.ShowInvestigationPuzzle(this);
    }
    void OnEvidence(EvidenceEntry item) { if (item.Key == Definition.evidence_key) { Recovered = true; Discovery = item; State.RestoreSolved(); } }
    /// <summary>
    /// Field names become the JSON keys of the request body.
    /// </summary>
    [Serializable] class Submission { public int[] values, order; public bool prepared, examined; public float probe; }
    [Serializable] class Receipt { public EvidencePayload evidence; }
    /// <summary>
    /// Returns null on success or when already recovered; any other result is a message to show the
    /// player.
    /// </summary>
    public async Task<string> Recover() {
      if (Busy) return "Saving…";
      if (Recovered) return null;
      if (!State.Solved) return "Finish the reconstruction first.";
      GameManager gm = GameManager.Instance;
      if (gm == null || string.IsNullOrEmpty(gm.SessionId)) return "Not connected. Tap the slip to try again.";
      string session = gm.SessionId, player = gm.PlayerId;
      // The state was built for a different session or player, so it is rebuilt and the save is
      // refused.
      if (session != _session || player != _player) { RefreshSession(); return "The investigation has changed."; }
      // Busy rejects overlapping saves until the finally block clears it.
      Busy = true;
      try {
        string body = JsonUtility.ToJson(new Submission { values = (int[]) State.Values.Clone(), order = (int[]) State.Order.Clone(), prepared = State.Prepared, examined = State.Examined, probe = State.Probe });
        using UnityWebRequest request = new(gm.ApiBaseUrl + "/sessions/" + UnityWebRequest.EscapeURL(session) + "/puzzles/" + Definition.id, UnityWebRequest.kHttpVerbPOST) {
          uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)), downloadHandler = new DownloadHandlerBuffer(), timeout = 12 };
        request.SetRequestHeader("Content-Type", "application/json");
        UnityWebRequestAsyncOperation operation = PlaytestConnection.Send(request);
        while (!operation.isDone) await Task.Yield();
        // After the await the component may have been destroyed or the session may have changed,
        // so the response is discarded.
        if (this == null || gm == null || gm.SessionId != session || gm.PlayerId != player) return "The investigation has changed.";
        // HTTP 409 is reported as the investigation having ended; every other failure invites a
        // retry.
        if (request.result != UnityWebRequest.Result.Success) return request.responseCode == 409 ? "This investigation has ended." : "Couldn't save. Tap the slip to try again.";
        Receipt receipt = JsonUtility.FromJson<Receipt>(request.downloadHandler.text);
        // The returned evidence must carry this puzzle's key, otherwise the save counts as failed.
        if (receipt?.evidence == null || receipt.evidence.key != Definition.evidence_key) return "Couldn't save. Tap the slip to try again.";
        EvidencePayload result = receipt.evidence;
        // Recovered is not set here; only OnEvidence sets it.
        EvidenceInventory.Add(new() { Key = result.key, Name = result.name, Description = result.description, Source = result.source });
        return null;
      } catch (Exception ex) { Debug.LogWarning("[InvestigationPuzzle] " + ex.Message); return "Connection lost. Tap the slip to try again."; }
      finally { Busy = false; }
    }
    /// <summary>
    /// The inventory event is static, so it must be unhooked or it would keep calling into a
    /// destroyed component.
    /// </summary>
    void OnDestroy() { if (_interaction != null) _interaction.Activated -= Inspect; EvidenceInventory.OnAdded -= OnEvidence; }
  }
  public sealed class LaundryMachineMechanism : MonoBehaviour {
    /// <summary>
    /// _lastWater starts at -1 so the first SetWaterLevel call always builds the mesh.
    /// </summary>
    Transform _drum, _lever, _pump, _water, _jacket; Mesh _waterMesh; float _lastWater = -1;
    public float JacketLift { get; set; } public float LeverPosition { get; set; }
    public void Configure(Transform drum, Transform lever, Transform pump, Transform water, Transform jacket) {
      (_drum, _lever, _pump, _water, _jacket) = (drum, lever, pump, water, jacket);
      // A mesh of its own is assigned and later released in OnDestroy.
      _waterMesh = new() { name = "Laundry water surface" }; water.GetComponent<MeshFilter>().sharedMesh = _waterMesh; SetWaterLevel(1);
    }
    public void Refresh(LaundryMachinePuzzle puzzle) {
      // The drum shows its angle only while closed and unrecovered; otherwise it sits at zero.
      _drum.localRotation = Quaternion.Euler(0, 0, puzzle.HatchOpen || puzzle.Recovered ? 0 : puzzle.DrumAngle);
      // The lever follows whichever is further along, the puzzle's eased travel or LeverPosition,
      // and drops up to 0.22 units at full travel.
      _lever.localPosition = new(-.47f, 1 - Mathf.Max(puzzle.LeverTravel, LeverPosition) * .22f, -.83f);
      _pump.localPosition = new(.52f, .72f - puzzle.PumpPosition * .42f, -.85f);
      // At full lift the jacket rises 0.23 and comes forward 0.42, ending at y 0.215 and z -0.48.
      float lift = puzzle.Recovered ? 1 : JacketLift; _jacket.localPosition = new(0, -.015f + lift * .23f, -.06f - lift * .42f);
      _water.gameObject.SetActive(!puzzle.Recovered && !puzzle.HatchOpen && puzzle.WaterLevel > .001f); SetWaterLevel(puzzle.WaterLevel);
    }
    /// <summary>
    /// Builds the water as the part of a 0.35-radius circle in the XY plane lying below the line y,
    /// where y runs from -0.35 when empty to 0.2 when full; with remaining at 0.5, y is -0.075.
    /// </summary>
    void SetWaterLevel(float remaining) {
      if (Mathf.Abs(_lastWater - remaining) < .001f) return;
      _lastWater = remaining; float y = Mathf.Lerp(-.35f, .2f, remaining);
      List<Vector3> points = new();
      // The loop is bounded at 65 but breaks at 64, so exactly 64 rim segments are visited.
      for (int i = 0; i < 65; i++) {
        float a = i * Mathf.PI * 2 / 64, b = (i + 1) * Mathf.PI * 2 / 64;
        Vector3 start = new(Mathf.Cos(a) * .35f, Mathf.Sin(a) * .35f), end = new(Mathf.Cos(b) * .35f, Mathf.Sin(b) * .35f);
        if (i == 64) break;
        if (start.y <= y) points.Add(start);
        // When a segment crosses the waterline, the point where it meets y is interpolated and
        // added so the surface edge is flat.
        if (start.y <= y != end.y <= y) points.Add(Vector3.Lerp(start, end, (y - start.y) / (end.y - start.y)));
      }
      List<int> triangles = new();
      // The kept region is convex, so a fan from the first point covers it; fewer than three
      // points give no triangles.
      for (int i = 1; i < points.Count - 1; i++) { triangles.Add(0); triangles.Add(i + 1); triangles.Add(i); }
      // Clear comes first so old triangle indices never point past the new vertex list.
      _waterMesh.Clear(); _waterMesh.SetVertices(points); _waterMesh.SetTriangles(triangles, 0); _waterMesh.RecalculateNormals();
    }
    /// <summary>
    /// Destroy is only valid in play mode; in the editor the mesh must be removed immediately.
    /// </summary>
    void OnDestroy() { if (_waterMesh != null) { if (Application.isPlaying) Destroy(_waterMesh); else DestroyImmediate(_waterMesh); } }
  }
  public sealed class LaundryMachinePuzzle : MonoBehaviour {
    public const string EvidenceKey = "stained_jacket"; public const int PumpStrokes = 3; public const float DrumStep = 90;
    /// <summary>
    /// WaterRemaining is the logical amount and WaterLevel is its displayed value, eased toward it
    /// in Update.
    /// </summary>
    public float WaterRemaining { get; private set; } = 1; public float WaterLevel { get; private set; } = 1;
    public float DrumAngle { get; private set; } = 135; public float DrumSpeed { get; private set; } = 75;
    /// <summary>
    /// A value of -1 means no drum target or no pump stroke in progress; _hatchAmount eases from 0
    /// (closed) to 1 (open).
    /// </summary>
    float _drumTarget = -1, _drumLimit = 75, _strokeStarted = -1, _hatchAmount;
    /// <summary>
    /// Only player_id is assigned; power, water and drum are always sent with these defaults.
    /// </summary>
    [Serializable] class ReleaseRequest { public string player_id, power = "off", water = "drain", drum = "park"; }
    [Serializable] class ReleaseResponse { public EvidencePayload evidence; }
    LaundryMachineMechanism _mechanism; EnvironmentInteractable _interaction;
    Transform _hatch; GameObject _jacket; Light _lamp; Vector3 _closed; Renderer _lens; MaterialPropertyBlock _lampBlock;
    public bool Available { get; private set; } public bool Recovered { get; private set; } public bool Busy { get; private set; }
    public bool PowerOff { get; private set; } public float PumpPosition { get; private set; } public float LeverTravel { get; private set; }
    public bool HatchOpen { get; private set; }
    /// <summary>
    /// Aligned means within 9 degrees of zero in either direction.
    /// </summary>
    public bool IsAligned => Mathf.Abs(Mathf.DeltaAngle(DrumAngle, 0)) <= 9f;
    public bool CanTurn => Available && PowerOff && WaterRemaining <= .001f && !HatchOpen && !Busy && !Recovered;
    public void Configure(EnvironmentInteractable interaction, Transform hatch, GameObject jacket, Light lamp) {
      _lampBlock = new(); _mechanism = GetComponent<LaundryMachineMechanism>();
      // The closed hatch position is stored as the base for the hinge calculation in
      // UpdateAppearance.
      _interaction = interaction; _hatch = hatch; _jacket = jacket; _lamp = lamp; _closed = hatch.localPosition; _lens = transform.Find("AmberServiceLamp")?.GetComponent<Renderer>();
      interaction.Activated += Inspect; EvidenceInventory.OnAdded += OnEvidence;
      // The inventory is replayed so a jacket already held shows the machine as recovered.
      foreach (EvidenceEntry entry in EvidenceInventory.Entries) OnEvidence(entry); UpdateAppearance();
    }
    public bool IsSafe => PowerOff && WaterRemaining <= .001f && DrumSpeed <= .1f && IsAligned;
    /// <summary>
    /// Only these two story events make the machine available.
    /// </summary>
    public void ApplyStoryEvent(string key) { if (key is "wanda_call_cut_off" or "wanda_found_injured") { Available = true; UpdateAppearance(); } }
    public bool PullPower() {
      if (!Available || Busy || Recovered || PowerOff) return false;
      // Update does not run outside play mode, so there the lever is moved to its end position
      // directly.
      PowerOff = true; if (!Application.isPlaying) LeverTravel = 1; return true;
    }
    public bool PumpStroke() {
      if (!Available || !PowerOff || Busy || Recovered || HatchOpen || WaterRemaining <= .001f) return false;
      // Each stroke removes a third (1, 0.667, 0.333, then about 0), and any float residue below
      // 0.001 is snapped to zero.
      WaterRemaining = Mathf.Max(0, WaterRemaining - 1f / PumpStrokes); if (WaterRemaining < .001f) WaterRemaining = 0;
      _strokeStarted = Time.time; if (!Application.isPlaying) WaterLevel = WaterRemaining;
      return true;
    }
    public bool StepDrum() {
      // A tap is allowed only once the drum has a target and is at most 135 degrees behind it:
      // from rest one tap moves the target 90 ahead, a second brings it to 180, and a third is
      // refused until the drum catches up.
      if (!CanTurn || _drumTarget < 0 || ForwardDistance(DrumAngle, _drumTarget) > 135) return false;
      // Raising the limit to 420 lets stepped turns move faster than the 75 degrees per second
      // coast.
      _drumTarget = Mathf.Repeat(_drumTarget + DrumStep, 360); _drumLimit = 420;
      return true;
    }
    public bool ReleaseHatch() { if (!Available || Busy || Recovered || !IsSafe) return false; HatchOpen = true; return true; }
    /// <summary>
    /// Hints follow the interlock order so the player is always pointed at the first unmet
    /// condition.
    /// </summary>
    public string InterlockHint => !Available ? "Nothing to investigate here yet." : !PowerOff ? "Tap the power lever." : WaterRemaining > .001f ? "Tap the pump to drain the water." : !HatchOpen && !IsAligned ? "Tap the drum until its notch meets the brass mark above." : HatchOpen ? "Tap the jacket." : "Wait for the drum to stop.";
    /// <summary>
    /// Degrees of forward (increasing) travel from one angle to the other, in the range 0 to 360.
    /// </summary>
    static float ForwardDistance(float from, float to) => Mathf.Repeat(to - from, 360);
    /// <summary>
    /// Chooses the first multiple of 90 at least 45 degrees ahead: from 135 it gives 180, from 136
    /// it gives 270. A result of 0 becomes 90, so the drum never comes to rest aligned without the
    /// player stepping it.
    /// </summary>
    float RestingDetent() { float detent = Mathf.Repeat(Mathf.Ceil((DrumAngle + DrumStep / 2) / DrumStep) * DrumStep, 360); return detent < 1 ? DrumStep : detent; }
    void Update() {
      if (!Available || Recovered) return; float delta = Time.deltaTime;
      LeverTravel = Mathf.MoveTowards(LeverTravel, PowerOff ? 1 : 0, delta * 6); WaterLevel = Mathf.MoveTowards(WaterLevel, WaterRemaining, delta * 1.4f);
      // Each pump stroke plays as a half sine over 0.38 seconds and then returns to zero.
      if (_strokeStarted >= 0) { float a = (Time.time - _strokeStarted) / .38f; PumpPosition = a < 1 ? Mathf.Sin(a * Mathf.PI) : 0; if (a >= 1) _strokeStarted = -1; }
      if (!HatchOpen) {
        // While powered, the drum spins at a constant 75 degrees per second.
        if (!PowerOff) { DrumSpeed = 75; DrumAngle = Mathf.Repeat(DrumAngle + DrumSpeed * delta, 360); }
        else {
          // The first powered-off frame picks a resting detent to coast to at up to 75 degrees per
          // second.
          if (_drumTarget < 0) { _drumTarget = RestingDetent(); _drumLimit = 75; }
          // Travel just under 360 means the drum is already a hair past its target, so it counts
          // as arrived.
          float travel = ForwardDistance(DrumAngle, _drumTarget); if (travel > 359.5f) travel = 0;
          // Speed is six times the remaining travel, at least 40 and at most the limit: 30 degrees
          // left gives 180, which is capped to 75 while coasting.
          DrumSpeed = Mathf.Min(_drumLimit, Mathf.Max(40, travel * 6)); float step = DrumSpeed * delta;
          // The drum snaps onto the target once the next step would reach or pass it, which also
          // sets DrumSpeed to zero so IsSafe can hold.
          if (travel < .5f || step >= travel) { DrumAngle = _drumTarget; DrumSpeed = 0; } else DrumAngle = Mathf.Repeat(DrumAngle + step, 360);
        }
      }
      // The hatch takes about 0.56 seconds to swing fully open or closed.
      _hatchAmount = Mathf.MoveTowards(_hatchAmount, HatchOpen ? 1 : 0, delta * 1.8f); UpdateAppearance();
    }
    void Inspect(EnvironmentInteractable _) => FindFirstObjectByType<CaseFlowUI>()?.ShowLaundryPuzzle(this);

    public async Task<string> Recover() {
      if (Busy) return "Saving…";
      if (Recovered) return null;
      if (!Available) return "There is no reason to disturb this machine yet.";
      // Until the hatch is open and the machine is safe, the current hint is returned instead of
      // saving.
      if (!IsSafe || !HatchOpen) return InterlockHint;
      GameManager gm = GameManager.Instance; if (gm == null || string.IsNullOrWhiteSpace(gm.SessionId)) return "Not connected. Tap the jacket to try again.";
      // The ids are captured before sending so the response can be checked against them after the
      // await.
      Busy = true; string sessionId = gm.SessionId, playerId = gm.PlayerId;
      try {
        string body = JsonUtility.ToJson(new ReleaseRequest { player_id = gm.PlayerId });
        using UnityWebRequest request = new(gm.ApiBaseUrl + "/sessions/" + UnityWebRequest.EscapeURL(gm.SessionId) + "/puzzles/laundry", UnityWebRequest.kHttpVerbPOST) {
          uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)), downloadHandler = new DownloadHandlerBuffer(), timeout = 12 };
        request.SetRequestHeader("Content-Type", "application/json");
        UnityWebRequestAsyncOperation operation = PlaytestConnection.Send(request);
        while (!operation.isDone) await Task.Yield();
        // The response is discarded if the component was destroyed or the session or player
        // changed during the request.
        if (this == null || gm == null || gm.SessionId != sessionId || gm.PlayerId != playerId) return "The investigation has changed.";
        if (request.result != UnityWebRequest.Result.Success) return "Couldn't save. Tap the jacket to try again.";
        ReleaseResponse response = JsonUtility.FromJson<ReleaseResponse>(request.downloadHandler.text);
        if (response?.evidence == null || response.evidence.key != EvidenceKey) return "Couldn't save. Tap the jacket to try again.";
        EvidencePayload result = response.evidence;
        EvidenceInventory.Add(new() { Key = result.key, Name = result.name, Description = result.description, Source = result.source });
        // Unlike InvestigationPuzzle, this sets Recovered directly on success.
        Recovered = true; UpdateAppearance(); return null;
      } catch (Exception ex) { Debug.LogWarning("[LaundryMachinePuzzle] " + ex.Message); return "Connection lost. Tap the jacket to try again."; }
      finally { Busy = false; }
    }
    void OnEvidence(EvidenceEntry entry) { if (entry.Key == EvidenceKey) { Recovered = true; UpdateAppearance(); } }
    void UpdateAppearance() {
      if (_hatch == null) return;
      Quaternion rotation = Quaternion.Euler(0, 105f * (Recovered ? 1 : _hatchAmount), 0);
      // The hatch pivots around a hinge 0.45 units to its left, so the offset is subtracted and
      // then re-added after rotation; at 0 degrees it stays in its closed place.
      _hatch.localRotation = rotation; _hatch.localPosition = _closed + new Vector3(-.45f, 0, 0) + rotation * new Vector3(.45f, 0, 0);
      _jacket.SetActive(Available || Recovered); _mechanism?.Refresh(this);
      // Green once the machine is safe or recovered, amber otherwise.
      _lamp.color = Recovered || IsSafe ? new(.28f, .85f, .62f) : new Color(1f, .53f, .1f);
      _lamp.intensity = Recovered ? .35f : Available ? .8f : .15f;
      // A property block tints the lens to match the lamp, with emission at 60%, without creating
      // a per-renderer material.
      if (_lens != null) { _lampBlock.SetColor("_BaseColor", _lamp.color); _lampBlock.SetColor("_EmissionColor", _lamp.color * .6f); _lens.SetPropertyBlock(_lampBlock); }
    }
    /// <summary>
    /// Both subscriptions made in Configure are released here.
    /// </summary>
    void OnDestroy() { if (_interaction != null) _interaction.Activated -= Inspect; EvidenceInventory.OnAdded -= OnEvidence; }
  }
}
