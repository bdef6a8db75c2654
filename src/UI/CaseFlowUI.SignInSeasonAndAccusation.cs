/*
 * Builds the case flow's modal screens: account sign-in, loading and error notices, the season
 * mystery board, the season-wide accusation and its result, in-case story events, the per-case
 * accusation and the wrong-guess prompt. It also holds the switch into gameplay, which shows the
 * HUD. Each Show method opens a fresh modal through BeginModal and fills it with the shared Add
 * helpers. Player choices go back through the caller's callbacks rather than being acted on here.
 * The season screens clear _gameState and _accuseAction, and EnterGameplay sets them together with
 * _exitAction. In both accusation pickers the chosen id lives in a closure local, and the submit
 * button stays disabled until a card is picked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    public partial class CaseFlowUI : MonoBehaviour
    {
        public void ShowAccountSignIn(System.Action<string, string, string, bool> submit, bool register=false, string error=null)
        {
            // The HUD is hidden first. When the iOS experience is on, the whole form is handed to
            // ShowIosSignIn and none of the layout below is built.
            _hud.SetActive(false);if(MurderMystery.Mobile.IosExperience.Enabled){ShowIosSignIn(submit, register, error);return;}
            // Panel height follows content: 878 when registering, otherwise 528, plus 66 when a
            // non-blank error will be shown. For example, a sign-in form carrying an error is 594
            // tall.
            var panel= BeginModal("AccountSignIn", new Vector2(780,register?878:528+(string.IsNullOrWhiteSpace(error)?0:66)));
            AddAccountMascot(panel, false);
            AddText(panel,"DETECTIVE DECO",40,Gold,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Normal,52);
            if(register)
            {
                AddText(panel,"Every investigator\nstarts somewhere.",48,Body,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Normal,126);
                AddText(panel,"Create your account to begin.",19,Muted,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Normal,42);
            }
            AddSpacer(panel,8);AddText(panel,"EMAIL ADDRESS",12,Gold,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Bold,20);
            var email= AddSingleLineInput(panel,"Email","you@example.com",254,56);email.contentType=TMPro.TMP_InputField.ContentType.EmailAddress;
            AddText(panel,"PASSWORD",12,Gold,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Bold,20);
            var password= AddSingleLineInput(panel,"Password",register?"At least 12 characters":"Enter your password",72,56);password.contentType=TMPro.TMP_InputField.ContentType.Password;
            // Stays null in sign-in mode, so the submit callback then receives null as its third
            // argument.
            TMPro.TMP_InputField confirmation=null;
            if(register)
            {
                AddText(panel,"CONFIRM PASSWORD",12,Gold,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Bold,20);
                confirmation= AddSingleLineInput(panel,"ConfirmPassword","Repeat your password",72,56);confirmation.contentType=TMPro.TMP_InputField.ContentType.Password;
            }
            if(!string.IsNullOrWhiteSpace(error))AddText(panel,error,16,ArtDecoTheme.WarningText,TMPro.TextAlignmentOptions.Left, TMPro.FontStyles.Normal,54);
            // The field texts are read when the button is clicked, not when the panel is built, so
            // the callback gets what the player typed. Passing register lets the caller tell a
            // sign-in from a new account.
            AddButton(panel,register?"Create Account":"Sign In",Primary,()=>submit?.Invoke(email.text,password.text,confirmation?.text,register),58);
            // Switching modes rebuilds the form by calling this method again with the same submit
            // callback. No error argument is passed, so the rebuilt form shows no error line.
            AddButton(panel,register?"Already have an account? Sign in":"New here? Create an account",PanelRaised,()=>ShowAccountSignIn(submit,!register),48);
            AddButton(panel,"Privacy & support",PanelRaised,()=>Application.OpenURL("https://legal.example/privacy"),44);if(!MurderMystery.Mobile.IosExperience.Enabled)panel.gameObject.AddComponent<AccountFormNavigation>();
        }
        /// <summary>
        /// An empty or whitespace message falls back to a default line. The progress track is a
        /// 3-high strip with a gold gleam anchored over its left 28 percent, and DecoLoadingMotion
        /// is attached to the gleam.
        /// </summary>
        public void ShowLoading(string message)
        { var p= BeginModal("Loading",new Vector2(720,310)); AddSpacer(p,22); AddText(p,"Preparing your investigation",30,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,54); AddText(p,string.IsNullOrWhiteSpace(message) ? "One moment..." : message,18,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,72); var track=ArtDecoTheme.CreateImage("LoadingTrack",p,PanelRaised);track.gameObject.AddComponent<LayoutElement>().preferredHeight=3;var gleam=ArtDecoTheme.CreateImage("LoadingGleam",track.transform,Gold);SetRect(gleam.rectTransform,Vector2.zero,new Vector2(.28f,1),Vector2.zero,Vector2.zero);gleam.gameObject.AddComponent<DecoLoadingMotion>();}
        /// <summary>
        /// A blank message falls back to a generic load failure text. When retry is null, the Try
        /// Again button is built but left non-interactive.
        /// </summary>
        public void ShowError(string message,System.Action retry)
        { var p= BeginModal("Error",new Vector2(760,430)); AddText(p,"We hit rough water",32,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,62); AddText(p,string.IsNullOrWhiteSpace(message) ? "The case could not be loaded. Please try again." : message,18,Body,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,150); AddSpacer(p,14); AddButton(p,"Try Again",Primary,()=>retry?.Invoke(),56).interactable=retry!=null;}
        public void ShowSeasonMystery(MurderMystery.Core.SeasonDetailDto season, MurderMystery.Core.SeasonProgressDto progress, System.Action back, System.Action accuse, System.Action reviewVerdict)
        {
            // Clearing the stored game state and accuse action detaches this board from any case
            // that was in progress before the HUD is hidden.
            _gameState=null;_accuseAction=null;_hud.SetActive(false);
            var panel= BeginModal("SeasonMystery",new Vector2(1160,850));
            AddText(panel,"SEASON MYSTERY",15,Gold,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,28);
            AddText(panel,Fallback(season?.meta_mystery?.title,"The Larger Mystery"),36,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,58);
            // completed and clues are clamped to at least 0, and required to at least 1. required
            // comes from progress when it exists, otherwise from the season's
            // expected_episode_count, otherwise 1. For example, with no progress and a season
            // expecting 7 episodes, the line reads "0 of 7".
            int completed=Mathf.Max(0,progress!=null?progress.episodes_completed:0),required=Mathf.Max(1,progress!=null?progress.episodes_required:season?.expected_episode_count??1),clues=Mathf.Max(0,progress!=null?progress.clues_discovered:0);
            AddText(panel,$"{completed} of {required} episodes investigated   •   "+$"{clues} season {(clues==1?"clue":"clues")}",16,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,32);
            RectTransform content;
            AddScrollView(panel,"SeasonEvidence",525,out content);
            AddText(content,Fallback(season?.meta_mystery?.briefing,"Follow the evidence that reaches beyond any single murder."),19,Body,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal,115);
            AddText(content,"BREADCRUMB BOARD",13,Gold,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Bold,28);
            // A missing clue list is treated as empty, which shows the placeholder line instead of
            // the board.
            var discovered=progress?.clues??System.Array.Empty<MurderMystery.Core.SeasonClueDto>();
            if(discovered.Length==0)AddText(content,"No season breadcrumbs have been secured yet. Investigate each setting carefully.",16,Muted,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Italic,68);
            else foreach(var clue in discovered)
            {
                // Null entries are skipped rather than drawn as blank rows.
                if(clue==null)continue;
                // An episode_number of zero or less marks a season-wide clue. Optional clues get
                // an extra FIELD DISCOVERY tag in the heading.
                string origin=clue.episode_number>0?$"EPISODE {clue.episode_number}":"SEASON CLUE";
                AddText(content,origin+(clue.optional?"  /  FIELD DISCOVERY":"")+"  •  "+Fallback(clue.title,"Untitled clue"),15,Gold,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Bold,30);
                AddText(content,Fallback(clue.description,"Details unavailable."),16,Body,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal,74);
            }
            // The footer is chosen in priority order. A completed meta accusation offers the
            // verdict review, tinted Success or Danger by its correctness. Otherwise an available
            // accusation offers the final accusation button. Otherwise a hint is shown: with 4 of
            // 7 episodes done it reads "Complete 3 more episodes", and once completed reaches
            // required it says the accusation is being prepared.
            if(MetaResultComplete(progress?.meta_accusation)){
                var buttons=AddButtonRow(panel,("Back to Cases",PanelRaised,back),("Review Season Verdict",progress.meta_accusation.correct?Success:Danger,reviewVerdict));
                buttons[0].interactable=back!=null;buttons[1].interactable=reviewVerdict!=null;
            } else if(progress!=null&&progress.meta_accusation_available)
            { var buttons=AddButtonRow(panel,("Back to Cases",PanelRaised,back),("Make Final Accusation",Danger,accuse)); buttons[0].interactable=back!=null; buttons[1].interactable=accuse!=null; }
            else { string hint=completed>=required?"The final accusation is being prepared.":$"Complete {required-completed} more "+(required-completed==1?"episode":"episodes")+" to make your final accusation.";AddText(panel,hint,14,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Italic,26); AddButton(panel,"Back to Mystery Selection",PanelRaised,back,58).interactable=back!=null; }
        }
        public void ShowMetaAccusation(MurderMystery.Core.SeasonDetailDto season, System.Action<int> submit, System.Action cancel)
        {
            // The layout mirrors ShowAccusation, but it offers season suspects and has no search
            // field. Here the submit button never closes the modal itself.
            _hud.SetActive(false);var panel= BeginModal("MetaAccusation",new Vector2(1160,850));
            AddText(panel,"THE SEVENTH MYSTERY",15,Danger,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,28);AddText(panel,"Who is behind "+Fallback(season?.meta_mystery?.title,"the season conspiracy")+"?",34,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,58);AddText(panel,"This verdict is separate from every local murder. Once submitted, it is final.",16,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,36);
            // selected holds the chosen suspect id, with 0 meaning none. rows keeps each card's
            // image so the selection can be repainted.
            RectTransform content;AddAccusationScroll(panel,"MetaSuspects",565,out content);var suspects=season?.meta_suspects??System.Array.Empty<MurderMystery.Core.CharacterDto>();var rows=new System.Collections.Generic.List<Image>();Button submitButton=null;int selected=0;
            // Entries that are null or have an id of zero or less get no card, so no click can
            // select id 0.
            if(suspects.Length==0)AddText(content,"No season suspects were returned.",18,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Italic,90);
            else foreach(var item in suspects){if(item==null||item.id<=0)continue;var suspect=item;var button=AddCharacterCard(content,suspect,()=>{
                // A click repaints every card as Card, then marks the card whose object name is
                // Character_<id> as CardSelected. submitButton is assigned only after the cards
                // are built, hence the null check inside this closure.
                selected=suspect.id;foreach(var row in rows)if(row!=null)row.color=Card;foreach(var row in rows)if(row!=null&&row.gameObject.name==$"Character_{suspect.id}")row.color=CardSelected;if(submitButton!=null)submitButton.interactable=true;
            });rows.Add(button);}
            // Clicks with no selection or no callback do nothing. The button disables itself
            // before calling submit, so a second click cannot send the verdict again.
            var buttons=AddButtonRow(panel,("Review the Board",PanelRaised,()=>cancel?.Invoke()),("Submit Season Accusation",Danger,()=>{if(selected<=0||submit==null)return;if(submitButton!=null)submitButton.interactable=false;submit(selected);}));
            // Submit starts disabled and is enabled only by a card click.
            buttons[0].interactable=cancel!=null;submitButton=buttons[1];submitButton.interactable=false;PinIosAccusationButtons(panel,buttons);
        }
        public void ShowSeasonResult(MurderMystery.Core.MetaAccusationResultDto result, System.Action returnToCases)
        {
            _hud.SetActive(false);var panel= BeginModal("SeasonResult",new Vector2(1080,850));
            // A null result counts as incorrect, which picks the warning tone and the failure
            // wording.
            bool correct=result!=null&&result.correct;Color tone=correct?ArtDecoTheme.SuccessText:ArtDecoTheme.WarningText;
            AddText(panel,correct?"SEASON MYSTERY SOLVED":"THE CURATOR ESCAPES",16,tone,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,30);AddText(panel,result?.reveal?.title??(correct?"The final pattern is complete.":"The final pattern breaks apart."),34,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,62);
            // Each missing name gets its own fallback, so the sentence stays complete even when
            // the result carries no characters.
            string accused=result?.accused?.name,curator=result?.culprit?.name;string line=correct?"You named "+Fallback(accused,"the Curator")+" — and proved the case.":"You named "+Fallback(accused,"the wrong figure")+". The Curator was "+Fallback(curator,"someone else")+".";
            AddText(panel,line,18,Body,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,48);
            RectTransform content;AddScrollView(panel,"SeasonReveal",525,out content);
            // The summary is added only when it is non-blank.
            if(!string.IsNullOrWhiteSpace(result?.reveal?.summary))AddRevealText(content,result.reveal.summary,18,Body,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal);
            var timeline=result?.reveal?.timeline??System.Array.Empty<string>();
            // The chain heading appears only when there is at least one beat, and blank beats are
            // dropped.
            if(timeline.Length>0){AddRevealText(content,"THE COMPLETE CHAIN",13,Gold,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Bold);foreach(var beat in timeline)if(!string.IsNullOrWhiteSpace(beat))AddRevealText(content,"•  "+beat,16,Body,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal);}
            AddButton(panel,"Return to Mystery Selection",Primary,returnToCases,58).interactable=returnToCases!=null;
        }
        /// <summary>
        /// The HUD title falls back when the scenario has no title, and the investigator name comes
        /// from the saved player profile in upper case. A null accuse disables the HUD accuse
        /// button. The HUD is shown and the open modal closed last.
        /// </summary>
        public void EnterGameplay(MurderMystery.Core.ScenarioDto scenario, MurderMystery.Core.GameState gameState, System.Action accuse, System.Action exit=null)
        { _gameState=gameState;_accuseAction=accuse;_exitAction=exit;_hudTitle.text=scenario?.title??"Active Investigation"; string investigatorName=MurderMystery.Core.PlayerCharacterProfile.Load().DisplayName;_hudInvestigator.text="INVESTIGATOR   /   "+investigatorName.ToUpperInvariant();if(_accuseButton!=null)_accuseButton.interactable=accuse!=null;_hud.SetActive(true);CloseModal();}
        /// <summary>
        /// The final_warning effect switches the eyebrow, its colour, and the button's label and
        /// colour together. The button closes the modal before calling dismissed, so the callback
        /// can open the next screen.
        /// </summary>
        public void ShowStoryEvent(MurderMystery.Core.StoryEventDto storyEvent,System.Action dismissed)
        {var panel= BeginModal("StoryEvent",new Vector2(900,620));bool finalWarning=storyEvent?.effects!=null&&storyEvent.effects.final_warning;string eyebrow=finalWarning?"FINAL WARNING":EventEyebrow(storyEvent);Color tone=finalWarning?ArtDecoTheme.WarningText:Gold;AddText(panel,eyebrow,15,tone,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,30);AddText(panel,storyEvent?.title??"Something has happened", 34,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,64);if(!string.IsNullOrWhiteSpace(storyEvent?.location))AddText(panel,storyEvent.location.ToUpperInvariant(),14,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,28);RectTransform content; AddScrollView(panel,"EventDetails",300,out content);AddText(content,string.IsNullOrWhiteSpace(storyEvent?.description)?"The situation aboard has changed. Reconsider what you know.":storyEvent.description,20,Body,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal,170);if(storyEvent?.effects!=null&&!string.IsNullOrWhiteSpace(storyEvent.effects.evidence_name))AddText(content,"NEW EVIDENCE: "+storyEvent.effects.evidence_name,15,Gold,TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Bold,34);AddButton(panel,finalWarning?"Make Your Decision":"Continue Investigation",finalWarning?Danger:Primary,()=>{CloseModal();dismissed?.Invoke();},58);}
        public void ShowAccusation(MurderMystery.Core.ScenarioDto scenario,System.Action<int> submit,System.Action cancel)
        {
            var panel= BeginModal("Accusation",new Vector2(1160,850));
            AddText(panel,"NAME YOUR SUSPECT",12,Gold,TMPro.TextAlignmentOptions.CaplineLeft, TMPro.FontStyles.Bold,28);
            AddText(panel,"Who killed "+(string.IsNullOrWhiteSpace(scenario?.victim_name)?"the victim":scenario.victim_name)+"?",38,Body,TMPro.TextAlignmentOptions.CaplineLeft, TMPro.FontStyles.Normal,58);AddText(panel,"A wrong guess will not reveal the killer. You can try again or choose to see the solution.",16,Muted,TMPro.TextAlignmentOptions.CaplineLeft, TMPro.FontStyles.Normal,34);

            // Typing here filters the suspect cards built below; see the listener further down.
            var searchField=AddSingleLineInput(panel,"SuspectSearch","Find a suspect by name or role…",80,48);
            RectTransform content;
            var scroll=AddAccusationScroll(panel,"Suspects",448,out content);AddPremiumScrollbar(scroll);
            // Cards appear in the order OrderedNpcs returns.
            var suspects=OrderedNpcs(scenario);
            Button submitButton=null;int selectedId=0;var rows=new System.Collections.Generic.List<Image>();
            if(suspects.Count==0) AddText(content,"No suspects were returned for this case.",18,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Italic,90); else
            foreach(var item in suspects)
            {
                // Each card's click closure captures its own suspect, so a click always selects
                // the card that was pressed.
                var suspect=item;
                var button=AddSuspectCard(content,suspect,()=>{
                    selectedId=suspect.id;
                    foreach(var row in rows) if(row!=null) row.color=Card;
                    foreach(var row in rows) if(row!=null && row.gameObject.name=="Suspect_"+suspect.id)row.color=CardSelected;
                    // The submit label names the chosen suspect, for example "Accuse " followed by
                    // the suspect's name.
                    if(submitButton!=null){submitButton.interactable=true;submitButton.GetComponentInChildren<TMPro.TMP_Text>().text="Accuse "+suspect.name;}
                });
                rows.Add(button);
            }
            // The no-match message is created after the cards so it sits below them. It starts
            // hidden and is toggled by the search listener.
            var empty=AddText(content,"No matching suspects. Try another name or role.",18,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,90);empty.gameObject.SetActive(false);
            searchField.onValueChanged.AddListener(query=>{
                // Any edit clears the selection and, further down, the highlights, so a card
                // hidden by the filter cannot stay the accusation target.
                int visible=0;selectedId=0;
                // Each card is matched back to its suspect through the object name Suspect_<id>.
                // It stays visible when the query is blank or when the trimmed query appears,
                // ignoring case, inside "name role". For example, " cook " matches a suspect whose
                // role contains "Cook".
                foreach(var row in rows){var npc=suspects.Find(n=>row.name=="Suspect_"+n.id);bool matches=string.IsNullOrWhiteSpace(query)||(npc.name+" "+npc.role).IndexOf(query.Trim(),System.StringComparison.OrdinalIgnoreCase)>=0;row.gameObject.SetActive(matches);row.color=Card;if(matches)visible++;}
                empty.gameObject.SetActive(visible==0);
                if(submitButton!=null){submitButton.interactable=false;submitButton.GetComponentInChildren<TMPro.TMP_Text>().text="Submit Accusation";}
                // The layout is rebuilt before scrolling so the list jumps to the top (1) with the
                // filtered cards already in place.
                Canvas.ForceUpdateCanvases();scroll.verticalNormalizedPosition=1f;
            });
            // Keep Investigating closes the modal before calling cancel. Submit, like the season
            // version, ignores clicks without a selection and disables itself before calling
            // submit.
            var buttons=AddButtonRow(panel,("Keep Investigating",PanelRaised,()=>{CloseModal();cancel?.Invoke();}),("Submit Accusation",Danger,()=>{if(selectedId<=0||submit==null)return;
                    if(submitButton!=null)submitButton.interactable=false;submit(selectedId);}));
            // Submit starts disabled until a card is picked, and Keep Investigating is disabled
            // when there is no cancel callback.
            submitButton=buttons[1];submitButton.interactable=false;buttons[0].interactable=cancel!=null;PinIosAccusationButtons(panel,buttons);
        }
        /// <summary>
        /// Reveal calls its callback without closing the modal, while Guess Again closes it first.
        /// Each button is disabled when its callback is null.
        /// </summary>
        public void ShowWrongGuess(MurderMystery.Core.AccusationResultDto result,System.Action reveal,System.Action guessAgain)
        { var panel= BeginModal("WrongGuess",new Vector2(900,570));AddText(panel,"WRONG ACCUSATION",16,ArtDecoTheme.WarningText,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,30);AddText(panel,Fallback(result?.accused?.name,"That suspect")+" is not the killer.",34,Color.white,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Bold,72);AddText(panel,"The killer's identity and the full storyline are still secret.",19,Body,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,62);AddText(panel,"Reveal the solution to end the case, or keep the mystery intact and make another guess.",16,Muted,TMPro.TextAlignmentOptions.Center, TMPro.FontStyles.Normal,70);AddSpacer(panel,16);var buttons=AddButtonRow(panel,("Reveal Killer & Storyline",Danger,()=>reveal?.Invoke()),("Keep Secret & Guess Again",Primary,()=>{CloseModal();guessAgain?.Invoke();})); buttons[0].interactable=reveal!=null;buttons[1].interactable=guessAgain!=null; }
    }
}
