/*
 * Runs one loaded level: Init initializes the child sections and cutscenes, DoStart picks the
 * starting section and zone and plays the title scene, and that scene's end starts a zone travel
 * onto the current zone's default start point. Each zone travel locks input under this object's
 * key and fades the camera out; the midway step aborts AI sequences and, unless paused,
 * ZoneTravel_Resume switches zone and fades in; the fade-in's end releases the lock and calls the
 * stored callback. The nested InputConstraintsManagement merges input-blocking requests into one
 * flag set, and OnCompleted records progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Level : MonoBehaviour
{
    /// <summary>
    /// Not serialized; Init derives it from the active level scene through the scene configuration,
    /// and OnCompleted uses it as a zero-based slot in a progress array.
    /// </summary>
    [NonSerialized]
    public int  Index;
    /// <summary>
    /// Title-scene fade-in length; any value above zero replaces the built-in 8, so 0 or a negative
    /// value keeps 8.
    /// </summary>
    public float FadeInTime_Override;
    public AudioConfigurationData AudioData;
    public TexturesConfiguration TexturesConfig;


    //-------------
    public class TravelInformation
    {
        /// <summary>
        /// Entity moved to ToAnchor when the travel resumes; it may be null, in which case only the
        /// current zone changes.
        /// </summary>
        public Entity      MovingEntity;

        public AnchorPoint FromAnchor;
        public AnchorPoint ToAnchor;

        public Zone        FromZone;
        public Zone        ToZone;

        /// <summary>
        /// -1 (the default) selects the camera's default fade duration; callers compare with "&gt;
        /// -1", so 0 is used as a real zero-length override.
        /// </summary>
        public float       FadeInTimeOverride;
        public float       FadeOutTimeOverride;

        /// <summary>
        /// When true, the midway step does not call ZoneTravel_Resume, so the screen stays faded
        /// out until other code calls it.
        /// </summary>
        public bool        PauseOnMidway;
        

        /// <summary>
        /// Zone-to-zone form: both anchors stay null, so ZoneTravel_Resume changes the current zone
        /// but moves no entity.
        /// </summary>
        public TravelInformation(Entity movingEntity, Zone fromZone, Zone toZone, bool pauseOnMidway, float fadeInTimeOverride = -1, float fadeOutTimeOverride = -1)
        {
            MovingEntity = movingEntity;
            FromZone     = fromZone;
            ToZone       = toZone;

            PauseOnMidway = pauseOnMidway;

            FadeInTimeOverride   = fadeInTimeOverride;
            FadeOutTimeOverride  = fadeOutTimeOverride;
        }
        /// <summary>
        /// ToZone comes from the anchor's LinkedZone, so the anchor must be non-null here;
        /// FromAnchor stays null.
        /// </summary>
        public TravelInformation(Entity movingEntity, Zone fromZone, AnchorPoint toAnchor, bool pauseOnMidway, float fadeInTimeOverride = -1, float fadeOutTimeOverride = -1)
        {
            MovingEntity = movingEntity;
            FromZone     = fromZone;
            ToAnchor     = toAnchor;
            ToZone       = toAnchor.LinkedZone;

            PauseOnMidway = pauseOnMidway;

            FadeInTimeOverride   = fadeInTimeOverride;
            FadeOutTimeOverride  = fadeOutTimeOverride;
        }
        /// <summary>
        /// Both zones are derived from the anchors' LinkedZone, so neither anchor may be null.
        /// </summary>
        public TravelInformation(Entity movingEntity, AnchorPoint fromAnchor, AnchorPoint toAnchor, bool pauseOnMidway, float fadeInTimeOverride = -1, float fadeOutTimeOverride = -1)
        {
            MovingEntity = movingEntity;
            FromAnchor   = fromAnchor;
            ToAnchor     = toAnchor;
            FromZone     = fromAnchor.LinkedZone;
            ToZone       = toAnchor.LinkedZone;

            PauseOnMidway = pauseOnMidway;

            FadeInTimeOverride   = fadeInTimeOverride;
            FadeOutTimeOverride  = fadeOutTimeOverride;
        }
    }

    /// <summary>
    /// Last travel set by a ZoneTravel_Start overload; neither completion nor DoReset clears it.
    /// </summary>
    private TravelInformation _curTravelInfo;
    /// <summary>
    /// Single-slot callbacks: each new travel overwrites them, and each is nulled after it fires so
    /// it runs once per travel.
    /// </summary>
    private EventHandler      travelCallback_Midway;
    private EventHandler      travelCallback_Completed;


    //FUNCTIONALITIES
    private Section                         _curSection;
    /// <summary>
    /// Filled by Init from all child Section components, including inactive ones; GetSection
    /// indexes into it.
    /// </summary>
    private Section[]                       sections;

    private CutSceneBase[]                  cutScenes;

    /// <summary>
    /// Anchor points of every zone of every section, flattened in section order.
    /// </summary>
    private List<AnchorPoint>               anchorPoints;

    [NonSerialized]
    public Sprite[]                         SpritesSlidesRythmGame;

    public string                           TitleConversationName = "ATTOx_TITLE";

    //FUNCTIONS
    public void Init()
    {
        Index = Main.Instance.GameConfig.SceneConfiguration.GetLevelIndex(Main.Instance.LoadManager.CurActiveLevelScene);

        // The true argument includes inactive sections, which matters because CurSection
        // deactivates every section but the current one.
        sections = GetComponentsInChildren<Section>(true);
        foreach (var section in sections)
        {
            section.Init(this);
        }

        cutScenes = GetComponentsInChildren<CutSceneBase>(true);
        foreach (var cs in cutScenes)
        {
            cs.Init();
        }

        
        
        // Must run after the section loop: each Section.Init initializes its zones, and that is
        // where each zone's AnchorPoints array is filled.
        anchorPoints = GetAnchorPoints();


        // Index is zero-based, so the first level (Index 0) loads its sprites from
        // "Slideshow/Atto1".
        SpritesSlidesRythmGame = Resources.LoadAll<Sprite>("Slideshow/Atto" + (Index + 1));


        
    }

    /// <summary>
    /// Setting CurSection first deactivates the other sections, then the section's own DoStart
    /// activates it and selects the zone; the title scene is triggered last, with
    /// levelTitleSceneCompleted as its completion handler.
    /// </summary>
    public void DoStart(int sectionID, int zoneID)
    {
        CurSection = GetSection(sectionID);
        CurSection.DoStart(zoneID);

        //TRIGGER TITLES DISPLAY:
        Main.Instance.GameManager.LevelManager.CutScenesManager.ExecuteLevelTitleScene(null, levelTitleSceneCompleted);
    }

    /// <summary>
    /// Drops pending travel callbacks so none fire after a reset; the travel info itself is kept.
    /// </summary>
    public void DoReset()
    {
        travelCallback_Midway = null;
        travelCallback_Completed = null;
    }

    public void OnCompleted()
    {
        //SAVE PROGRESS:
        GameProgressManagement.GameStatus.ProgressVariable reachedLVl = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GetVariable(GameProgressManagement.VariableEnum.GameData);
        GameProgressManagement.GameStatus.ProgressVariable lvlsRes    = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GetVariable(GameProgressManagement.VariableEnum.GameResponsesPercentage);
        GameProgressManagement.GameStatus.ProgressVariable lastRes    = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GetVariable(GameProgressManagement.VariableEnum.CurLevelResponsesPercentage);

        Debug.Log("CurIndex: " + Index + "   " + lvlsRes.Values.Length + "   " + lastRes.Values.Length + "    " + reachedLVl.Values.Length);
        // Slot Index of the per-level array receives the first value of the current-level
        // percentage, so that array needs at least Index + 1 entries.
        lvlsRes.Values[Index].FloatValue = lastRes.Values[0].FloatValue;

        // Example: Index 2 with ReachedLevelID 2 stores 3 and saves; with ReachedLevelID 5 the
        // value stays and this method makes no save call.
        if(Index >= reachedLVl.Values[0].ReachedLevelID)
        {
            reachedLVl.Values[0].ReachedLevelID = Index + 1;
            Main.Instance.GameManager.GameProgressManager.SaveGameStatus();
        }
    }

    //GETTERS SETTERS
    private void levelTitleSceneCompleted(object sender, EventArgs e)
    {
        // Example: an override of 3 gives a fade-in of 3; an override of 0 gives 8.
        float fadeInTime = FadeInTime_Override > 0 ? FadeInTime_Override : 8;
        // In debug builds with the cutscene-bypass flag the fade-in shrinks to 0.1.
        if(Debug.isDebugBuild && Main.Instance.GameConfig.DebugConfig.BypassCutsceneLevelStart)
        {
            fadeInTime = 0.1f;
        }

        // The (Zone)null cast selects the zone-to-anchor overload; with no moving entity the
        // resume only switches to the anchor's zone and starts it, and the fade-out keeps its
        // default length because no fade-out override is passed.
        ZoneTravel_Start(null, (Zone)null, CurSection.CurZone.DefaultStartPoint, null, false, null, (Debug.isDebugBuild && Main.Instance.GameConfig.DebugConfig.BypassCutsceneLevelStart) ? fadeInTime : fadeInTime);
    }

    public Section GetSection(int sectionID)
    {
        // Out-of-range IDs are clamped. Example: with 3 sections, -1 gives section 0 and 7 gives
        // section 2.
        return sections[Mathf.Clamp(sectionID, 0, sections.Length - 1)];
    }
    public Section CurSection
    {
        get{
            return _curSection;
        }
        // Only deactivates the other sections; the new one is activated by Section.DoStart, so set
        // this before calling that.
        set{
            foreach(var section in sections)
            {
                if(value != section) section.gameObject.SetActive(false);
            }

            _curSection = value;
        }
    }

    /// <summary>
    /// Relies on sections having been filled and initialized by Init.
    /// </summary>
    private List<AnchorPoint> GetAnchorPoints()
    {
        List<AnchorPoint> returnList = new List<AnchorPoint>();
        foreach(var section in sections)
        {
            returnList.AddRange(section.GetAnchorPoints());
        }

        return returnList;
    }

    //--------------------------
    //ZONE TRAVELS
    public void ZoneTravel_Start(Entity movingEntity, Zone fromZone, Zone toZone, EventHandler callbackMidway = null, bool pauseOnMidway = false, EventHandler callbackCompleted = null, float fadeInTimeOverride = -1, float fadeOutTimeOverride = -1)
    {
        // Callbacks of an unfinished earlier travel are replaced here, not queued.
        travelCallback_Midway    = callbackMidway;
        travelCallback_Completed = callbackCompleted;

        CurTravelInfo = new TravelInformation(movingEntity, fromZone, toZone, pauseOnMidway, fadeInTimeOverride, fadeOutTimeOverride);

        // Input is blocked with InvokingObj scope keyed on this level's GameObject, so a later
        // travel replaces this request and onZoneTravelCompleted removes it by the same key.
        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(gameObject, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));
        // The fade-out's completion calls onFadeOutCompleted, which drives the rest of the travel.
        // Example: FadeOutTimeOverride -1 gives FadeCamera.DefaultDuration_Out, while 0 gives 0.
        Main.Instance.CameraManager.GameCamera.FadeOut(CurTravelInfo.FadeOutTimeOverride > -1 ? CurTravelInfo.FadeOutTimeOverride : FadeCamera.DefaultDuration_Out, onFadeOutCompleted);
    }

    public void ZoneTravel_Start(Entity movingEntity, AnchorPoint fromZoneAnchor, AnchorPoint toZoneAnchor, EventHandler callbackMidway = null, bool pauseOnMidway = false, EventHandler callbackCompleted = null, float fadeInTimeOverride = -1, float fadeOutTimeOverride = -1)
    {
        travelCallback_Midway    = callbackMidway;
        travelCallback_Completed = callbackCompleted;

        // Anchor-to-anchor form; both zones come from the anchors' LinkedZone.
        CurTravelInfo = new TravelInformation(movingEntity, fromZoneAnchor, toZoneAnchor, pauseOnMidway, fadeInTimeOverride, fadeOutTimeOverride);

        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(gameObject, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));
        Main.Instance.CameraManager.GameCamera.FadeOut(CurTravelInfo.FadeOutTimeOverride > -1 ? CurTravelInfo.FadeOutTimeOverride : FadeCamera.DefaultDuration_Out, onFadeOutCompleted);
    }

    public void ZoneTravel_Start(Entity movingEntity, Zone fromZone, AnchorPoint toZoneAnchor, EventHandler callbackMidway = null, bool pauseOnMidway = false, EventHandler callbackCompleted = null, float fadeInTimeOverride = -1, float fadeOutTimeOverride = -1)
    {
        travelCallback_Midway    = callbackMidway;
        travelCallback_Completed = callbackCompleted;

        // Zone-to-anchor form, the one the title-scene travel uses.
        CurTravelInfo = new TravelInformation(movingEntity, fromZone, toZoneAnchor, pauseOnMidway, fadeInTimeOverride, fadeOutTimeOverride);

        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(gameObject, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));
        Main.Instance.CameraManager.GameCamera.FadeOut(CurTravelInfo.FadeOutTimeOverride > -1 ? CurTravelInfo.FadeOutTimeOverride : FadeCamera.DefaultDuration_Out, onFadeOutCompleted);
    }

    /// <summary>
    /// Public so that, when PauseOnMidway is set, other code can finish the travel; does nothing if
    /// no travel has been started.
    /// </summary>
    public void ZoneTravel_Resume()
    {
        if(CurTravelInfo != null)
        {
            // The fade-in starts before the zone switch; its completion calls onFadeInCompleted,
            // which ends the travel.
            Main.Instance.CameraManager.GameCamera.FadeIn(CurTravelInfo.FadeInTimeOverride > -1 ? CurTravelInfo.FadeInTimeOverride : FadeCamera.DefaultDuration_In, onFadeInCompleted);

            // The Section setter deactivates that section's other zones; StartCurrentZone below
            // then runs DoStart on this zone, which activates it.
            CurSection.CurZone = CurTravelInfo.ToZone;
            if(CurTravelInfo.MovingEntity != null && CurTravelInfo.ToAnchor != null)
            {
                // The entity is reparented under the target zone's Characters plane before being
                // placed on the anchor.
                CurTravelInfo.MovingEntity.SetParent(CurTravelInfo.ToZone.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform, true, false, false);
                CurTravelInfo.MovingEntity.SetPosition(CurTravelInfo.ToAnchor);
            }
            Main.Instance.GameManager.LevelManager.StartCurrentZone();
        }
    }

    //FADING CALLBACKS:
    private void onFadeOutCompleted(object sender, EventArgs e)
    {
        onZoneTravelMidway(sender, e);
    }
    private void onFadeInCompleted(object sender, EventArgs e)
    {
        onZoneTravelCompleted(sender, e);
    }

    //ZONE TRAVEL CALLBACKS
    private void onZoneTravelMidway(object sender, EventArgs e)
    {
        // AI sequences are aborted before any zone change.
        Main.Instance.GameManager.AiManager.AbortAllSequences();
        // Without a pause the zone switch runs before the midway callback, so that callback
        // already sees the new zone; with a pause the callback runs while the screen is still
        // faded out.
        if(!CurTravelInfo.PauseOnMidway) ZoneTravel_Resume();
        if(travelCallback_Midway != null)
        {
            travelCallback_Midway.Invoke(this, e);
            // Cleared after the call so it fires once per travel.
            travelCallback_Midway = null;
        }
    }
    private void onZoneTravelCompleted(object sender, EventArgs e)
    {
        // Releases the input lock placed by ZoneTravel_Start under this GameObject.
        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(gameObject);
        if(travelCallback_Completed != null)
        {
            travelCallback_Completed.Invoke(this, e);
            travelCallback_Completed = null;
        }
    }

    //
    public TravelInformation CurTravelInfo
    {
        get{
            return _curTravelInfo;
        }
        private set{
            _curTravelInfo = value;
        }
    }

    //INPUT CONSTRAINTS---
    public class InputConstraintsManagement
    {
        /// <summary>
        /// Per-requester constraints keyed by Unity object; a repeat request from the same object
        /// replaces its earlier entry.
        /// </summary>
        private Dictionary<UnityEngine.Object, InputManagement.InputConstraints> requestsInvokersDict = new Dictionary<UnityEngine.Object, InputManagement.InputConstraints>();
        /// <summary>
        /// Only one global request is kept; a newer Global request replaces it, and ClearRequesters
        /// leaves it in place.
        /// </summary>
        private InputManagement.InputConstraints globalRequest;

        public InputConstraintsManagement()
        {
            
        }

        /// <summary>
        /// Global-scope constraints go to the single global slot, all others to the requester's
        /// entry; the merged result is recomputed right away.
        /// </summary>
        public void AddRequest(UnityEngine.Object requestFrom, InputManagement.InputConstraints constraints)
        {
            if(constraints.Scope == InputManagement.InputConstraints.ConstraintScopeEnum.Global)
            {
                globalRequest = constraints;
            }
            else
            {
                if(!requestsInvokersDict.ContainsKey(requestFrom))
                {
                    requestsInvokersDict.Add(requestFrom, constraints);
                }

                //OVERRIDE PREVIOUS STUFF
                requestsInvokersDict[requestFrom] = constraints;
            }
            
            Debug.Log("<color=green>ADD/MODIFY</color> InputConstraints from: " + requestFrom + " " + requestFrom.GetHashCode() + " (<color=green>" + constraints.Scope + "</color>) - " + constraints.GetString());

            Update();
        }

        public void RemoveRequester(UnityEngine.Object requestFrom)
        {
            Debug.Log("<color=green>REMOVE</color> InputConstraints from: " + requestFrom + " " + requestFrom.GetHashCode());

            // Removing an unknown requester changes nothing but still recomputes.
            requestsInvokersDict.Remove(requestFrom);

            Update();
        }

        public void ClearRequesters()
        {
            requestsInvokersDict.Clear();

            Update();
        }

        /// <summary>
        /// Builds one flag set with a fixed priority: a camera fade forces three blocks, otherwise
        /// the OR of all per-object requests, and only when none exist the global request. Example:
        /// one requester blocking Cutscenes and another blocking CharactersMovement yields both
        /// bits, and the global request is ignored.
        /// </summary>
        public void Update()
        {
            InputManagement.InputConstraints.ConstraintTypeEnum constraints = InputManagement.InputConstraints.ConstraintTypeEnum.None;
            
            // During any camera fade the stored requests are not consulted at all.
            if(Main.Instance.CameraManager.GameCamera.IsFading())
            {
                Helpers.BitSet(ref constraints, InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement | InputManagement.InputConstraints.ConstraintTypeEnum.AnchorPoints | InputManagement.InputConstraints.ConstraintTypeEnum.Cutscenes);
            }
            else if(requestsInvokersDict.Count > 0)
            {
                //CLEAN UP UNITY OBJS REQUESTERS THAT WERE DESTROYED:
                foreach(KeyValuePair<UnityEngine.Object, InputManagement.InputConstraints> kvp in requestsInvokersDict.Where(x => x.Key == null && x.Value.Scope == InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj).ToList())
                {
                    // Unity's overloaded == reports destroyed objects as null, so this drops
                    // requesters destroyed without removing themselves; the ToList copy lets
                    // entries be removed while iterating.
                    requestsInvokersDict.Remove(kvp.Key);
                }

                //APPLY ALL REQUESTS CONSTRAINTS:
                foreach(KeyValuePair<UnityEngine.Object, InputManagement.InputConstraints> kvp in requestsInvokersDict)
                {
                    Helpers.BitSet(ref constraints, kvp.Value.Get());
                }
            }
            else
            {
                // Reached only when no fade is running and no per-object request exists.
                Helpers.BitSet(ref constraints, globalRequest.Get());
            }

            foreach(KeyValuePair<UnityEngine.Object, InputManagement.InputConstraints> kvp in requestsInvokersDict)
            {
                if(kvp.Key == null)
                {
                    Debug.LogError("NULL");
                }
                Debug.Log(">>>>>" + kvp.Key + " - " + kvp.Value.Scope);
            }


            // The input manager receives the merged flags; Zone.onInputBlockUpdated reads them
            // back for anchor points.
            Main.Instance.InputManager.SetAppliedConstraints(constraints);
        }
    }
    /// <summary>
    /// Each level owns its own manager, and LevelManagement forwards requests to the current
    /// level's one.
    /// </summary>
    public InputConstraintsManagement InputConstraintsManager = new InputConstraintsManagement();


    //------------------------
    [Serializable]
    public class TexturesConfiguration
    {
        /// <summary>
        /// Inspector-assigned sprite sets, grouped by use.
        /// </summary>
        public ExaminationConfiguration Examination;
        public MiscConfiguration        Misc;

        [Serializable]
        public class ExaminationConfiguration
        {
            public Sprite[] Sprites;
        }

        [Serializable]
        public class MiscConfiguration
        {
            public Sprite[] Sprites;
        }
    }
}
