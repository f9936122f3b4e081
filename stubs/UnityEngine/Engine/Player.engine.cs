// Stand-in host, engine part: input for the next frames, input edges per frame, MovePosition and trigger messages per fixed step.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
	public static partial class Player
	{
		static readonly List<(Collider2D, Collider2D)> triggerContacts = new List<(Collider2D, Collider2D)>();

		public static bool TouchSupported { get => Input.touchSupported; set => Input.touchSupported = value; }

		public static void SetMouse(Vector2 position, bool leftDown)
		{
			Input.mouse = position;
			if (leftDown)
				PressKey(KeyCode.Mouse0);
			else
				ReleaseKey(KeyCode.Mouse0);
		}

		public static void PressKey(KeyCode key)
		{
			if (Input.held.Add(key))
				Input.queuedDown.Add(key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			if (Input.held.Remove(key))
				Input.queuedUp.Add(key);
		}

		public static void SetTouches(params Touch[] touches) => Input.touchList = (Touch[])touches.Clone();

		static partial void ResetEngine()
		{
			Input.held.Clear();
			Input.down.Clear();
			Input.up.Clear();
			Input.queuedDown.Clear();
			Input.queuedUp.Clear();
			Input.touchList = new Touch[0];
			Input.mouse = Vector3.zero;
			Input.touchSupported = false;
			Input.gyroscope = new Gyroscope();
			Physics2D.queriesStartInColliders = Physics2D.queriesHitTriggers = true;
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			triggerContacts.Clear();
		}

		static partial void BeginFrameEngine()
		{
			Input.down.UnionWith(Input.queuedDown);
			Input.up.UnionWith(Input.queuedUp);
			Input.queuedDown.Clear();
			Input.queuedUp.Clear();
		}

		static partial void EndFrameEngine()
		{
			Input.down.Clear();
			Input.up.Clear();
			List<Touch> next = new List<Touch>();
			foreach (Touch t in Input.touchList)
				if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
					next.Add(new Touch { fingerId = t.fingerId, position = t.position, tapCount = t.tapCount, phase = TouchPhase.Stationary });
			Input.touchList = next.ToArray();
		}

		static partial void FixedStepEngine()
		{
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
				body.ApplyMove();
			List<Collider2D> live = Physics2D.LiveColliders();
			List<Shape2D> shapes = live.ConvertAll(c => c.Shape());
			List<(Collider2D, Collider2D)> now = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider2D a = live[i], b = live[j];
					if (!a.isTrigger && !b.isTrigger)
						continue;
					Rigidbody2D ra = Body(a), rb = Body(b);
					if ((ra == null && rb == null) || (ra != null && ra == rb) || !Shape2D.Overlap(shapes[i], shapes[j]))
						continue;
					now.Add((a, b));
				}
			foreach ((Collider2D a, Collider2D b) in triggerContacts)
				if (IndexOf(now, a, b) < 0)
					SendPair("OnTriggerExit2D", a, b);
			foreach ((Collider2D a, Collider2D b) in now)
				SendPair(IndexOf(triggerContacts, a, b) < 0 ? "OnTriggerEnter2D" : "OnTriggerStay2D", a, b);
			triggerContacts.Clear();
			triggerContacts.AddRange(now);
		}

		static Rigidbody2D Body(Collider2D c)
		{
			Rigidbody2D rb = c.attachedRigidbody;
			return rb != null && rb.simulated ? rb : null;
		}

		static int IndexOf(List<(Collider2D, Collider2D)> list, Collider2D a, Collider2D b) => list.FindIndex(p => ((object)p.Item1 == a && (object)p.Item2 == b) || ((object)p.Item1 == b && (object)p.Item2 == a));

		static void SendPair(string message, Collider2D a, Collider2D b)
		{
			Send(message, a, b);
			Send(message, b, a);
		}

		static void Send(string message, Collider2D self, Collider2D other)
		{
			if (self == null)
				return;
			self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody2D rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject)
				rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}
