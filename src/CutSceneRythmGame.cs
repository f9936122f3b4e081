/*
 * Runs a tap-to-the-beat mini-game inside a timeline cutscene. Notes and their tap zones are
 * recycled through pools, and levels made of sequences emit them on a timer. Taps are raycast onto
 * tap zones, and each hit adds to the current sequence's score. Once a sequence reaches its
 * target, the timeline resumes and CurSequenceIndex advances, which begins the next sequence and
 * shows its subtitle. Init must run before Execute and StartGame, and Update drives input and
 * emission only while gameIsRunning is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.UI;
using System;

public class CutSceneRythmGame : CutSceneBase
{
    /// <summary>
    /// Visual settings handed to every emitted note; Sequence.Emit always passes the first entry of
    /// NotesConfigTemplates.
    /// </summary>
    [Serializable]
    public class NotesConfigurationTemplate
    {
        public Texture2D Texture;
        public Texture2D TextureGlow;
    }
    [Serializable]   
    public class EmissionManagement
    {
        /// <summary>
        /// Recycles notes (one stack per note type) and tap zones (one shared stack). Stored
        /// instances sit under Container_Stored, which Init deactivates, so anything pushed back is
        /// hidden by being reparented there.
        /// </summary>
        [Serializable]
        public class NotesPoolManagement
        {
            public enum RythmNoteTypeEnum
            {
                Tap,
			}

            public NotesConfigurationTemplate[] NotesConfigTemplates;
            public RythmNote RythmNoteTap_Prefab;
            public RythmNoteTapZone RythmNoteTapZone_Prefab;
            Dictionary<RythmNoteTypeEnum, Stack<RythmNote>> notesPoolDict;
            Stack<RythmNoteTapZone> notesTapZoneStack;
            public Transform Container_Stored;

            CutSceneRythmGame linkedCutSceneRythmGame;

            /// <summary>
            /// Init must run once before any Pop or Push, because both index into the dictionary
            /// and stack it creates.
            /// </summary>
            public void Init(CutSceneRythmGame cutScene)
            {
                linkedCutSceneRythmGame = cutScene;

                notesPoolDict = new Dictionary<RythmNoteTypeEnum, Stack<RythmNote>>();
                notesTapZoneStack = new Stack<RythmNoteTapZone>();

                // Instances are built while Container_Stored is still active, and the container is
                // switched off only afterwards.
                GenerateInstances();

                Container_Stored.gameObject.SetActive(false);
            }

            public void GenerateInstances()
            {               
                // Dictionary.Add throws on a key it already holds, so GenerateInstances can only
                // run once per fresh dictionary, which Init provides.
                foreach (var noteType in Helpers.EnumGetIterator<RythmNoteTypeEnum>())
                {
                    notesPoolDict.Add(noteType, new Stack<RythmNote>());

                    // Prewarms ten notes and ten tap zones per note type; with Tap as the only
                    // type, that is ten of each.
                    for (var i = 0; i < 10; i++)
                    {
                        RythmNote note = createNote(noteType);
                        Push(note);

                        RythmNoteTapZone tapZone = createTapZone();
                        Push(tapZone);
                    }
                }
            }
           
            /// <summary>
            /// Falls back to building a new note when the type's stack is empty, so the pool grows
            /// on demand instead of failing. The note is reparented to the given parent, which Emit
            /// supplies as the playing container.
            /// </summary>
            public RythmNote Pop(RythmNoteTypeEnum noteType, Transform parent)
            {
                RythmNote note = null;
                if(notesPoolDict[noteType].Count <= 0)
                {
                    note = createNote(noteType);
                }
                else
                {
                    note = notesPoolDict[noteType].Pop();
                }

                if (note != null)
                {
                    note.transform.SetParent(parent, false);
                }

                return note;
            }

            /// <summary>
            /// Same grow-on-empty rule as the note Pop, but with one stack for all tap zones.
            /// </summary>
            public RythmNoteTapZone Pop(Transform parent)
            {
                RythmNoteTapZone tapZone = null;
                if (notesTapZoneStack.Count <= 0)
                {
                    tapZone = createTapZone();
                }
                else
                {
                    tapZone = notesTapZoneStack.Pop();
                }

                if (tapZone != null)
                {
                    tapZone.transform.SetParent(parent, false);
                }

                return tapZone;
            }

            /// <summary>
            /// The stack is chosen by the note's own NoteType, so that type must already have a key
            /// created by GenerateInstances.
            /// </summary>
            public void Push(RythmNote note)
            {
                notesPoolDict[note.NoteType].Push(note);

                note.transform.SetParent(Container_Stored, false);
            }

            public void Push(RythmNoteTapZone tapZone)
            {
                notesTapZoneStack.Push(tapZone);

                tapZone.transform.SetParent(Container_Stored, false);
            }

            /// <summary>
            /// Passed to RythmNote.Create as the disposal callback, so a note released by its owner
            /// goes back into its pool.
            /// </summary>
            void onNoteDisposed(object o, EventArgs args)
            {
                Push(o as RythmNote);
            }

            /// <summary>
            /// Disposal callback for tap zones, returning them to the shared stack.
            /// </summary>
            void onTapZoneDisposed(object o, EventArgs args)
            {
                Push(o as RythmNoteTapZone);
            }

            /// <summary>
            /// Maps the note type to its prefab; with only Tap defined, RythmNoteTap_Prefab is
            /// always used.
            /// </summary>
            RythmNote createNote(RythmNoteTypeEnum noteType)
            {
                RythmNote prefab = null;
                switch (noteType)
                {
                    case RythmNoteTypeEnum.Tap: prefab = RythmNoteTap_Prefab; break;
				}

                RythmNote note = RythmNote.Create(linkedCutSceneRythmGame, prefab, onNoteDisposed);
                // The trail is switched off on a fresh note, so it doesn't draw while stored or
                // before it is emitted.
                note.Trail.emitting = false;
                note.transform.SetParent(Container_Stored, false);
                return note;
            }

            RythmNoteTapZone createTapZone()
            {
                RythmNoteTapZone tapZone = RythmNoteTapZone.Create(RythmNoteTapZone_Prefab, onTapZoneDisposed);
                tapZone.transform.SetParent(Container_Stored, false);
                return tapZone;
            }
        }

        /// <summary>
        /// One difficulty setup of the game: a list of sequences that play in turn, driven by the
        /// owning CutSceneRythmGame's CurSequenceIndex.
        /// </summary>
        [Serializable]
        public class Level
        {
            /// <summary>
            /// Seconds a note takes to travel to its tap zone, before the sequence's
            /// DurationMultiplier is applied.
            /// </summary>
            public float NoteDuration = 2f;
            /// <summary>
            /// Base seconds between emitted note groups, also scaled by DurationMultiplier.
            /// </summary>
            public float NoteGroupInterval = 1f;
            /// <summary>
            /// Sum of every sequence's NotesToUnlock, filled in by
            /// Editor_CalculateEmissionsDuration. HasFinished compares NotesPassed against it.
            /// </summary>
            public int TotalNotesToEmit;            
            public float NotesPassed;
            public Sequence[] Sequences;

            [NonSerialized]
            CutSceneRythmGame.EmissionManagement linkedEmissionManager;
            float lastEmissionTime;

            public void Init(CutSceneRythmGame.EmissionManagement emissionManager)
            {
                linkedEmissionManager = emissionManager;

                for (var i = 0; i < Sequences.Length; i++)
                {
                    Sequences[i].Init(this, i);
                }
            }

            public void Begin()
            {
                NotesPassed = 0;

                for (var i = 0; i < Sequences.Length; i++)
                {
                    Sequences[i].Unlocked = false;
                }
            }

            /// <summary>
            /// Emits for the sequence at the game's current index and stops once that sequence is
            /// flagged Unlocked. For example, an interval of 1 and a multiplier of 0.8 give one
            /// group every 0.8 seconds.
            /// </summary>
            public void DoUpdate()
            {
                Sequence sequence = Sequences[linkedEmissionManager.linkedCutSceneRythmGame.CurSequenceIndex];

                if (!sequence.Unlocked)
                {
                    // Begin doesn't reset lastEmissionTime, so the first group goes out on the
                    // first frame where the gap since the last emission already exceeds the
                    // interval.
                    if(Time.time - lastEmissionTime >= NoteGroupInterval * sequence.DurationMultiplier)
                    {
                        sequence.Emit();
                        lastEmissionTime = Time.time;
                    }                    
                }
            }

            public int GetTotalSequences()
            {
                return Sequences.Length;
            }

            /// <summary>
            /// Splits the total duration equally between sequences and sums their unlock targets.
            /// For example, 120 seconds over 4 sequences gives each sequence 30 seconds.
            /// </summary>
            public void Editor_CalculateEmissionsDuration(float totalGameDuration)
            {
                float sequenceDuration = totalGameDuration / Sequences.Length;
                TotalNotesToEmit = 0;

                for (var i = 0; i < Sequences.Length; i++)
                {
                    Sequence sequence = Sequences[i];
                    // Index is set before the per-sequence calculation because that calculation
                    // derives DurationMultiplier from it.
                    sequence.Index = i;
                    sequence.Editor_CalculateEmissionsDuration(this, sequenceDuration);
                    TotalNotesToEmit += sequence.NotesToUnlock;
                }
            }

            /// <summary>
            /// Returns null for an index at or past the end, so callers must stay within the
            /// sequence count.
            /// </summary>
            public Sequence GetSequence(int index)
            {
                if(index < Sequences.Length)
                {
                    return Sequences[index];
                }
                return null;
            }

            public void BeginSequence(int index)
            {
                GetSequence(index).Begin();
            }

            public bool HasFinished()
            {
                return NotesPassed >= TotalNotesToEmit;
            }

            /// <summary>
            /// A stage of a level: emits groups from its patterns until the summed worth of its
            /// successful taps reaches NotesToUnlock.
            /// </summary>
            [Serializable]
            public class Sequence
            {
                public bool RandomPattern = true;
                public int Index;
                public RythmNoteEmissionPattern[] EmissionPatterns;
                public int NotesToUnlock;
                public float DurationMultiplier = 1f;

                int curPatternSuccessionIndex;
                int singleNotesEmitted;
                [NonSerialized]
                public float NotesClickedSuccess;
                [NonSerialized]
                Level linkedLevel;
                /// <summary>
                /// Order in which EmissionPatterns are used; each entry is an index into
                /// EmissionPatterns.
                /// </summary>
                int[] patternSuccessionArr;
                [NonSerialized]
                public bool Unlocked;

                public void Init(Level level, int index)
                {
                    linkedLevel = level;
                    Index = index;

                    foreach (var pattern in EmissionPatterns)
                    {
                        pattern.Init();                        
                    }

                    generateSuccession(RandomPattern);
                }

                /// <summary>
                /// Resets the counters, the pattern position and every pattern, then reorders the
                /// succession, so each start of a sequence can use a new random order.
                /// </summary>
                public void Begin()
                {
                    singleNotesEmitted = 0;
                    NotesClickedSuccess = 0;
                    curPatternSuccessionIndex = 0;

                    foreach (var pattern in EmissionPatterns)
                    {
                        pattern.Begin();
                    }

                    generateSuccession(RandomPattern);
                }

                public void Emit()
                {
                    int patternIndex = patternSuccessionArr[curPatternSuccessionIndex];
                    // GetCoupleGroup may return null, in which case nothing is emitted and the
                    // emission time still advances in Level.DoUpdate.
                    RythmNoteEmissionCoupleGroup coupleGroup = EmissionPatterns[patternIndex].GetCoupleGroup(this);

                    if (coupleGroup != null)
                    {
                        linkedLevel.linkedEmissionManager.Emit(
                            linkedLevel.linkedEmissionManager.NotesPoolManager.NotesConfigTemplates[0], 
                            NotesPoolManagement.RythmNoteTypeEnum.Tap, 
                            coupleGroup, 
                            linkedLevel.NoteDuration * DurationMultiplier
                        );
                        // Counts individual notes, one per couple in the group.
                        singleNotesEmitted += coupleGroup.GetCouples().Length;
                    }
                }

                public void AddClickedNoteSuccess(float worth)
                {
                    this.NotesClickedSuccess += worth;
                }

                /// <summary>
                /// Moves to the next pattern in the succession and wraps around: with 3 patterns,
                /// position 2 goes back to 0.
                /// </summary>
                public void PatternFinished(RythmNoteEmissionPattern rythmNoteEmissionPattern)
                {
                    curPatternSuccessionIndex++;
                    curPatternSuccessionIndex = curPatternSuccessionIndex % EmissionPatterns.Length;
                }

                public bool HasUnlocked()
                {
                    return NotesClickedSuccess >= NotesToUnlock;
                }

                /// <summary>
                /// The identity order 0..n-1 is rebuilt only when the array is missing or its
                /// length no longer matches the patterns. The shuffle works in place, so each
                /// shuffle starts from the previous order.
                /// </summary>
                void generateSuccession(bool random)
                {        
                    if(patternSuccessionArr == null || patternSuccessionArr.Length != EmissionPatterns.Length)
                    {
                        patternSuccessionArr = new int[EmissionPatterns.Length];
                        for (var j = 0; j < patternSuccessionArr.Length; j++)
                        {
                            patternSuccessionArr[j] = j;
                        }
                    }

                    if (random)
                    {                       
                        // The System.Random seed is taken from UnityEngine.Random, so the order
                        // follows Unity's random state.
                        MyExtensions.Shuffle(new System.Random(UnityEngine.Random.Range(0, int.MaxValue)), patternSuccessionArr);
                    }
                }

                public void Editor_CalculateEmissionsDuration(Level level, float duration)
                {
                    // Uses the DurationMultiplier from before the update a few lines down, so a
                    // changed multiplier shows up here on the next validation. For example, 30
                    // seconds at an interval of 1 and a multiplier of 0.8 gives
                    // Mathf.RoundToInt(37.5), which is 38.
                    NotesToUnlock = Mathf.RoundToInt(duration / (level.NoteGroupInterval * DurationMultiplier));
                    // Clamped so every sequence needs at least one successful group, even when its
                    // time slice is shorter than one interval.
                    if(NotesToUnlock < 1)
                    {
                        NotesToUnlock = 1;
                    }

                    // Later sequences get faster by an equal share of 0.4. With 4 sequences each
                    // step is 0.1, so index 0 gets 1.0 and index 3 gets 0.7.
                    float reduceTotal = 0.4f;
                    float reduceEach = reduceTotal / level.Sequences.Length;
                    DurationMultiplier = 1f - (reduceEach * Index);
                }
            }
        }

        private CutSceneRythmGame linkedCutSceneRythmGame;
        public NotesPoolManagement NotesPoolManager;
        public Transform Container_NotesPlaying;
        public Level[] Levels;

        RythmNoteEmissionPattern[] emissionPatternDefinitions;

        int curLevelIndex;
        float startTime;

        public void Init(CutSceneRythmGame rythmGame)
        {
            this.linkedCutSceneRythmGame = rythmGame;
            // The true argument includes inactive children, so pattern components on disabled
            // objects are found too.
            this.emissionPatternDefinitions = rythmGame.GetComponentsInChildren<RythmNoteEmissionPattern>(true);
            NotesPoolManager.Init(linkedCutSceneRythmGame);

            foreach (var level in Levels)
            {
                level.Init(this);
            }
        }

        /// <summary>
        /// Stores the level index that GetCurLevel, DoUpdate and AddNoteClickedSucces use
        /// afterwards, then resets that level.
        /// </summary>
        public void Begin(int rythmGameLevelIndex)
        {
            startTime = Time.time;
            curLevelIndex = rythmGameLevelIndex;
            GetCurLevel().Begin();
        }

        public Level GetCurLevel()
        {
            return Levels[curLevelIndex];
        }

        public void DoUpdate()
        {
            Levels[curLevelIndex].DoUpdate();
        }

        /// <summary>
        /// Each couple produces one note and one tap zone, both taken from the pools and parented
        /// to Container_NotesPlaying. The note travels from the couple's position to its Dest over
        /// the given duration, and the tap zone waits at Dest.
        /// </summary>
        public void Emit(CutSceneRythmGame.NotesConfigurationTemplate noteConfigTemplate, NotesPoolManagement.RythmNoteTypeEnum noteType, RythmNoteEmissionCoupleGroup coupleGroup, float duration)
        {
            RythmNoteEmissionCouple[] couples = coupleGroup.GetCouples();
            // Splits one point across the group: with 4 couples, each tap zone is worth 0.25.
            float worth = 1f / couples.Length;

            for (var i = 0; i < couples.Length; i++)
            {
                RythmNote note = NotesPoolManager.Pop(noteType, Container_NotesPlaying);
                RythmNoteTapZone tapZone = NotesPoolManager.Pop(Container_NotesPlaying);
                note.Emit(noteConfigTemplate, tapZone, couples[i].transform.position, couples[i].Dest.position, duration);
                tapZone.Spawn(note, couples[i].Dest.position, worth, duration);
            }
        }

        public void Editor_CalculateEmissionsDuration(float musicDuration)
        {
            foreach (var level in Levels)
            {
                level.Editor_CalculateEmissionsDuration(musicDuration);
            }
        }

        /// <summary>
        /// Credits the sequence at the game's current index, not the sequence the note was emitted
        /// from.
        /// </summary>
        public void AddNoteClickedSucces(float worth)
        {
            Levels[curLevelIndex].Sequences[linkedCutSceneRythmGame.CurSequenceIndex].AddClickedNoteSuccess(worth);
        }

        /// <summary>
        /// Calls StartDestroy only on children that carry a RythmNoteTapZone; other children of the
        /// playing container are not touched here.
        /// </summary>
        public void DestroyRunningNotes()
        {
            for (var i = 0; i < Container_NotesPlaying.childCount; i++)
            {
                var tapZone = Container_NotesPlaying.GetChild(i).GetComponent<RythmNoteTapZone>();
                if (tapZone != null)
                {
                    tapZone.StartDestroy();
                }
            }
        }
    }

    /// <summary>
    /// Total length fed to Editor_CalculateEmissionsDuration by OnValidate.
    /// </summary>
    public float MusicDuration;
    public EmissionManagement EmissionManager;
    /// <summary>
    /// Timeline time jumped to by SkipToEnd.
    /// </summary>
    public float SkipTimelineTime = 41;

    /// <summary>
    /// Starts at -1 so the first assignment of any valid index counts as a change.
    /// </summary>
    int prevSequenceIndex = -1;
    int _curSequenceIndex;
    /// <summary>
    /// Assigning a new index begins that sequence in the current level and shows its subtitle,
    /// taken from the slide subtitles configured for this game level. Setting the same index again
    /// only stores it.
    /// </summary>
    public int CurSequenceIndex
    {
        get => _curSequenceIndex;
        set
        {           
            if(value != prevSequenceIndex)
            {
                EmissionManager.GetCurLevel().BeginSequence(value);
                // A duration of 0 is passed to showMessageSmall together with the scaled
                // typewriter mode.
                SlideShowImg_SetText(
                            Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[rythmGameLevelIndex].RythmGameConfig.SlidesSubtitlesConversations[value],
                            0,
                            TypeWriter.TimeModeEnum.Scaled
                        );
            }         
            _curSequenceIndex = value;

            prevSequenceIndex = value;
        }
    }    

    public Transform Container_SlidesImages;
    public GuiProgressCircular ProgressUI;

    /// <summary>
    /// The time the player started to play the rythm game.
    /// </summary>
    [NonSerialized]
    public float GameStartTime;

    /// <summary>
    /// Game level index received in Execute; it selects the configuration for music, conversations,
    /// subtitles and saved progress.
    /// </summary>
    int rythmGameLevelIndex = -1;
    bool gameIsRunning;

    public Text Text_BigMessage;
    public TMPro.TextMeshProUGUI Text_SmallMessage;
    float showMessageBigStartTime;
    float showMessageBigDuration;
    float showMessageSmallStartTime;
    float showMessageSmallDuration;

    /// <summary>
    /// Reused hit buffer for a single ray; it holds four zones, so one ray may hit no more than
    /// four tap zones.
    /// </summary>
    RythmNoteTapZone[] tappedZonesArr = new RythmNoteTapZone[4];
    int layerMask;

    int totalSequences;

    public override void Init()
    {
        base.Init();
        EmissionManager.Init(this);
        // Bit mask for the "RythmTap" layer only, so tap raycasts ignore every other collider.
        layerMask = 1 << LayerMask.NameToLayer("RythmTap");
    }

    /// <summary>
    /// The level index is stored before base.Execute. The game is left stopped until StartGame,
    /// with the continue button and both messages hidden.
    /// </summary>
    public override void Execute(int levelIndex, [Optional, DefaultParameterValue(null)] CutSceneBase cutSceneResumeOnFinish, UnityEngine.Object[] objs)
    {
        this.rythmGameLevelIndex = levelIndex;
        base.Execute(levelIndex, cutSceneResumeOnFinish, objs);
        CutScene_BtnContinue(false);

        Text_BigMessage.enabled = false;
        Text_SmallMessage.enabled = false;
        gameIsRunning = false;

        SlidesAcquire(objs);
        SlidesHide();
        UpdateProgress();
    }

    /// <summary>
    /// Keeps the container active but hides each slide image; they are shown again elsewhere.
    /// </summary>
    public void SlidesHide()
    {
        Container_SlidesImages.gameObject.SetActive(true);
        for(var i = 0; i < Container_SlidesImages.childCount; i++)
        {
            Container_SlidesImages.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Child i takes objs[i], so objs needs at least as many entries as there are slide children.
    /// An entry that isn't a Sprite leaves that image with no sprite.
    /// </summary>
    public void SlidesAcquire(UnityEngine.Object[] objs)
    {
        if (objs != null)
        {
            for (var i = 0; i < Container_SlidesImages.childCount; i++)
            {
                Container_SlidesImages.GetChild(i).GetComponent<Image>().sprite = objs[i] as Sprite;
            }
        }
    }

    /// <summary>
    /// prevSequenceIndex is reset first so that assigning 0 always triggers the setter's begin and
    /// subtitle logic. totalSequences is read before UpdateProgress uses it for the progress label.
    /// </summary>
    public void StartGame()
    {
        prevSequenceIndex = -1;
        CurSequenceIndex = 0;
        totalSequences = EmissionManager.GetCurLevel().GetTotalSequences();
        UpdateProgress();

        GameStartTime = Time.time;
        gameIsRunning = true;
        // Emission always begins level 0 of EmissionManager.Levels, whatever index Execute
        // received.
        EmissionManager.Begin(0);
        CutScene_BtnContinue(true);
    }

    /// <summary>
    /// Stopping the running flag halts input and emission in Update; notes already in flight are
    /// told to destroy themselves.
    /// </summary>
    public void StopGame()
    {
        gameIsRunning = false;
        EmissionManager.DestroyRunningNotes();
    }

    /// <summary>
    /// The timeline stays paused until the title conversation reports completion through
    /// onTitleCompleted.
    /// </summary>
    public void ShowTitle()
    {
        Timeline_PlayControl(CommandsDispatching.TimelinePlayStatusEnum.Pause);

        Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(onTitleCompleted);
        Main.Instance.GuiManager.Dialogue_StartConversation
        (
            Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[rythmGameLevelIndex].RythmGameConfig.ConversationName_Title,
            0,
            GuiManagement.DialogConversationUiTypeEnum.Overlay,
            GuiManagement.DialogConversationUiControlType.UserInput
        );
    }

    void onTitleCompleted (object sender, EventArgs e)
    {
        Timeline_PlayControl(CommandsDispatching.TimelinePlayStatusEnum.Resume);
    }

    /// <summary>
    /// Every button index leads to the same skip.
    /// </summary>
    protected override void onBtnClicked(int btnIndex)
    {
        SkipToEnd();
    }

    /// <summary>
    /// Director.Evaluate applies the jumped-to time at once instead of waiting for the next
    /// director update.
    /// </summary>
    public void SkipToEnd()
    {
        StopGame();
        Timeline_PlayControl(CommandsDispatching.TimelinePlayStatusEnum.Resume);
        Timeline_GotoTime(SkipTimelineTime, false);
        Director.Evaluate();
        CutScene_BtnContinue(false);
    }

    public void MusicPlay()
    {
        Main.Instance.AudioManager.PlayMusic(Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[rythmGameLevelIndex].RythmGameConfig.MusicName, 0, false, true);
    }

    /// <summary>
    /// Unity calls this in the editor when inspector values change, so unlock targets and speed
    /// multipliers follow MusicDuration.
    /// </summary>
    void OnValidate()
    {
        EmissionManager.Editor_CalculateEmissionsDuration(MusicDuration);
    }

    void handleTapCollisions(Ray screenToWorldRay)
    {
        // Returns every collider on the layer along the ray, up to a distance of 800, so
        // overlapping zones are all collected before one is chosen.
        RaycastHit2D[] rayCasts = Physics2D.GetRayIntersectionAll(screenToWorldRay, 800, layerMask);

        int tappedQuantity = 0;
        for (var i = 0; i < rayCasts.Length; i++)
        {
            var tapZone = rayCasts[i].collider.GetComponent<RythmNoteTapZone>();
            if (tapZone != null)
            {
                tappedZonesArr[tappedQuantity++] = tapZone;
            }
        }

        RythmNoteTapZone finalTappedZone = null;
        float latestEndTime = 0;
        // When zones overlap, the one with the latest EndTime wins, so a single tap scores only
        // one zone. latestEndTime starts at 0, so a zone whose EndTime is 0 or less is never
        // picked.
        for (var i = 0; i < tappedQuantity; i++)
        {
            var tapZone = tappedZonesArr[i];

            if (tapZone.EndTime > latestEndTime)
            {
                finalTappedZone = tapZone;
                latestEndTime = tapZone.EndTime;
            }
        }

        if (finalTappedZone != null)
        {
            OnNoteTapZoneClicked(finalTappedZone);
        }
    }

    /// <summary>
    /// On touch devices every touch that began this frame is tested separately, so several fingers
    /// can hit different zones at once; otherwise only a left-click press counts. Input is handled
    /// before emission within the same frame.
    /// </summary>
    void Update()
    {
        if (gameIsRunning)
        {
            //Touch Screen            
            if (Input.touchSupported)
            {
                var touches = Main.Instance.InputManager.GetMultiTouches();
                for (var i = 0; i < touches.Length; i++)
                {
                    if (touches[i].phase == TouchPhase.Began)
                    {
                        handleTapCollisions(Main.Instance.CameraManager.GameCamera.CameraObj.ScreenPointToRay(touches[i].position));
                    }
                }
            }
            //Desktop
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    handleTapCollisions(Main.Instance.CameraManager.GameCamera.CameraObj.ScreenPointToRay(Input.mousePosition));
                }
            }
        }

        if (gameIsRunning)
        {
            EmissionManager.DoUpdate();
        }
    }

    public enum NoteResult
    {
        None,
        Missed,
        Fail,
        Success
    }
    /// <summary>
    /// Does nothing when the game is stopped or the zone was already clicked. Otherwise it applies
    /// Success, crediting the zone's worth, when a note is over the zone, and Fail when none is.
    /// </summary>
    public void OnNoteTapZoneClicked(RythmNoteTapZone tapZone)
    {
        NoteResult result = NoteResult.Fail;

        if (gameIsRunning && !tapZone.ClickedOnce)
        {
            if (tapZone.HasNoteOver())
            {
                result = NoteResult.Success;
                
                EmissionManager.AddNoteClickedSucces(tapZone.Worth);
            }

            tapZone.ApplyResult(result);
        }
    }
    
    /// <summary>
    /// Shows the current sequence's fill and a label built from the current index, so the first
    /// sequence of four reads "0 / 4". For example, 7.5 successes against a target of 30 fill 0.25
    /// of the circle.
    /// </summary>
    public void UpdateProgress()
    {    
        var level = EmissionManager.GetCurLevel();
        var sequence = level.GetSequence(CurSequenceIndex);

        ProgressUI.SetProgressValue(sequence.NotesClickedSuccess / (float)sequence.NotesToUnlock);
        ProgressUI.SetProgressText(CurSequenceIndex + " / " + totalSequences);

        //Has finished
        bool hasFinished = false;
        // The finished check only applies while running. If the level has finished, this call
        // skips the unlock step and goes to SkipToEnd.
        if (gameIsRunning && level.HasFinished())
        {
            hasFinished = true;
        }
        else
        {
            //Unlocked a sequence
            if (sequence.HasUnlocked())
            {
                // The Unlocked flag stops repeat calls from advancing more than once. Incrementing
                // CurSequenceIndex runs the setter, which begins the next sequence, while sequence
                // still refers to the one just completed.
                if(!sequence.Unlocked)
                {
                    //Resume finished timeline
                    Timeline_PlayControl(CommandsDispatching.TimelinePlayStatusEnum.Resume);
                    ProgressUI.StartParticleFx_0();
                    CurSequenceIndex++;
                }
            }
        }

        // Flags the completed sequence, which stops Level.DoUpdate from emitting for it and counts
        // as an unlocked image in ShowFinalScoreMsg.
        if (sequence.HasUnlocked())
        {
            sequence.Unlocked = true;
        }

        if (hasFinished)
        {
            SkipToEnd();
        }
    }

    /// <summary>
    /// Show a message that covers the whole game screen
    /// </summary>
    public void ShowMessageBig(string text, float duration = 3)
    {
        // Restarts the Show animation and, if present, the typewriter on the big text; the start
        // time and duration are stored alongside.
        Text_BigMessage.GetComponent<Animator>().Play("Show");
        Text_BigMessage.text = text;

        TypeWriter typeWriter = Text_BigMessage.GetComponent<TypeWriter>();
        if (typeWriter != null)
        {
            typeWriter.OriginalText = text;
            typeWriter.Play(TypeWriter.TimeModeEnum.Scaled);
        }

        showMessageBigStartTime = Time.time;
        showMessageBigDuration = duration;
    }

    public void StartHideMessageBigAnim()
    {
        Text_BigMessage.GetComponent<Animator>().Play("Hide");
    }

    /// <summary>
    /// Counts the sequences flagged Unlocked and publishes that count and the total to Dialogue
    /// System Lua variables before starting the final score conversation.
    /// </summary>
    public void ShowFinalScoreMsg()
    {
        int unlockedSlidesImgs = 0;
        var levelConfig = EmissionManager.GetCurLevel();
        for (var i = 0; i < levelConfig.Sequences.Length; i++)
        {
            unlockedSlidesImgs += levelConfig.Sequences[i].Unlocked ? 1 : 0;
        }
        PixelCrushers.DialogueSystem.DialogueLua.SetVariable("rythmGameUnlockedImages", unlockedSlidesImgs);
        PixelCrushers.DialogueSystem.DialogueLua.SetVariable("rythmGameTotalImages", totalSequences);

        Dialogue_StartConversation(
            Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[rythmGameLevelIndex].RythmGameConfig.ConversationName_FinalScore,
            0,
            GuiManagement.DialogConversationUiTypeEnum.Overlay,
            Color.black, 0, false);

        var progressVar = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GetVariable(GameProgressManagement.VariableEnum.RythmGame);
        // Saves only an improvement on this level's stored best: 3 against a stored 2 saves, while
        // 3 against a stored 3 does not.
        if (unlockedSlidesImgs > progressVar.Values[rythmGameLevelIndex].FloatValue)
        {
            progressVar.Values[rythmGameLevelIndex].FloatValue = unlockedSlidesImgs;
            Main.Instance.GameManager.GameProgressManager.SaveGameStatus();
        }
    }

    /// <summary>
    /// An empty or null conversation name still calls showMessageSmall, with an empty string, which
    /// blanks the small message.
    /// </summary>
    public void SlideShowImg_SetText(string conversationName, float duration, TypeWriter.TimeModeEnum timeMode = TypeWriter.TimeModeEnum.Scaled)
    {
        string text = string.Empty;
        if (!string.IsNullOrEmpty(conversationName))
        {
            text = Main.Instance.GuiManager.Dialogue_GetConversationText(conversationName, 0);
        }
        showMessageSmall(text, duration, timeMode);
    }

    /// <summary>
    /// Show a message that is located at the game screen bottom
    /// </summary>
    void showMessageSmall(string text, float duration = 3, TypeWriter.TimeModeEnum timeMode = TypeWriter.TimeModeEnum.Scaled)
    {
        // Enables the text and replays Show each time, so a new subtitle restarts the animation
        // and the typewriter even when one is already visible.
        Text_SmallMessage.text = text;
        Text_SmallMessage.enabled = true;
        Text_SmallMessage.GetComponent<Animator>().Play("Show");

        TypeWriter typeWriter = Text_SmallMessage.GetComponent<TypeWriter>();
        if (typeWriter != null)
        {
            typeWriter.OriginalText = text;
            typeWriter.Play(timeMode);
        }
        
        showMessageSmallStartTime = Time.time;
        showMessageSmallDuration = duration;
    }

    /// <summary>
    /// Only plays the Hide animation; the text component is left enabled.
    /// </summary>
    public void StartHideMessageSmallAnim()
    {
        Text_SmallMessage.GetComponent<Animator>().Play("Hide");
    }
}
