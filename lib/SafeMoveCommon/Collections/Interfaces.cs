using System.Collections.Specialized;

namespace SafeMoveCommon.Collections
{
    /// <summary>An item of a <see cref="SafeFunctionSet{T}"/>, stored under its id.</summary>
    public interface ISafeFunctionSetItem
    {
        int Id { get; }
    }

    /// <summary>An item that knows the undoable collection holding it.</summary>
    public interface IUndoableCollectionItem
    {
        INotifyCollectionChanged ContainingCollection { get; set; }
    }

    /// <summary>A collection with a maximum number of items.</summary>
    public interface ILimitedCollection<T>
    {
        int Count { get; }

        int Capacity { get; }

        bool Contains(T item);

        void Add(T item);

        bool Remove(T item);
    }
}
