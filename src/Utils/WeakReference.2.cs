using System;

namespace VELBELIO.Data.NextDB.Utils
{
    /// <summary>
    /// Provides object-based front end to the original .NET WeakReference class.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class WeakReference<T> where T : class
    {
        /// <summary>
        /// Untyped framework reference; the generic wrapper only adds the cast to T.
        /// </summary>
        private WeakReference _weakRef;

        /// <summary>
        /// Initializes a new instance of the WeakReference class, referencing the specified object.
        /// Resurrection is disabled
        /// </summary>
        /// <param name="target">An object to track.</param>
        public WeakReference(T target) : this(target, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WeakReference class, referencing the specified object and using the specified resurrection track.
        /// </summary>
        /// <param name="target">An object to track.</param>
        /// <param name="trackResurrection">Indicates when to stop tracking the object. If true, the object is tracked after finalization; if false, 
        /// the object is only tracked until finalization..</param>
        public WeakReference(T target, bool trackResurrection)
        {
            // trackResurrection false keeps the target only until finalization; true keeps it
            // after finalization too.
            _weakRef = new WeakReference(target, trackResurrection);
        }

        /// <summary>
        /// Indicates whether the object referenced by the current WeakReference object has been garbage collected.
        /// </summary>
        public virtual bool IsAlive
        {
            get
            { return _weakRef.IsAlive; }
        }

        /// <summary>
        /// Gets the object that the current WeakReference object references; that is, the object reference
        /// by the current WeakReference object.
        /// </summary>
        public virtual T Target
        {
            get
            { 
                // Returns null once the target is collected; check the result rather than IsAlive,
                // because collection can happen between the two calls.
                return (T)_weakRef.Target; 
            }
        }

        /// <summary>
        /// Gets an indication whether the object referenced by the current WeakReference object is tracked after it is finalized.
        /// </summary>
        public virtual bool TrackResurrection
        {
            get
            { return _weakRef.TrackResurrection; }
        }
    }
}
