/*
 * Drives the input layer on a booted main scene, mostly with act 0 loaded, by feeding the Player
 * simulated touch buttons, keys, mouse positions and pointer events and then advancing frames.
 * Tests read back what a frame of input processing left behind, rather than calling handlers
 * directly. That includes the main character's position, facing, state and track-0 animation. It
 * also covers the input manager's per-frame mouse and touch data, listener call counts and applied
 * constraints.
 */
using System;
using StandIn;
using UnityEngine;
using Xunit;

public class InputTests
{
	/// <summary>
	/// Name of the animation on track 0, used to tell Walk, Run, SlowWalk and Idle apart.
	/// </summary>
	static string Anim(Character ch) => ch.SkeletonAnim.AnimationState.GetCurrent(0).Animation.Name;

	[Fact]
	public void TouchButtonsAndArrowKeysWalkTheMainCharacterOnTheFloor()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var touch = main.GuiManager.TouchControlsManager;
		float x = antonio.transform.position.x;
		Player.PointerDown(touch.Btn_Right.gameObject);
		Player.Frame(20);
		// Holding the right touch button for 20 frames moves the character more than 0.5 to the
		// right.
		Assert.True(antonio.transform.position.x > x + 0.5f);
		// It stays on the floor at y 0 and faces right (FlipX false).
		Assert.Equal(0f, antonio.transform.position.y, 3);
		Assert.False(antonio.SkeletonAnim.Skeleton.FlipX);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Move, antonio.CurState);
		Assert.Equal("Walk", Anim(antonio));
		Player.PointerUp();
		Player.Frame(3);
		// Three frames after release let the movement settle, and the position then holds for five
		// more frames.
		x = antonio.transform.position.x;
		Player.Frame(5);
		Assert.Equal(x, antonio.transform.position.x);
		Assert.Equal("Idle", Anim(antonio));
		// The pointer enters before pressing; the later PointerExit ends the hold, as the
		// stillness check after it shows.
		Player.PointerEnter(touch.Btn_Left.gameObject);
		Player.PointerDown(touch.Btn_Left.gameObject);
		Player.Frame(10);
		Assert.True(antonio.transform.position.x < x - 0.2f);
		Assert.True(antonio.SkeletonAnim.Skeleton.FlipX);
		Player.PointerExit();
		Player.Frame(3);
		x = antonio.transform.position.x;
		Player.Frame(5);
		Assert.Equal(x, antonio.transform.position.x);
		Player.PressKey(KeyCode.RightArrow);
		Player.PressKey(KeyCode.LeftShift);
		Player.Frame(10);
		Assert.True(antonio.transform.position.x > x + 0.5f);
		Assert.False(antonio.SkeletonAnim.Skeleton.FlipX);
		// Shift held with the right arrow gives Run.
		Assert.Equal("Run", Anim(antonio));
		Player.ReleaseKey(KeyCode.LeftShift);
		Player.PressKey(KeyCode.LeftAlt);
		Player.Frame(3);
		// Swapping Shift for Left Alt switches the state to SlowWalk while the arrow is still
		// held.
		Assert.Equal(StateMachineBase.StatesEnum.Character_SlowWalk, antonio.CurState);
		Assert.Equal("SlowWalk", Anim(antonio));
		Player.ReleaseKey(KeyCode.RightArrow);
		Player.Frame(3);
		Assert.Equal("Idle", Anim(antonio));
		Assert.Equal(0f, antonio.transform.position.y, 3);
		Game.NoExceptions();
	}

	[Fact]
	public void NoWalkWhileMovementIsConstrainedOrTheDirectionLocked()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		float x = antonio.transform.position.x;
		// A request scoped to the invoking object, with its first flag true, blocks walking: the
		// held arrow moves nothing over 10 frames.
		main.GameManager.LevelManager.InputConstraints_SetRequest(main.gameObject, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true));
		Player.PressKey(KeyCode.RightArrow);
		Player.Frame(10);
		Assert.Equal(x, antonio.transform.position.x);
		main.GameManager.LevelManager.InputConstraints_RequesterRemove(main.gameObject);
		// With the request removed and the right arrow still held, locking the right direction
		// keeps the character still and idle.
		main.GuiManager.SetTouchControlsState(TouchControlsManagement.VisualStateEnum.Unchanged, TouchControlsManagement.InputStateEnum.Unchanged, TouchControlsManagement.LockStateEnum.LockDirectionRight);
		Player.Frame(10);
		Assert.Equal(x, antonio.transform.position.x);
		Assert.False(main.GuiManager.TouchControlsManager.Btn_Right.targetGraphic.enabled);
		// Only the locked direction is hidden; the visibility and the input state stay.
		Assert.True(main.GuiManager.TouchControlsManager.Btn_Left.targetGraphic.enabled);
		Assert.Equal(TouchControlsManagement.VisualStateEnum.Directions_And_Actions_Visible, main.GuiManager.GetTouchControlsVisualState());
		Assert.Equal(TouchControlsManagement.InputStateEnum.Directions_Enable, main.GuiManager.TouchControlsManager.InputState);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Idle, antonio.CurState);
		// UnlockDirections with directions visible lets the still-held arrow walk again.
		main.GuiManager.SetTouchControlsState(TouchControlsManagement.VisualStateEnum.Directions_Visible, TouchControlsManagement.InputStateEnum.Unchanged, TouchControlsManagement.LockStateEnum.UnlockDirections);
		Player.Frame(10);
		Assert.True(antonio.transform.position.x > x);
		Game.NoExceptions();
	}

	[Fact]
	public void EachFrameStoresMouseAndTouchPositionsRaysAndCanvasPositions()
	{
		var main = Game.Boot();
		var input = main.InputManager;
		var camera = main.CameraManager.GameCamera.CameraObj;
		var canvas = main.GuiManager.TouchControlsManager.GetComponentInParent<Canvas>();
		Player.TouchSupported = true;
		Player.SetMouse(new Vector2(960, 540), false);
		// Touch support is on, and one touch begins at (480, 270) while the mouse sits at (960,
		// 540).
		Player.SetTouches(new Touch { fingerId = 0, position = new Vector2(480, 270), phase = TouchPhase.Began });
		Player.Frame();
		// UI position of the mouse at screen centre; the test expects it at the canvas's x.
		Vector3 centre = input.GetMouseUIposition(canvas);
		Player.SetMouse(new Vector2(1440, 540), false);
		Player.Frame();
		Game.NoExceptions();
		Assert.Equal(new Vector2(1440, 540), input.MouseScreenPosition);
		Assert.Equal(new Vector2(0.75f, 0.5f), input.MouseViewportPosition);
		// Viewport x 0.75 for screen x 1440, and a delta of 0.25 from the previous 0.5, show the
		// delta is the change since the last frame.
		Assert.Equal(new Vector2(0.25f, 0f), input.MouseViewportDeltaMove);
		Assert.True(input.MouseIsInsideScreen);
		Assert.Equal(camera.ScreenPointToRay(new Vector3(1440, 540)).origin, input.MouseScreenToWorldRay.origin);
		// Mouse and touch rays both come from the game camera's ScreenPointToRay.
		Assert.Equal(camera.ScreenPointToRay(new Vector3(480, 270)).origin, input.TouchScreenToWorldRays[0].origin);
		Assert.Equal(canvas.transform.position.x, centre.x, 2);
		Assert.True(input.GetMouseUIposition(canvas).x > centre.x);
	}

	[Fact]
	public void AnyClickAndDirectionChangedListenersFireOnceOnAChangeAndTheDirectionDoesNotWalk()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var input = main.InputManager;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		int clicks = 0, turns = 0;
		input.AddListener_InputAnyClick((s, e) => clicks++);
		input.AddListener_InputControlDirectionChanged((s, e) => turns++);
		float x = antonio.transform.position.x;
		Player.SetMouse(new Vector2(100, 100), true);
		Player.Frame();
		Player.SetMouse(new Vector2(100, 100), false);
		Player.PressKey(KeyCode.LeftArrow);
		// A press and release counts as one any-click. Pressing left fires one direction change,
		// and within 2 frames the character has not moved, because turning alone does not walk.
		Player.Frame(2);
		Assert.Equal(1, clicks);
		Assert.Equal(1, turns);
		Assert.Equal(x, antonio.transform.position.x);
		Player.SetMouse(new Vector2(100, 100), true);
		Player.Frame();
		Player.SetMouse(new Vector2(100, 100), false);
		Player.Frame(10);
		Assert.Equal(1, clicks);
		Assert.Equal(1, turns);
		// A second click leaves clicks at 1, and 10 more frames with the arrow held now walk left.
		Assert.True(antonio.transform.position.x < x);
		// Registered while the direction is held, it waits for the release.
		input.AddListener_InputControlDirectionChanged((s, e) => turns++);
		Player.Frame(2);
		Assert.Equal(1, turns);
		Player.ReleaseKey(KeyCode.LeftArrow);
		Player.Frame(2);
		// On release the late listener fires, bringing the count to 2.
		Assert.Equal(2, turns);
		Game.NoExceptions();
	}

	[Fact]
	public void MouseButtonQueriesHonourTheHoverFilterAndTheAnyButton()
	{
		var main = Game.Boot();
		Player.SetMouse(new Vector2(100, 100), true);
		Player.Frame();
		// With the mouse pressed and nothing hovered, an Any-button Press under the Game filter
		// reads 1.
		Assert.Equal(1f, main.InputManager.GetMouseButton(InputManagement.MouseButtonTypeEnum.Any, InputManagement.MouseButtonEventType.Press, InputManagement.HoverTypeEnum.Game));
		Player.PointerEnter(main.GuiManager.TouchControlsManager.Btn_Left.gameObject);
		Player.Frame();
		Assert.Equal(1f, main.InputManager.GetMouseButton(InputManagement.MouseButtonTypeEnum.Left, InputManagement.MouseButtonEventType.Hold, InputManagement.HoverTypeEnum.UI));
		// Over a touch button, the held left button reads 1 for the UI filter and 0 for the Game
		// filter.
		Assert.Equal(0f, main.InputManager.GetMouseButton(InputManagement.MouseButtonTypeEnum.Left, InputManagement.MouseButtonEventType.Hold, InputManagement.HoverTypeEnum.Game));
		Game.NoExceptions();
	}

	[Fact]
	public void HoverTriggerContactsAndDebugKeypadSuperStates()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var hover = MainScene.Ui("Hover", main.GuiManager.TouchControlsManager.transform, typeof(HoverObject)).GetComponent<HoverObject>();
		Player.Frame();
		Player.PointerEnter(hover.gameObject);
		Assert.True(hover.IsPointerOver);
		// Entering sets PointerTimeOverStart to the current time, and exiting resets it to -1.
		Assert.Equal(Time.time, hover.PointerTimeOverStart);
		Player.PointerExit();
		Assert.False(hover.IsPointerOver);
		Assert.Equal(-1f, hover.PointerTimeOverStart);

		var box = MainScene.Obj("Sensor", level.CurSection.CurZone.transform, typeof(BoxCollider2D), typeof(Collider2DContactManagement));
		box.GetComponent<BoxCollider2D>().isTrigger = true;
		box.transform.position = new Vector3(0, 1, 0);
		var contacts = box.GetComponent<Collider2DContactManagement>();
		// The trigger sits at (0, 1) and only reacts to colliders on the Default layer.
		contacts.CollisionLayerMask = LayerMask.GetMask("Default");
		Collider2D entered = null, exited = null;
		contacts.AddListener_OnTriggerEnter((s, e) => entered = e.OtherCollider);
		contacts.AddListener_OnTriggerExit((s, e) => exited = e.OtherCollider);
		antonio.SetPosition(new Vector2(0, 0));
		Player.Frame(3);
		Assert.Same(antonio.GetComponent<Collider2D>(), entered);
		antonio.SetPosition(new Vector2(3, 0));
		Player.Frame(3);
		// Placing the character at the origin enters the trigger, and moving it to x 3 exits it.
		// Both listeners receive the character's own Collider2D.
		Assert.Same(antonio.GetComponent<Collider2D>(), exited);

		antonio.name = "Silvia";
		Player.PressKey(KeyCode.Keypad1);
		Player.Frame();
		Player.ReleaseKey(KeyCode.Keypad1);
		// Keypad 1 is pressed for one frame and released on the next before the super state is
		// read.
		Player.Frame();
		Assert.Equal("Showing", antonio.GetCurSuperState());
		Game.NoExceptions();
	}
}
