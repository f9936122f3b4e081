/*
 * Checks how progress variables persist between runs and how arrangement groups react to variable
 * changes. Defaults uses MainScene.Get to reach the status's private defaultDictionary, so each
 * Game.Boot callback can change the defaults before the game uses them. The first test runs two
 * boots that share one PlayerPrefs file; the second builds global and zone arrangement groups
 * whose TRUE and FALSE sides count their own firings in spare variables.
 */
using Dalsato.TimelineEzEvents;
using Dalsato.TimelineTransformBlender;
using StandIn;
using UnityEngine;
using Xunit;
using static GameProgressManagement;
using static GameProgressManagement.ProgressArrangementManagement.ArrangementGroup;
using static MainScene;

public class ProgressTests
{
	static GameStatus.MyDictionary Defaults(Main main) => (GameStatus.MyDictionary)Get(main.GameManager.GameProgressManager.CurGameStatus, "defaultDictionary");

	/// <summary>
	/// Reads element 0 of a variable's Values; the tests use these variables as plain counters.
	/// </summary>
	static float Number(Main main, VariableEnum variable) => main.GameManager.GameProgressManager.GetVariable(variable).Values[0].FloatValue;

	[Fact]
	public void ProgressSavedByOneRunIsLoadedByTheNextWithNewVariablesAddedAndArraysSizedAsTheDefaults()
	{
		// First run: Atto1_PosterWatched is missing from the defaults and RythmGame is shrunk to a
		// single element, so the save is written with that shape.
		var main = Game.Boot(m =>
		{
			Defaults(m).Remove(VariableEnum.Atto1_PosterWatched);
			Defaults(m)[VariableEnum.RythmGame].DoReset(1);
		});
		var progress = main.GameManager.GameProgressManager;
		progress.GameProgress_SetVariable_Number(VariableEnum.Atto2_AntonioStereoTurnedOnOffTimes, 4, false);
		progress.GetVariable(VariableEnum.RythmGame).Values[0].FloatValue = 12;
		progress.SaveGameStatus();
		// The PlayerPrefs file is kept and handed to the second boot, which then loads what this
		// run saved.
		var file = Player.PrefsFile;

		main = Game.Boot(m =>
		{
			// The second run restores the file before anything loads, marks PosterWatched as
			// permanent and drops SilviaMetBand, so loading must cope with both added and missing
			// variables.
			Player.PrefsFile = file;
			Defaults(m)[VariableEnum.Atto1_PosterWatched].Permanent = true;
			Defaults(m).Remove(VariableEnum.Atto1_SilviaMetBand);
		});
		progress = main.GameManager.GameProgressManager;
		Game.NoExceptions();
		Assert.Equal(4f, Number(main, VariableEnum.Atto2_AntonioStereoTurnedOnOffTimes));
		// The one saved RythmGame value is kept and padded to the three elements of the defaults:
		// 12 followed by zeros.
		Assert.Equal(new[] { 12f, 0f, 0f }, System.Array.ConvertAll(progress.GetVariable(VariableEnum.RythmGame).Values, v => v.FloatValue));
		progress.GameProgress_SetVariable_Bool(VariableEnum.Atto1_PosterWatched, true, false);
		// The reset keeps the permanent PosterWatched and RythmGame's 12, but puts the stereo
		// count back to 0.
		progress.CurGameStatus.ResetNotPermanentGameplayVars();
		Assert.True(progress.GameProgress_IsVariable_Bool(VariableEnum.Atto1_PosterWatched));
		Assert.Equal(0f, Number(main, VariableEnum.Atto2_AntonioStereoTurnedOnOffTimes));
		Assert.Equal(12f, progress.GetVariable(VariableEnum.RythmGame).Values[0].FloatValue);
	}

