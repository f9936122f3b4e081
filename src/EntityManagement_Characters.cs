/*
 * Tracks the characters of the loaded level and which one is the main character. When a level
 * scene loads, it rebuilds the list from every Character under the current level, inactive ones
 * included, and initializes each with its nearest enclosing Zone. Name lookups scan that list.
 * SetMainCharacter activates the chosen character and raises the changed event with a blend time.
 * Teleport notices are passed on only for the current main character. The list is null until the
 * first level scene load, so lookups, resets and additions assume a level has loaded.
 */
using System;
using System.Collections.Generic;
[System.Serializable]
public class EntityManagement_Characters
{
	public enum CharactersNameEnum
	{
		/// <summary>
		/// GetCharacter returns null for this value.
		/// </summary>
		none,
		/// <summary>
		/// Not a character: GetCharacter resolves it to whoever is the main character at that
		/// moment.
		/// </summary>
		CURRENT,
		Antonio,
		Silvia,
		/// <summary>
		/// Pinning Clara to 10 makes every later name count on from it (Johnny 11, Pietro 12), so
		/// values 4 to 9 belong to no name.
		/// </summary>
		Clara=10,
		Johnny,
		Pietro,
		Paolo,
		LouLou,
		Marco,
		Guardiano,
		Bodyguard,
		Barista,
		
		MadreSilvia,
		PadreSilvia,
		Giulio,
		DirettoreArtistico,
		SoundRecorder,
		Ylenia,
		AssistenteRegia,
		Segretaria,
		VillaSAgataFigurante
	}
	public EntityManagement_Characters()
	{
	}

	private List<Character> characters;
	private Character _currentMainCharacter;

	private System.EventHandler<EventArgs_MainCharChanged> eventhandler_CurMainCharChanged;
	private System.EventHandler<EventArgs_MainCharChanged> eventhandler_CurMainCharTeleported;

	public EntityPopUpManagement Prefab_PopUpManager;
	


	public void Init()
	{
		Main.Instance.LoadManager.AddListener_LevelSceneLoaded(new EventHandler(onLevelSceneLoaded));
		Main.Instance.GameManager.LevelManager.AddListener_LevelIsStarting(new EventHandler(onLevelIsStarting));
		
		Main.Instance.GameManager.LevelManager.AddListener_ZoneIsStarting(new EventHandler(onZoneIsStarting));
	}
	public void DoReset()
	{
		foreach(var ch in characters)
			ch.DoReset();
	}
	private void onLevelSceneLoaded(object sender, EventArgs e)
	{
		// A fresh list on every scene load drops the characters of the previous level.
		characters = new List<Character>();
		characters.AddRange(Main.Instance.GameManager.LevelManager.CurLevel.GetComponentsInChildren<Character>(true));
		foreach (var item in characters)
		{
			// Parents are returned nearest first, so zones[0] is the closest enclosing Zone; the
			// true flag lets inactive parents count too.
			var zones = item.GetComponentsInParent<Zone>(true);
			item.Init(zones.Length>0?zones[0]:null);
		}
	}
	public void AddListener_CurMainCharacterChanged(System.EventHandler<EventArgs_MainCharChanged> callback)
	{
		eventhandler_CurMainCharChanged += callback;
	}
	public void AddListener_CurMainCharacterTeleported(System.EventHandler<EventArgs_MainCharChanged> callback)
	{
		eventhandler_CurMainCharTeleported += callback;
	}
	
	

	public void AddPopUpManager(Entity entity)
	{
		if (Prefab_PopUpManager != null)
		{
			var popUpManager = UnityEngine.Object.Instantiate(Prefab_PopUpManager);
			popUpManager.transform.SetParent(entity.transform, false);
		}
	}

	private void onLevelIsStarting(object sender, EventArgs e)
	{
		
	}
	private void onZoneIsStarting(object sender, EventArgs e)
	{
		
	}

	public void SetMainCharacter(CharactersNameEnum nameEnum,bool hidePrevious = false, float blendTime = 0)
	{
		var ch = GetCharacter(nameEnum);
		if(ch!=null)
		{
			// Choosing the character that is already main skips activation and the event, but the
			// layer order below is still applied.
			if (ch != _currentMainCharacter)
			{
				// Without hidePrevious the old main character stays active alongside the new one.
				if (hidePrevious && _currentMainCharacter != null)
					SetCharacterActiveState(_currentMainCharacter, false);
				SetCharacterActiveState(ch, true);
				this._currentMainCharacter = ch;
				UnityEngine.Debug.Log("SET MAIN CHARACTER: " + ch + " blend: " + blendTime);
				if (eventhandler_CurMainCharChanged != null)
					eventhandler_CurMainCharChanged(this, new EventArgs_MainCharChanged(blendTime));
			}
			ch.RendererLayerOrderID = 1;
		}
	}
	public void SetCharacterActiveState(Character ch, bool active)
	{
		ch.gameObject.SetActive(active);
	}
	public Character GetCharacter(CharactersNameEnum nameEnum)
	{
		if (nameEnum != CharactersNameEnum.none)
		{
			if(nameEnum==CharactersNameEnum.CURRENT)
				return CurrentMainCharacter;
			// The first character with a matching name wins, so later duplicates of that name are
			// never returned.
			foreach (var ch in characters)
			{
				if (ch.NameFromEnum == nameEnum)
				{
					return ch;
				}
			}
		}
		return null;
	}
	/// <summary>
	/// No duplicate check is made, and with init false the zone argument is not used.
	/// </summary>
	public void AddExistingCharacter(Character ch, Zone zone, bool init)
	{
		if(init)
			ch.Init(zone);
		this.characters.Add(ch);
	}



	public Character CurrentMainCharacter
	{
		get
		{
			return _currentMainCharacter;
		}
	}


	public void CharacterHasBeenTeleported(Entity entity)
	{
		// Compares references, so only the very object that is the main character triggers the
		// event, which carries null arguments.
		if(entity == CurrentMainCharacter) 
			if (eventhandler_CurMainCharTeleported != null)
				eventhandler_CurMainCharTeleported(this, null);
	}

	public class EventArgs_MainCharChanged : EventArgs
	{
		public float BlendTime;
		public EventArgs_MainCharChanged(float blendTime)
		{
			BlendTime = blendTime;
		}
	}
	public class EventArgs_MainCharTeleported : EventArgs
	{
		
	}
}
