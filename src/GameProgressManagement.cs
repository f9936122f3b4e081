/*
 * Stores the game's progress variables and reacts when they change. GameStatus keeps a default and
 * a current dictionary of ProgressVariable entries keyed by VariableEnum, and it saves the current
 * one as JSON in PlayerPrefs under one key. SetVariable writes a variable's first value and, by
 * default, re-evaluates both this manager's arrangement groups and the current zone's arrangement
 * manager. Each ArrangementGroup folds boolean variables into a result. When that result changes,
 * or when evaluation is forced, the group runs its TRUE or FALSE transform blenders and events,
 * then applies the blend data gathered in a dictionary shared by all groups of one
 * ProgressArrangementManagement.
 */
using Dalsato.TimelineTransformBlender;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameProgressManagement : CommandsDispatching
{
    [SerializeField] public ProgressArrangementManagement ProgressArrangementManager;

    [SerializeField] public GameStatus CurGameStatus;


    /// <summary>
    /// The base Awake runs first. Then each arrangement group is linked to this manager and the
    /// shared blend dictionary is filled, so Evaluate can be called once Awake has finished.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        ProgressArrangementManager.Init();
    }



    /// <summary>
    /// This fills the current dictionary from the defaults without touching PlayerPrefs. Unlike
    /// Clear, it leaves the stored save in place.
    /// </summary>
    public void UseDefaultGameStatus() {
        CurGameStatus.CreateCurDictionaryFromDefault();
    }
    public void LoadGameStatus() {
        CurGameStatus.Load();
    }
    public void SaveGameStatus() {
        CurGameStatus.Save();
    }

    /// <summary>
    /// This manager's own groups are forced, so each one reruns its TRUE or FALSE branch on every
    /// call even when its result is unchanged. The current zone's arrangement manager is called
    /// without a force flag. A current level, section and zone must exist.
    /// </summary>
    public void Evaluate() {
        ProgressArrangementManager.Evaluate(true);
        Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.ProgressArrangementManager.Evaluate();
        
    }

    /// <summary>
    /// Only Values[0].BoolValue is written. Pass evaluate as false to batch several writes, then
    /// call Evaluate once afterwards.
    /// </summary>
    public void SetVariable(VariableEnum var, bool status, bool evaluate = true) {
        CurGameStatus.SetVariable(var, status);

        if (evaluate) Evaluate();
    }

    /// <summary>
    /// Only Values[0].FloatValue is written. The conditions in eval read BoolValue alone, so this
    /// write cannot change their outcome, although Evaluate still runs.
    /// </summary>
    public void SetVariable(VariableEnum var, float value, bool evaluate = true) {
        CurGameStatus.SetVariable(var, value);

        if (evaluate) Evaluate();
    }

    public GameStatus.ProgressVariable GetVariable(VariableEnum var) {
        return CurGameStatus.GetVariable(var);
    }



    [Serializable]
    public class ProgressArrangementManagement
    {
        [Serializable]
        public class ArrangementGroup
        {
            [Serializable]
            public class VariableConditionGroupConfig
            {
                public VariableConditionConfig[] Variables;
                public VariableConditionConfig.ConditionOperatorEnum GrpOperator;
            }
            [Serializable]
            public class VariableConditionConfig
            {
                public VariableEnum Variable;
                public ConditionOperatorEnum Operator;
                public bool Inverted;
                /// <summary>
                /// eval handles only none, AND and OR. For any other value the switch matches no
                /// case, so the running result stays as it was.
                /// </summary>
                public enum ConditionOperatorEnum { none, AND, OR, EQUAL, LESS, GREATER, LESSEQUAL, GREATEREQUAL, DIFFERENT, ODD, EVEN, GREATERANDODD, GREATERANDEVEN };
            }

            public enum VariableOperatorEnum { none, ADD, SUB, MUL, DIV };


            public VariableConditionGroupConfig[] VariableGroups;
#pragma warning disable 0649
            /// <summary>
            /// Set by Init. All groups of one manager point to the same
            /// ProgressArrangementManagement and therefore share its blend dictionary.
            /// </summary>
            [NonSerialized] private ProgressArrangementManagement linkedProgressArrangementManagement;
            /// <summary>
            /// A null value means the group has not been evaluated since Init, so the first
            /// Evaluate call always runs a branch.
            /// </summary>
            [NonSerialized] private bool? evaluatedLastResult = null;
            // One blend frame id per evaluation, counted across the arrangements sharing the blend data.
            private static long evaluationFrameId;
#pragma warning restore 0649
            [SerializeField] public Dalsato.TimelineEzEvents.TimelineEzEventsContainer TRUE_EzEvents;
            [SerializeField] public TimelineTransformBlenderContainer TRUE_TransformBlenders;

            [SerializeField] public Dalsato.TimelineEzEvents.TimelineEzEventsContainer FALSE_EzEvents;
            [SerializeField] public TimelineTransformBlenderContainer FALSE_TransformBlenders;


            /// <summary>
            /// Resetting evaluatedLastResult means a group that is initialized again acts on its
            /// next Evaluate. The TRUE and FALSE blenders of every group are given the same shared
            /// dictionary.
            /// </summary>
            public virtual void Init(ProgressArrangementManagement progressArrangementManagement) {

                linkedProgressArrangementManagement = progressArrangementManagement;
                evaluatedLastResult = null;

                TRUE_EzEvents.Init();
                FALSE_EzEvents.Init();
                TRUE_TransformBlenders.Init(linkedProgressArrangementManagement.targetTransformsBlendDataDict);
                FALSE_TransformBlenders.Init(linkedProgressArrangementManagement.targetTransformsBlendDataDict);
            }

            /// <summary>
            /// The group acts only on the first evaluation, on a change of result, or when forced.
            /// For example, false followed by false does nothing the second time, while false
            /// followed by true runs the TRUE blenders and events. The fresh result is returned
            /// even when no branch runs.
            /// </summary>
            public virtual bool Evaluate(bool force = false) {
                bool ret = eval();

                if (!evaluatedLastResult.HasValue || evaluatedLastResult.Value != ret || force) {
                    evaluatedLastResult = ret;
                    // This is a static counter shared by all groups of all managers. It is
                    // incremented only when a branch runs, so each acting evaluation passes a
                    // distinct frame id to ProcessBlenders.
                    long frameId = ++evaluationFrameId;

                    if (ret) {
                        for (int i = 0; i < TRUE_TransformBlenders.Blenders.Length; i++) {
                            // Each blender targets the Transform resolved from its first exposed
                            // reference. Blenders run before the events, and their data is applied
                            // only after the events fire.
                            Dalsato.TimelineTransformBlender.TimelineTransformBlenderHelper.ProcessBlenders(linkedProgressArrangementManagement.targetTransformsBlendDataDict, TRUE_TransformBlenders.Blenders[i], TRUE_TransformBlenders.Blenders[i].ObjectExposedReferenceManager.GetResolvedObject<Transform>(0), 1, 0, frameId);
                        }

                        TRUE_EzEvents.InvokeEvents();
                    }
                    else {
                        for (int i = 0; i < FALSE_TransformBlenders.Blenders.Length; i++) {
                            Dalsato.TimelineTransformBlender.TimelineTransformBlenderHelper.ProcessBlenders(linkedProgressArrangementManagement.targetTransformsBlendDataDict, FALSE_TransformBlenders.Blenders[i], FALSE_TransformBlenders.Blenders[i].ObjectExposedReferenceManager.GetResolvedObject<Transform>(0), 1, 0, frameId);

                        }

                        FALSE_EzEvents.InvokeEvents();
                    }

                    // Applied once, after whichever branch ran, so every blender processed above
                    // takes effect together.
                    Dalsato.TimelineTransformBlender.TimelineTransformBlenderHelper.ApplyBlendData(linkedProgressArrangementManagement.targetTransformsBlendDataDict);
                }

                return ret;
            }

            /// <summary>
            /// A left-to-right fold with no operator precedence. Each variable's Operator says how
            /// the next variable joins the running result, so the last variable's operator is never
            /// used, and groups fold the same way through GrpOperator. Example: A(AND) B(OR) C with
            /// A true, B false and C true gives true, then false, then true. An empty
            /// VariableGroups array yields true, and a group with no variables yields false.
            /// </summary>
            private bool eval() {
                if (VariableGroups.Length <= 0) return true;

                bool eval = false;
                VariableConditionConfig.ConditionOperatorEnum operatorGrp = VariableConditionConfig.ConditionOperatorEnum.none;
                foreach (var group in VariableGroups) {
                    bool evalGroup = false;
                    VariableConditionConfig.ConditionOperatorEnum operatorVar = VariableConditionConfig.ConditionOperatorEnum.none;
                    foreach (var variable in group.Variables) {
                        // Reads only the first value's BoolValue from the current game status.
                        bool evalVar = Main.Instance.GameManager.GameProgressManager.GetVariable(variable.Variable).Values[0].BoolValue;
                        if (variable.Inverted) evalVar = !evalVar;
                        switch (operatorVar) {
                            case VariableConditionConfig.ConditionOperatorEnum.none:
                                evalGroup = evalVar;
                                break;
                            case VariableConditionConfig.ConditionOperatorEnum.AND:
                                evalGroup = evalGroup && evalVar;
                                break;
                            case VariableConditionConfig.ConditionOperatorEnum.OR:
                                evalGroup = evalGroup || evalVar;
                                break;
                        }
                        operatorVar = variable.Operator;
                    }
                    switch (operatorGrp) {
                        case VariableConditionConfig.ConditionOperatorEnum.none:
                            eval = evalGroup;
                            break;
                        case VariableConditionConfig.ConditionOperatorEnum.AND:
                            eval = eval && evalGroup;
                            break;
                        case VariableConditionConfig.ConditionOperatorEnum.OR:
                            eval = eval || evalGroup;
                            break;
                    }
                    operatorGrp = group.GrpOperator;
                }

                return eval;
            }

        }





        /// <summary>
        /// Created with the instance and not serialized. Init first hands it to every group's
        /// blenders, then fills it through the helper.
        /// </summary>
        [NonSerialized] private Dictionary<Transform, TimelineTransformBlender.BlendData> targetTransformsBlendDataDict = new();

        public ArrangementGroup[] Groups;

        public void Init() {
            foreach (var group in Groups) {
                group.Init(this);
            }

            TimelineTransformBlenderHelper.PopulateTransformBlenderObjectsInDictionary(targetTransformsBlendDataDict);
        }

        public void Evaluate(bool force = false) {
            for (int i = 0; i < Groups.Length; i++) {
                Groups[i].Evaluate(force);
            }
        }
    }








    [Serializable]
    public class GameStatus
    {
        [Serializable]
        public class MyDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<VariableEnum, ProgressVariable> { }

        [Serializable]
        public class MyDictionaryCur : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<VariableEnum, ProgressVariable> { }
        /// <summary>
        /// The single PlayerPrefs key that holds the whole current dictionary as JSON.
        /// </summary>
        public const string SaveGameKey = "SaveGame";


        [Serializable]
        public class ProgressVariable
        {
            /// <summary>
            /// Variables marked Permanent are kept by ResetNotPermanentGameplayVars.
            /// </summary>
            [SerializeField] public bool Permanent;
            [SerializeField] public Value[] Values;

            /// <summary>
            /// This replaces the array with fresh Value objects whose fields hold their type
            /// defaults. The length defaults to 1.
            /// </summary>
            public void DoReset(int arrayLength = 1) {
                Values = new Value[arrayLength];
                for (int i = 0; i < arrayLength; i++) {
                    Values[i] = new Value();
                }
            }

            [Serializable]
            public class Value
            {
                [SerializeField] public string Language;
                [SerializeField] public int ReachedLevelID;
                [SerializeField] public bool BoolValue;
                [SerializeField] public float FloatValue;
            }
        }

        [SerializeField] private MyDictionary defaultDictionary;

        [SerializeField] private MyDictionaryCur currentDictionary;


        /// <summary>
        /// Set to <see cref="VariableEnum.GameData"/>.Values[0]. i.e. the global game status values.
        /// </summary>
        [NonSerialized] public ProgressVariable.Value GameDataVar; //i.e. GameData:V0


        /// <summary>
        /// Initializer method. 
        /// </summary>
        public void Init() {
            //set GameDataVar
            GameDataVar = GetVariable(VariableEnum.GameData).Values[0];
        }

        public void SetVariable(VariableEnum var, bool value) {
            Debug.Log($"SetVariable [{var}] = {value}");
            GetVariable(var).Values[0].BoolValue = value;
        }
        public void SetVariable(VariableEnum var, float value) {
            Debug.Log($"SetVariable [{var}] = {value}");
            GetVariable(var).Values[0].FloatValue = value;
        }

        public ProgressVariable GetVariable(VariableEnum var) {
            return currentDictionary[var];
        }



        /// <summary>
        /// GameData, RythmGame and GameResponsesPercentage are skipped along with permanent
        /// variables. Every other variable is reset to a single default value, so a variable that
        /// held 3 values ends up with 1.
        /// </summary>
        public void ResetNotPermanentGameplayVars() {
            Debug.Log("*ResetNotPermanentGameplayVars*");

            foreach (var kvp in currentDictionary) {
                if (kvp.Key == VariableEnum.GameData || kvp.Key == VariableEnum.RythmGame || kvp.Key == VariableEnum.GameResponsesPercentage) continue;
                if (kvp.Value.Permanent == false) kvp.Value.DoReset();
            }
        }

        /// <summary>
        /// Load never throws outward. If parsing fails or yields nothing, loadedDictionary stays null and
        /// progress falls back to defaults through Clear, which also overwrites the stored save.
        /// </summary>
        public void Load() {
            MyDictionaryCur loadedDictionary = null;

            //load
            try {
                var jsonStr = PlayerPrefs.GetString(SaveGameKey);
                loadedDictionary = JsonUtility.FromJson<MyDictionaryCur>(jsonStr);

                // A key present in the defaults but missing from the save is added with the
                // default's Permanent flag and array length, but with fresh values rather than
                // copies of the default values.
                foreach (var kvp in defaultDictionary) {
                    if (!loadedDictionary.ContainsKey(kvp.Key)) {
                        var pv = new ProgressVariable();
                        pv.Permanent = kvp.Value.Permanent;
                        pv.DoReset(kvp.Value.Values.Length);
                        loadedDictionary.Add(kvp.Key, pv);
                    }
                }


            }
            catch (Exception) { }

            //inititalize
            if (loadedDictionary != null) {
                currentDictionary = loadedDictionary;

                foreach (var kvp in currentDictionary) {
                    // A saved variable no longer among the defaults is kept as saved.
                    if (!defaultDictionary.ContainsKey(kvp.Key)) continue;
                    // Array.Resize cuts off extra entries or pads with nulls, and the loop below
                    // replaces those nulls. Example: a saved length of 2 against a default length
                    // of 4 leaves entries 2 and 3 null, and both become new Value objects.
                    if (kvp.Value.Values.Length != defaultDictionary[kvp.Key].Values.Length) Array.Resize(ref kvp.Value.Values, defaultDictionary[kvp.Key].Values.Length);

                    for (int n = 0; n < kvp.Value.Values.Length; n++) {
                        if (kvp.Value.Values[n] == null) kvp.Value.Values[n] = new ProgressVariable.Value();
                    }
                }

                // Called so that GameDataVar points into the dictionary that was just loaded.
                Init();

            }
            else {
                Clear();
            }
        }
        /// <summary>
        /// A failure is logged and not thrown, so callers cannot tell whether the save succeeded.
        /// </summary>
        public void Save() {
            try {
                var jsonStr = JsonUtility.ToJson(currentDictionary);
                PlayerPrefs.SetString(SaveGameKey, jsonStr);
                PlayerPrefs.Save();
            }
            catch (Exception e) {
                Debug.LogError("Cant write SaveGame: " + e);
            }
        }

        /// <summary>
        /// Each default is deep-copied through a JSON round trip, so later edits to current values
        /// never reach the default dictionary.
        /// </summary>
        public void CreateCurDictionaryFromDefault() {
            currentDictionary = new();

            //Create a new MyDictionaryCur & populate
            foreach (var kvp in defaultDictionary) {
                var jsonSource = JsonUtility.ToJson(kvp.Value);

                currentDictionary.Add(kvp.Key, JsonUtility.FromJson<ProgressVariable>(jsonSource));
            }

            //inititalize
            Init();
        }

        public void Clear() {
            CreateCurDictionaryFromDefault();

            // The stored key is deleted, then Save writes it again with the fresh defaults.
            PlayerPrefs.DeleteKey(SaveGameKey);
            Save();
        }

        /// <summary>
        /// Requires Init to have run so that GameDataVar is set. It also sets FloatValue on every
        /// RythmGame value, then saves.
        /// </summary>
        public void UnlockAll() {
            GameDataVar.ReachedLevelID = 9;

            for (int i = 0; i < GetVariable(VariableEnum.RythmGame).Values.Length; i++) {
                GetVariable(VariableEnum.RythmGame).Values[i].FloatValue = 17;
            }

            Save();
        }
    }


    /// <summary>
    /// Members without an explicit value continue by one from the previous member, so RythmGame is
    /// 2, CurLevelResponsesPercentage is 11 and Atto1_PosterWatched is 101.
    /// </summary>
    public enum VariableEnum
    {
        None,
        GameData = 1, //global game status values
        RythmGame,
        TotalZoneTravels = 10,
        CurLevelResponsesPercentage,
        GameResponsesPercentage,
        
        Atto1_BusArrived = 100,
        Atto1_PosterWatched,
        Atto1_AtrioTalkedToBullies,
        Atto1_BagnoFogliSpezzati,
        Atto1_SilviaTalkedToMarcoAtEntrance,
        Atto1_SilviaMonologoToPosterBand,
        Atto1_SilviaMetBand,
        Atto1_SilviaMetAntonioInBathroom,

        Atto2_AntonioStereoTurnedOnOffTimes = 201,

        Atto3_VillaVisitata = 301,
        Atto3_SelfieChosenIndex,

        Atto4_AntonioStereoTurnedOnOffTimes = 401,

        Atto5_PosterVerdiWatched = 500, Atto5_PosterEventWatched,

        Atto6_DestroyedPoster = 600, Atto6_DestroyedPages, Atto6_DestroyedSelfie,
    }
}
