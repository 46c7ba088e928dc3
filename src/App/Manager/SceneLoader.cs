using UnityEngine;

namespace App.Manager
{
	/// <summary>
	/// The scene's clock (Scene.Time): the frame time the scene runs on.
	/// </summary>
	public class SceneLoader : MonoBehaviour
	{
		public float deltaTime { get { return UnityEngine.Time.deltaTime; } }
	}
}
