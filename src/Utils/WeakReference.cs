/*
 * Typed wrapper over the non-generic System.WeakReference that casts Target back to T; Target is
 * null once the object has been collected.
 */
using System;

namespace VELBELIO.Data.NextDB.Utils
{
	public class WeakReference<T> where T : class
	{
		private WeakReference _weakRef;

		/// <summary>
		/// Defaults to not tracking resurrection.
		/// </summary>
		public WeakReference(T target)
			: this(target, false)
		{
		}

		public WeakReference(T target, bool trackResurrection)
		{
			_weakRef = new WeakReference(target, trackResurrection);
		}

		public virtual bool IsAlive
		{
			get
			{
				return _weakRef.IsAlive;
			}
		}

		public virtual T Target
		{
			get
			{
				return (T)_weakRef.Target;
			}
		}

		public virtual bool TrackResurrection
		{
			get
			{
				return _weakRef.TrackResurrection;
			}
		}
	}
}