	/// <summary>A group whose TRUE and FALSE sides each add one to their counter variable.</summary>
	static ProgressArrangementManagement.ArrangementGroup Group(Component target, VariableEnum countTrue, VariableEnum countFalse, params VariableConditionConfig[] conditions)
	{
		// Each side calls GameProgress_SetVariableOperation_Number(v, ADD, 1, false) on target;
		// the empty blender arrays keep the sides from moving anything.
		TimelineEzEventsContainer Count(VariableEnum v) => new TimelineEzEventsContainer { TargetGameObject = target.gameObject, Events = new[] { Timelines.Event(target, "GameProgress_SetVariableOperation_Number", new object[] { v, VariableOperatorEnum.ADD, 1f, false }) } };
		return new ProgressArrangementManagement.ArrangementGroup
		{
			VariableGroups = new[] { new VariableConditionGroupConfig { Variables = conditions } },
			TRUE_EzEvents = Count(countTrue), FALSE_EzEvents = Count(countFalse),
			TRUE_TransformBlenders = new TimelineTransformBlenderContainer { Blenders = new TimelineTransformBlender[0] },
			FALSE_TransformBlenders = new TimelineTransformBlenderContainer { Blenders = new TimelineTransformBlender[0] },
		};
	}

	static VariableConditionConfig If(VariableEnum v, VariableConditionConfig.ConditionOperatorEnum op = VariableConditionConfig.ConditionOperatorEnum.none, bool inverted = false)
	{
		return new VariableConditionConfig { Variable = v, Operator = op, Inverted = inverted };
	}

	[Fact]
	public void ArrangementsFireTheirSideAlwaysForTheGlobalManagerAndOnChangeForTheZone()
	{
		VariableEnum bus = VariableEnum.Atto1_BusArrived, poster = VariableEnum.Atto1_PosterWatched;
		VariableEnum globalTrue = VariableEnum.Atto3_SelfieChosenIndex, globalFalse = VariableEnum.Atto3_VillaVisitata;
		VariableEnum zoneTrue = VariableEnum.Atto5_PosterVerdiWatched, zoneFalse = VariableEnum.Atto5_PosterEventWatched;
		var main = Game.Boot(m =>
		{
			var progress = m.GameManager.GameProgressManager;
			// The global condition holds when bus is true and poster is false (inverted).
			progress.ProgressArrangementManager.Groups = new[] { Group(progress, globalTrue, globalFalse, If(bus, VariableConditionConfig.ConditionOperatorEnum.AND), If(poster, inverted: true)) };
		});
		GameObject sofa = null;
		Player.RegisterScene("Atto1", () =>
		{
			var zone = ActScene.Build(0).GetComponentInChildren<Zone>();
			sofa = Obj("Sofa", zone.transform);
			// The sofa starts inactive, so only the TRUE side's activation blender can show it.
			sofa.SetActive(false);
			var place = TimelineTests.Blender(sofa.transform);
			place.tweenPositionEnable = true;
			place.StartEndPosition = new TimelineTransformBlenderHelper.Vector3StartEnd(new Vector3(4, 1, 0), new Vector3(4, 1, 0), Vector3.zero, true, true, true, false);
			var show = TimelineTests.Blender(sofa.transform);
			show.tweenActivationEnable = show.isActivated = true;
			var group = Group(zone, zoneTrue, zoneFalse, If(bus));
			group.TRUE_TransformBlenders.Blenders = new[] { place, show };
			zone.ProgressArrangementManager.Groups = new[] { group };
		});
		Game.LoadAct(main);
		var p = main.GameManager.GameProgressManager;
		// Loading evaluates both groups once with bus false, so each FALSE counter is 1.
		Assert.Equal((0f, 1f, 0f, 1f), (Number(main, globalTrue), Number(main, globalFalse), Number(main, zoneTrue), Number(main, zoneFalse)));
		p.SetVariable(bus, true);
		// Setting bus fires both TRUE sides, and the zone's blenders show the sofa at (4,1,0).
		Assert.Equal((1f, 1f, 1f, 1f), (Number(main, globalTrue), Number(main, globalFalse), Number(main, zoneTrue), Number(main, zoneFalse)));
		Assert.Equal((true, new Vector3(4, 1, 0)), (sofa.activeSelf, sofa.transform.localPosition));
		p.SetVariable(poster, true);
		// Setting poster makes the global group fire again, now on its FALSE side (2), while the
		// zone's result has not changed, so the zone does not fire.
		Assert.Equal((1f, 2f, 1f, 1f), (Number(main, globalTrue), Number(main, globalFalse), Number(main, zoneTrue), Number(main, zoneFalse)));
		p.SetVariable(bus, false);
		p.SetVariable(bus, true);
		// Toggling bus off and back on leaves the sofa at its TRUE position.
		Assert.Equal(new Vector3(4, 1, 0), sofa.transform.localPosition);
		Game.NoExceptions();
	}
}
