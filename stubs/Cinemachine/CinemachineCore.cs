// Stand-in for Cinemachine 2.x: the registry of enabled virtual cameras, the camera interface and the blend definition.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
	public interface ICinemachineCamera
	{
		GameObject VirtualCameraGameObject { get; }
	}

	public sealed class CinemachineCore
	{
		public static CinemachineCore Instance { get; private set; } = new CinemachineCore();
		internal readonly List<CinemachineVirtualCameraBase> cameras = new List<CinemachineVirtualCameraBase>();
		internal int enableCount;

		public int VirtualCameraCount => cameras.Count;

		/// <summary>
		/// The index follows enable order here, unsorted; Cinemachine's own list is sorted by
		/// priority.
		/// </summary>
		public CinemachineVirtualCameraBase GetVirtualCamera(int index)
		{
			return cameras[index];
		}

		internal static void Reset()
		{
			Instance = new CinemachineCore();
		}
	}

	[Serializable]
	public struct CinemachineBlendDefinition
	{
		public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear }

		public Style m_Style;
		public float m_Time;

		public CinemachineBlendDefinition(Style style, float time)
		{
			m_Style = style;
			m_Time = time;
		}
	}
}
