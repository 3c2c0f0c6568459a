// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists. A copy made
// by Instantiate gets its own list with the persistent listeners, pointed at the copied objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase : ICloneOnInstantiate
	{
		List<Delegate> m_persistent = new List<Delegate>();
		List<Delegate> m_calls = new List<Delegate>();

		public void RemoveAllListeners() { m_calls.Clear(); }
		internal void Add(Delegate d, bool persistent) { (persistent ? m_persistent : m_calls).Add(d); }
		internal void Remove(Delegate d) { m_calls.Remove(d); }
		/// <summary>The persistent listeners (as set in the scene) first, then the added ones.</summary>
		internal List<Delegate> Calls()
		{
			var all = new List<Delegate>(m_persistent);
			all.AddRange(m_calls);
			return all;
		}

		/// <summary>Keeps the persistent listeners only; one whose target is in the copied tree
		/// calls the copy, as Unity's serialisation does.</summary>
		public object CloneOnInstantiate()
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.m_calls = new List<Delegate>();
			copy.m_persistent = new List<Delegate>();
			foreach (var d in m_persistent)
			{
				var target = d.Target as Object;
				var mapped = ReferenceEquals(target, null) ? null : Engine.Remapped(target);
				copy.m_persistent.Add(ReferenceEquals(mapped, target) ? d : Delegate.CreateDelegate(d.GetType(), mapped, d.Method));
			}
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call, false); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		/// <summary>Not Unity's API: the Player's scene builders wire a listener here as the
		/// inspector does; Instantiate copies it.</summary>
		public void AddPersistentListener(UnityAction call) { Add(call, true); }
		public void Invoke() { foreach (UnityAction a in Calls()) a(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call, false); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		/// <summary>Not Unity's API: see UnityEvent.AddPersistentListener.</summary>
		public void AddPersistentListener(UnityAction<T0> call) { Add(call, true); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls()) a(arg0); }
	}
}
