// Stand-in for spine-csharp data: skeleton data, skeleton, slots, skins, attachments and events, built in code by the host.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public List<Animation> Animations = new List<Animation>();
		public List<Skin> Skins = new List<Skin>();
		public List<SlotData> Slots = new List<SlotData>();
		public Skin DefaultSkin;

		public Animation FindAnimation(string animationName)
		{
			// Returns null when nothing matches, including for a null name; spine-csharp's
			// FindAnimation throws ArgumentNullException for a null name.
			return Animations.Find(a => a.Name == animationName);
		}

		public Skin FindSkin(string skinName)
		{
			return Skins.Find(s => s.name == skinName);
		}
	}

	public class SlotData
	{
		public string Name { get; }
		public string AttachmentName { get; set; }

		public SlotData(string name, string attachmentName = null)
		{
			Name = name;
			AttachmentName = attachmentName;
		}
	}

	public class Slot
	{
		public SlotData Data { get; }
		public Attachment Attachment { get; set; }

		public Slot(SlotData data)
		{
			Data = data;
		}
	}

	public class Attachment
	{
		public string Name { get; }

		public Attachment(string name)
		{
			Name = name;
		}
	}

	public class Skin
	{
		public string name;
		readonly Dictionary<(string, string), Attachment> attachments = new Dictionary<(string, string), Attachment>();

		public Skin(string name)
		{
			this.name = name;
		}

		public void SetAttachment(string slotName, string attachmentName, Attachment attachment)
		{
			attachments[(slotName, attachmentName)] = attachment;
		}

		public Attachment GetAttachment(string slotName, string attachmentName)
		{
			return attachments.TryGetValue((slotName, attachmentName), out Attachment a) ? a : null;
		}
	}

	public class Skeleton
	{
		public float r = 1, g = 1, b = 1, a = 1;

		public SkeletonData Data { get; }
		public List<Slot> Slots { get; } = new List<Slot>();
		public Skin Skin { get; private set; }
		public bool FlipX { get; set; }

		public Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (SlotData sd in data.Slots)
			{
				Slots.Add(new Slot(sd));
			}
			SetSlotsToSetupPose();
		}

		public void SetColor(UnityEngine.Color color)
		{
			r = color.r;
			g = color.g;
			b = color.b;
			a = color.a;
		}

		public void SetSkin(string skinName)
		{
			Skin skin = Data.FindSkin(skinName);
			if (skin == null)
			{
				throw new ArgumentException("Skin not found: " + skinName);
			}
			SetSkin(skin);
		}

		public void SetSkin(Skin newSkin)
		{
			Skin = newSkin;
			foreach (Slot s in Slots)
			{
				string shown = s.Attachment != null ? s.Attachment.Name : s.Data.AttachmentName;
				Attachment att = shown == null || newSkin == null ? null : newSkin.GetAttachment(s.Data.Name, shown);
				if (att != null)
				{
					s.Attachment = att;
				}
			}
		}

		public void SetSlotsToSetupPose()
		{
			foreach (Slot s in Slots)
			{
				s.Attachment = s.Data.AttachmentName == null ? null : GetAttachment(s.Data.Name, s.Data.AttachmentName);
			}
		}

		public Slot FindSlot(string slotName)
		{
			return Slots.Find(s => s.Data.Name == slotName);
		}

		public Attachment GetAttachment(string slotName, string attachmentName)
		{
			Attachment att = Skin == null ? null : Skin.GetAttachment(slotName, attachmentName);
			return att != null || Data.DefaultSkin == null ? att : Data.DefaultSkin.GetAttachment(slotName, attachmentName);
		}
	}

	public class EventData
	{
		/// <summary>
		/// Name has no setter or constructor here, so it is always null; spine-csharp's EventData
		/// takes its name in the constructor.
		/// </summary>
		public string Name { get; }
	}

	public class Event
	{
		public EventData Data { get; }
	}
}
