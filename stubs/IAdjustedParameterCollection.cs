// Stand-in of the instrument SDK: the feedback an instrument answers to a change, built in memory
// by the simulated instrument.
using System;
using System.Collections.Generic;

namespace OlympusNDT.Instrumentation.NET
{
    /// <summary>
    /// The parameters the instrument adjusted, and one nested collection per child object it
    /// adjusted, each naming its object by type (1 beam, 2 gate) and key (its index).
    /// </summary>
    public class IAdjustedParameterCollection : IDisposable
    {
        internal const uint BeamType = 1;
        internal const uint GateType = 2;

        private readonly uint _objectType;
        private readonly ulong _objectKey;
        private readonly List<IAdjustedParameter> _parameters = new List<IAdjustedParameter>();
        private readonly List<IAdjustedParameterCollection> _collections = new List<IAdjustedParameterCollection>();

        /// <summary>
        /// A key of uint.MaxValue says that no object was made or named.
        /// </summary>
        internal IAdjustedParameterCollection(uint objectType = 0, ulong objectKey = uint.MaxValue)
        {
            this._objectType = objectType;
            this._objectKey = objectKey;
        }

        internal IAdjustedParameterCollection Add(string name, object value)
        {
            this._parameters.Add(new IAdjustedParameter(name, value));
            return this;
        }

        internal IAdjustedParameterCollection Add(IAdjustedParameterCollection collection)
        {
            this._collections.Add(collection);
            return this;
        }

        public uint GetCount() => (uint)this._parameters.Count;

        public IAdjustedParameter GetAdjustedParameter(uint index) => this._parameters[(int)index];

        public uint GetAdjustedParameterCollectionCount() => (uint)this._collections.Count;

        public IAdjustedParameterCollection GetAdjustedParameterCollection(uint index) => this._collections[(int)index];

        public uint GetObjectType() => this._objectType;

        public ulong GetObjectKey() => this._objectKey;

        public void Dispose()
        {
        }
    }

    public class IAdjustedParameter
    {
        private readonly string _name;
        private readonly object _value;

        internal IAdjustedParameter(string name, object value)
        {
            this._name = name;
            this._value = value;
        }

        public string GetParameterName() => this._name;

        /// <summary>
        /// Boxed as the type of the property it names.
        /// </summary>
        public object GetAdjustedValue() => this._value;
    }
}
