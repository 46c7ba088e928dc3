/*
 * Unity component exposing two serialized colour lists for UI code to read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.UI
{
	public class UIDatabase : MonoBehaviour
	{
		public List<Color> holySeasonColor = new List<Color>();
		public List<Color> CharEffectColor = new List<Color>();
	}
}
