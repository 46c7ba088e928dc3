using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// A view that shows one of its states at a time. The subclass registers its states in
	/// RegisterStates (on the first SetState); each state may have a root object, which is active
	/// only while the state is current.
	/// </summary>
	public abstract class StateBehaviour<T> : MonoBehaviour where T : StateBehaviour<T>
	{
		/// <summary>
		/// A state of T; its code reaches the view through StateBehaviour.
		/// </summary>
		[Serializable]
		public class StateBase
		{
			[SerializeField] private GameObject root;

			protected T StateBehaviour { get; private set; }

			/// <summary>
			/// Runs once, when the view registers the state.
			/// </summary>
			public virtual void OnCreate()
			{
			}

			/// <summary>
			/// Runs each time the state becomes the current one.
			/// </summary>
			public virtual void OnEnter()
			{
			}

			internal void Register(T owner)
			{
				StateBehaviour = owner;
				OnCreate();
			}

			internal void Show(bool visible)
			{
				if (root != null)
					root.SetActive(visible);
			}
		}

		private readonly List<StateBase> states = new List<StateBase>();
		private bool registered;

		protected StateBase CurrentState { get; private set; }

		protected abstract void RegisterStates();

		protected void RegisterState(StateBase state)
		{
			states.Add(state);
			state.Register((T)this);
		}

		protected void SetState(StateBase state)
		{
			if (!registered)
			{
				registered = true;
				RegisterStates();
			}
			CurrentState = state;
			foreach (StateBase s in states)
				s.Show(s == state);
			state.OnEnter();
		}
	}
}
