/*
 * Wraps a device-side object so its settings can be bound as properties with change notification.
 * Plain setters go through SetProperty or the SetPropertyEx variants, which call the device and
 * then raise PropertyChanged. Adjustable settings go through SetPropertyAdjustments, which sends
 * the value and passes the device's feedback to ApplyAdjustments. That feedback writes writable
 * Double properties directly, marks the rest stale so AdjustedProperty re-reads them on the next
 * get, and forwards nested feedback to child collections registered by type id. A shared lock and
 * flag keep these feedback writes from being sent back to the device.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using OlympusNDT.Instrumentation.NET;


namespace OlympusNDT.Instrumentation.Wpf
{

    public class AdjustableBase<I> : INotifyPropertyChanged, IAdjustableBase, IDisposable
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected I _adjustableObject;
        /// <summary>
        /// Guards _adjustmentsInternal. Monitor locks are reentrant, so the setter run from inside
        /// ApplyAdjustments can take this lock again on the same thread.
        /// </summary>
        private Object _adjustmentsLock = new object();
        /// <summary>
        /// True only while ApplyAdjustments writes a property through reflection; it tells
        /// SetPropertyAdjustments to store the value without calling the device.
        /// </summary>
        private bool _adjustmentsInternal = false;
        /// <summary>
        /// Per property name, true means stale, so the next AdjustedProperty get re-reads from the
        /// device, and false means the cached field is current; a missing name counts as stale.
        /// </summary>
        private Dictionary<string, bool> _adjustedParameters = new Dictionary<string, bool>();

        /// <summary>
        /// Child collections keyed by the object type id that nested feedback reports; BeamSet
        /// registers its beams as 1 and Beam registers its gates as 2.
        /// </summary>
        private Dictionary<int, IAdjustableCollection> _adjustedCollections = new Dictionary<int, IAdjustableCollection>();

        public delegate void void_SetPropertyEx<T>(T value);
        public delegate bool bool_SetPropertyEx<T>(T value);
        public delegate IAdjustedParameterCollection adjustments_SetPropertyEx<T>(T value);
        public delegate bool boolean_SetPropertyEx<T>(T value);
        public delegate T typed_Action<T>();


        public AdjustableBase(I adjustableObject) {
            this._adjustableObject = adjustableObject;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same type id is registered twice.
        /// </summary>
        public void RegisterAdjustableChild(int typeId, IAdjustableCollection collection)
        {
            this._adjustedCollections.Add(typeId, collection);
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            onChanged?.Invoke();
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// On failure the field is cleared to null rather than kept, and PropertyChanged is still
        /// raised, so bindings read back the cleared value.
        /// </summary>
        protected bool SetPropertyEx(ref String str, String value, void_SetPropertyEx<String> extendedCall, [CallerMemberName] string propertyName = null)
        {
            if (Object.Equals(str, value))
            {
                return false;
            }

            try
            {
                extendedCall(value);
                str = value;
            }
            catch (Exception)
            {
                str = null;
            }

            this.RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetPropertyEx<T>(ref Nullable<T> nullable, T value, void_SetPropertyEx<T> extendedCall, [CallerMemberName] string propertyName = null) where T : struct
        {
            if (Object.Equals(nullable, value))
            {
                return false;
            }

            try
            {
                extendedCall(value);
                nullable = value;
            }
            catch (Exception)
            {
                nullable = null;
            }

            this.RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetPropertyEx<T>(ref T disposable, T value, void_SetPropertyEx<T> extendedCall, [CallerMemberName] string propertyName = null) where T : IDisposable
        {
            if (Object.Equals(disposable, value))
            {
                return false;
            }

            try
            {
                extendedCall(value);
            }
            catch (Exception)
            {
            }

            disposable?.Dispose();
            disposable = default(T);
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Stores the value only when extendedCall returns true; a false result or an exception
        /// leaves the field null, and the method still returns true whenever the value differed.
        /// </summary>
        protected bool SetPropertyExBool<T>(ref Nullable<T> nullable, T value, bool_SetPropertyEx<T> extendedCall, [CallerMemberName] string propertyName = null) where T : struct
        {
            if (Object.Equals(nullable, value))
            {
                return false;
            }

            try
            {
                if (extendedCall(value))
                {
                    nullable = value;
                } else
                {
                    nullable = null;
                }
                
            }
            catch (Exception)
            {
                nullable = null;
            }

            this.RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The field is written before the lock check so a reflective write from ApplyAdjustments
        /// still updates the cache. Otherwise the value goes to the device, and the returned
        /// feedback is applied and then disposed.
        /// </summary>
        internal bool SetPropertyAdjustments<T>(ref T property, T value, adjustments_SetPropertyEx<T> adjustingCall, [CallerMemberName] string propertyName = null)
        {
            property = value;

            lock (_adjustmentsLock)
            {
                if (_adjustmentsInternal)
                {
                    return true;
                }
            }

            using (IAdjustedParameterCollection adjustmentFeedback = adjustingCall(value))
            {
                ApplyAdjustments(adjustmentFeedback);
            }

            return true;
        }

        /// <summary>
        /// Example: the first get of AscanDataSize finds no entry, calls getCall and caches the
        /// result as current. Later gets return the field until ApplyAdjustments marks that name
        /// true again.
        /// </summary>
        protected T AdjustedProperty<T>(ref T property, typed_Action<T> getCall, [CallerMemberName] string propertyName = null)
        {
            if (!this._adjustedParameters.ContainsKey(propertyName) ||
                this._adjustedParameters[propertyName] == true)
            {
                property = getCall();
                this._adjustedParameters[propertyName] = false;
            }

            return property;
        }

        /// <summary>
        /// A writable Double property with the reported name is written directly. Any other name,
        /// including a read-only property or one with no matching property, is marked stale. Every
        /// name is notified either way.
        /// </summary>
        public void ApplyAdjustments(IAdjustedParameterCollection adjustmentFeedback)
        {
            // Top-level parameters are written or marked stale and notified before any nested
            // collection is handled.
            for(uint i = 0; i < adjustmentFeedback.GetCount(); ++i)
            {
                IAdjustedParameter adjustedParameter = adjustmentFeedback.GetAdjustedParameter(i);
                String adjustedName = adjustedParameter.GetParameterName();
                PropertyInfo adjustedProperty = this.GetType().GetProperty(adjustedName);
                if (adjustedProperty?.PropertyType == typeof(Double) && adjustedProperty.CanWrite)
                {
                    lock (_adjustmentsLock)
                    {
                        this._adjustmentsInternal = true;
                        // Runs the property's setter on this thread; with the flag set,
                        // SetPropertyAdjustments stores the value and returns before sending
                        // anything back to the device.
                        adjustedProperty.SetValue(this, adjustedParameter.GetAdjustedValue());
                        this._adjustmentsInternal = false;
                    }

                    this._adjustedParameters[adjustedName] = false;
                }
                else
                {
                    this._adjustedParameters[adjustedName] = true;
                }

                RaisePropertyChanged(adjustedName);
            }

            uint count = adjustmentFeedback.GetAdjustedParameterCollectionCount();


            for (uint i = 0; i < count; ++i)
            {
                using (IAdjustedParameterCollection collection = adjustmentFeedback.GetAdjustedParameterCollection(i))
                {
                    int type = (int)collection.GetObjectType();
                    int key = (int)collection.GetObjectKey();

                    // Feedback for a type with no registered collection is dropped; the object key
                    // is used as the index into the registered collection.
                    if (this._adjustedCollections.ContainsKey(type))
                    {
                        this._adjustedCollections[type].GetAdjustableObject(key).ApplyAdjustments(collection);
                    }
                }
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
            // A null wrapped object fails the type test and is skipped.
            if (this._adjustableObject is IDisposable)
            {
                ((IDisposable)this._adjustableObject).Dispose();
            }
        }
    }

}
