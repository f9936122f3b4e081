/*
 * Holds the current level and starts it: assigning CurLevel initializes the level,
 * StartCurrentLevel places the main character and starts the level between two listener callbacks,
 * and StartCurrentZone starts the current zone between two others. Input-constraint calls are
 * forwarded to the current level's manager and ignored while no level is set.
 */
using System;
using UnityEngine;



[Serializable]
public class LevelManagement
{
    private Level                           _curLevel;
    public CutScenesManagement              CutScenesManager;

    public Level CurLevel
    {
        get{
            return _curLevel;
        }
        // Init runs only when a different level is assigned, so reassigning the same level does
        // not initialize it again.
        set{
            if(value != _curLevel)
            {
                _curLevel = value;
                _curLevel.Init();
            }
        }
    }

    public void Init()
    {
        CutScenesManager.Init();
    }

    public void DoReset()
    {
        if(CurLevel != null) CurLevel.DoReset();
        CutScenesManager.DoReset();
    }

    public void StartCurrentLevel(int sectionID, int zoneID)
    {
        // Non-permanent gameplay variables are reset except in the editor with the load/save
        // bypass flag on.
        if(!(Application.isEditor && Main.Instance.GameConfig.DebugConfig.BypassLoadSaveProgress)) Main.Instance.GameManager.GameProgressManager.CurGameStatus.ResetNotPermanentGameplayVars();
        
        // Section and zone IDs are clamped by GetSection and GetZone, so out-of-range values pick
        // the first or last one.
        Section sect = CurLevel.GetSection(sectionID);
        Zone zone    = sect.GetZone(zoneID);
        Main.Instance.GameManager.EntityManager.Characters.SetMainCharacter(zone.EntitiesConfig.DefaultMainCharacter);
        Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.SetParent(zone.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform);
        // The main character starts on the zone's default start point, parented under its
        // Characters plane.
        Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.SetPosition(zone.DefaultStartPoint);

        //CALLBACK
        if(eventHandler_LevelIsStarting != null) eventHandler_LevelIsStarting.Invoke(this, null);

        // DoStart runs between the IsStarting and Started callbacks.
        Main.Instance.GameManager.LevelManager.CurLevel.DoStart(sectionID, zoneID);

        //CALLBACK
        if(eventHandler_LevelStarted != null) eventHandler_LevelStarted.Invoke(this, null);
    }

    public void AddListener_LevelIsStarting(EventHandler callback)
    {
        eventHandler_LevelIsStarting += callback;
    }

    public void AddListener_LevelStarted(EventHandler callback)
    {
        eventHandler_LevelStarted += callback;
    }

    private EventHandler eventHandler_ZoneIsStarting;
    private EventHandler eventHandler_ZoneStarted;

    private EventHandler eventHandler_LevelIsStarting;
    private EventHandler eventHandler_LevelStarted;
    public void AddListener_ZoneIsStarting(EventHandler callback)
    {
        eventHandler_ZoneIsStarting += callback;
    }
    public void AddListener_ZoneStarted(EventHandler callback)
    {
        eventHandler_ZoneStarted += callback;
    }

    /// <summary>
    /// Called at the end of ZoneTravel_Resume; progress evaluation runs after the zone's DoStart,
    /// so it sees the zone-travel counter already incremented.
    /// </summary>
    public void StartCurrentZone()
    {
        if(eventHandler_ZoneIsStarting != null) eventHandler_ZoneIsStarting.Invoke(this, null);

        CurLevel.CurSection.CurZone.DoStart();

        if(eventHandler_ZoneStarted != null) eventHandler_ZoneStarted.Invoke(this, null);

        Main.Instance.GameManager.GameProgressManager.Evaluate();
    }

    //BLOCK INPUT CONSTRAINT
    public void InputConstraints_Update()
    {
        if(_curLevel != null) _curLevel.InputConstraintsManager.Update();
    }
    public void InputConstraints_SetRequest(UnityEngine.Object requestFrom, InputManagement.InputConstraints constraints)
    {
        if(_curLevel != null) _curLevel.InputConstraintsManager.AddRequest(requestFrom, constraints);
    }
     public void InputConstraints_RequesterRemove(UnityEngine.Object requestFrom)
    {
        if(_curLevel != null) _curLevel.InputConstraintsManager.RemoveRequester(requestFrom);
    }
    public void InputConstraints_RequesterRemoveAll()
    {
        if(_curLevel != null) _curLevel.InputConstraintsManager.ClearRequesters();
    }
}
