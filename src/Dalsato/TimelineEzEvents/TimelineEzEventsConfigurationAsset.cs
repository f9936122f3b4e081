/*
 * A plain ScriptableObject of serialized settings: search text for types and a method name, plus
 * four flags, with no logic of its own.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Dalsato.TimelineEzEvents {
	public class TimelineEzEventsConfigurationAsset : ScriptableObject {
		[Multiline]
		public string SearchTypes;
		public string SearchMethodName;
		public bool LogMethodCalls = true;
		public bool LossMethodProtection = true;
		public bool GroupMethodsByUnderscore = true;
		public bool SearchInvalidMethodsOnly = true;

	}
}
