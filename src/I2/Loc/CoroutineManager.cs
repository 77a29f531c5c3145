// Small class to get access to Unity's Coroutine functions 

using UnityEngine;

namespace I2.Loc
{
	public class CoroutineManager : MonoBehaviour
	{
		private static CoroutineManager mInstance;

		/// <summary>
		/// Created lazily on first access; the hidden, unsaved object is not shown in the hierarchy
		/// or saved with the scene.
		/// </summary>
		public static CoroutineManager pInstance { get {

			if (mInstance == null)
			{
				var obj = new GameObject ("GoogleTranslation");
				obj.hideFlags |= HideFlags.HideAndDontSave;
				mInstance = obj.AddComponent<CoroutineManager>();
			}

			return mInstance;
		}}
	}
}
