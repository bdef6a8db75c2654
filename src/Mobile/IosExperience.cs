using MurderMystery.Core;
using MurderMystery.NPC;
using MurderMystery.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using MurderMystery.UI;

namespace MurderMystery.Mobile
{
    public sealed class IosExperience:MonoBehaviour{
        public static bool Enabled=>
#if UNITY_IOS
            RuntimePlatform.IPhonePlayer==Application.platform;
#else
            false;
#endif
        public static bool Suspended{get;private set;}
        public static bool WantsPortrait=>NPCDialogueUI.IsOpen||InventoryUI.IsOpen||CaseFlowUI.IsPortraitModal;
        public static ScreenOrientation DesiredOrientation=>WantsPortrait?ScreenOrientation.Portrait:ScreenOrientation.LandscapeLeft;
        ScreenOrientation _applied;
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]static void ResetState(){Suspended=false;}
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]static void Install(){
            if(!Enabled)return;var g=new GameObject("Mobile Experience");DontDestroyOnLoad(g);g.AddComponent<IosExperience>();g.AddComponent<IosTouchControls>();
            Application.targetFrameRate=30;
            var asset=(QualitySettings.renderPipeline as UniversalRenderPipelineAsset)??(GraphicsSettings.defaultRenderPipeline as UniversalRenderPipelineAsset);
            if(asset!=null){var mobilePipeline=Instantiate(asset);mobilePipeline.name="Mobile runtime pipeline";mobilePipeline.msaaSampleCount=1;QualitySettings.renderPipeline=mobilePipeline;GraphicsSettings.defaultRenderPipeline=mobilePipeline;}
        }
        void LateUpdate(){if(!Enabled)return;var o=DesiredOrientation;if(_applied==o)return;_applied=o;Screen.orientation=o;IosTouchControls.ResetInput();}
        void OnApplicationPause(bool paused){if(!Enabled)return;Suspended=paused;IosTouchControls.ResetInput();_applied=default;FindFirstObjectByType<StoryEventController>()?.RefreshMobileClock();}
    }

    [DefaultExecutionOrder(100)]
    public sealed class IosFormScroll:MonoBehaviour{
        readonly Vector3[] _corners=new Vector3[4];
        void LateUpdate(){
            if(!IosExperience.Enabled||IosKeyboard.Height<=0f)return;
            var current=EventSystem.current?.currentSelectedGameObject;
            var input=IosAccountAutofill.FocusedField;
            if(input==null||!input.transform.IsChildOf(transform))
                input=current!=null&&current.transform.IsChildOf(transform)?current.GetComponent<TMPro.TMP_InputField>():null;
            if(input==null||(!input.isFocused&&input!=IosAccountAutofill.FocusedField))
                input=System.Array.Find(GetComponentsInChildren<TMPro.TMP_InputField>(),i=>i.isFocused);
            if(input==null)return;
            var scroll=GetComponentInParent<ScrollRect>();if(scroll==null)return;
            Canvas.ForceUpdateCanvases();((RectTransform)input.transform).GetWorldCorners(_corners);
            var bottom=scroll.viewport.InverseTransformPoint(_corners[0]).y;
            var top=scroll.viewport.InverseTransformPoint(_corners[1]).y;
            var rect=scroll.viewport.rect;
            float delta=bottom<rect.yMin+12?rect.yMin+12-bottom:top>rect.yMax-12?rect.yMax-12-top:0;
            scroll.content.anchoredPosition+=new Vector2(0,delta);
        }
    }

    static class IosKeyboard{
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]static void Initialize(){}
        public static float Height=>TouchScreenKeyboard.visible?TouchScreenKeyboard.area.height:0;
    }

    /// <summary>Keeps an overlay inside the screen's safe area and, optionally, above the keyboard.</summary>
    public sealed class IosSafeArea:MonoBehaviour{
        public bool AvoidKeyboard;RectTransform _rect;
        void Awake(){_rect=(RectTransform)transform;}void OnEnable(){Refresh();}void LateUpdate(){Refresh();}
        /// <summary>Raises the bottom edge of the safe area above the keyboard
        /// while keeping both horizontal insets.</summary>
        public static Rect UsableRect(Rect safe,float keyboardHeight)
        {
            float bottom=Mathf.Max(safe.yMin,keyboardHeight);
            return Rect.MinMaxRect(safe.xMin,Mathf.Min(bottom,safe.yMax),safe.xMax,safe.yMax);
        }
        public void Refresh(){
            if(!IosExperience.Enabled||Screen.width<=0||Screen.height<=0)return;if(_rect==null)_rect=(RectTransform)transform;
            var safe=Screen.safeArea;if(safe.width<=0||safe.height<=0)safe=new Rect(0,0,Screen.width,Screen.height);
            var keyboardHeight=AvoidKeyboard?IosKeyboard.Height:0;
            safe=UsableRect(safe,keyboardHeight);
            _rect.anchorMin=new Vector2(safe.xMin/Screen.width,safe.yMin/Screen.height);
            _rect.anchorMax=new Vector2(safe.xMax/Screen.width,safe.yMax/Screen.height);
            _rect.offsetMin=_rect.offsetMax=Vector2.zero;
        }
        public static RectTransform Create(Transform canvas,bool keyboard=false){
            var r=new GameObject("SafeArea",typeof(RectTransform)).GetComponent<RectTransform>();r.SetParent(canvas,false);
            var s=r.gameObject.AddComponent<IosSafeArea>();s.AvoidKeyboard=keyboard;return r;
        }
        public static void Configure(CanvasScaler scaler,bool portrait){
            scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution=portrait?new Vector2(390,844):new Vector2(844,390);
            scaler.matchWidthOrHeight=portrait?0:1;
        }
    }

    public sealed class IosTouchControls:MonoBehaviour{
        public static Vector2 Movement{get;internal set;}
        static Vector2 _look;
        GameObject _canvas;GameState _state;bool _visible;
        public static Vector2 ConsumeLook(){var v=_look;_look=Vector2.zero;return v;}
        public static void ResetInput(){Movement=Vector2.zero;_look=Vector2.zero;}
        public static void AddLook(Vector2 delta){_look+=delta;}
        void Start(){
            var root=new GameObject("TouchControls",typeof(RectTransform),typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));
            root.transform.SetParent(transform,false);root.GetComponent<Canvas>().renderMode=RenderMode.ScreenSpaceOverlay;root.GetComponent<Canvas>().sortingOrder=30;
            IosSafeArea.Configure(root.GetComponent<CanvasScaler>(),false);
            _canvas=root;
            var safe=IosSafeArea.Create(root.transform);
            var look=Image("Swipe to look",safe,Color.clear);Stretch(look.rectTransform);look.gameObject.AddComponent<IosLookGesture>();
            var pad=Image("Movement",safe,new Color(.04f,.09f,.11f,.72f));
            Anchor(pad.rectTransform,new Vector2(0,0),new Vector2(20,20),new Vector2(116,116));ArtDecoTheme.StyleCard(pad,true);
            var thumb=Image("Thumb",pad.transform,new Color(.74f,.62f,.35f,.85f));thumb.raycastTarget=false;
            thumb.rectTransform.anchorMin=new Vector2(.5f,.5f);thumb.rectTransform.anchorMax=new Vector2(.5f,.5f);
            thumb.rectTransform.sizeDelta=new Vector2(42,42);thumb.rectTransform.anchoredPosition=Vector2.zero;
            var joy=pad.gameObject.AddComponent<IosJoystick>();joy.Thumb=thumb.rectTransform;
            var hint=new GameObject("TouchHint",typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
            hint.transform.SetParent(safe,false);hint.text="Swipe to look · Tap a nearby person to talk";
            hint.fontSize=12;hint.color=ArtDecoTheme.MutedIvory;hint.alignment=TMPro.TextAlignmentOptions.Center;hint.raycastTarget=false;ArtDecoTheme.StyleText(hint);
            var hr=hint.rectTransform;hr.anchorMin=new Vector2(.22f,0);hr.anchorMax=new Vector2(.83f,0);hr.offsetMin=new Vector2(0,6);hr.offsetMax=new Vector2(0,26);
            _canvas.SetActive(false);
        }
        void Update(){
            if(_canvas==null)return;if(_state==null)_state=FindFirstObjectByType<GameState>();
            var show=IosExperience.Enabled&&!IosExperience.Suspended&&_state!=null&&_state.IsFreeRoaming;
            if(show!=_visible){_visible=show;_canvas.SetActive(show);ResetInput();}
        }
        void OnDisable(){ResetInput();}
        static Image Image(string name,Transform parent,Color color){var i=new GameObject(name,typeof(RectTransform)).AddComponent<Image>();i.transform.SetParent(parent,false);i.color=color;return i;}
        static void Stretch(RectTransform r){r.anchorMin=Vector2.zero;r.anchorMax=Vector2.one;r.offsetMin=r.offsetMax=Vector2.zero;}
        static void Anchor(RectTransform r,Vector2 anchor,Vector2 pos,Vector2 size){r.anchorMin=r.anchorMax=r.pivot=anchor;r.anchoredPosition=pos;r.sizeDelta=size;}
    }

    public sealed class IosJoystick:MonoBehaviour,IPointerDownHandler,IDragHandler,IPointerUpHandler{
        public RectTransform Thumb;int? _pointer;
        public void OnPointerDown(PointerEventData e){if(_pointer.HasValue)return;_pointer=e.pointerId;OnDrag(e);}
        public void OnDrag(PointerEventData e){if(_pointer!=e.pointerId)return;var r=(RectTransform)transform;RectTransformUtility.ScreenPointToLocalPointInRectangle(r,e.position,e.pressEventCamera,out var p);var v=Vector2.ClampMagnitude((p-r.rect.center)/42f,1);
            IosTouchControls.Movement=v.magnitude<.12f?Vector2.zero:v;if(Thumb!=null)Thumb.anchoredPosition=v*35;}
        public void OnPointerUp(PointerEventData e){if(_pointer==e.pointerId)Clear();}
        void OnDisable(){Clear();}
        void Clear(){_pointer=null;IosTouchControls.Movement=Vector2.zero;if(Thumb!=null)Thumb.anchoredPosition=Vector2.zero;}
    }

    public sealed class IosLookGesture:MonoBehaviour,IPointerDownHandler,IDragHandler,IPointerUpHandler{
        int? _pointer;Vector2 _start;float _travel;
        public void OnPointerDown(PointerEventData e){if(_pointer.HasValue)return;_pointer=e.pointerId;_start=e.position;_travel=0;}
        public void OnDrag(PointerEventData e){if(_pointer!=e.pointerId)return;_travel=Mathf.Max(_travel,Vector2.Distance(_start,e.position));IosTouchControls.AddLook(e.delta*(180f/Mathf.Max(1,Screen.height)));}
        public void OnPointerUp(PointerEventData e){if(_pointer!=e.pointerId)return;_pointer=null;if(Mathf.Max(_travel,Vector2.Distance(_start,e.position))<Screen.height*.025f)
                FindFirstObjectByType<PlayerInteraction>()?.InteractAtScreenPoint(e.position);}
        void OnDisable(){_pointer=null;_travel=0;}
    }
}
