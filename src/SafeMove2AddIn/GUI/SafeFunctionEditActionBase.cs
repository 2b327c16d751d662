/*
 * Implements IEditAction for child view models kept in a capacity-limited collection that belongs
 * to a container. Each operation first resolves the container: either the target itself or, for a
 * child, its parent found through the abstract GetCollectionContainer. It then fetches the
 * collection through GetCollection and returns quietly if either step yields null. Copy turns a
 * child into its data model. Paste turns a data model of an accepted type into a new child through
 * CreateViewModel and adds it when there is room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SafeMove2AddIn.Properties;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.GUI
{
	using SafeMoveCommon.Collections;
	using SafeMoveCommon.GUI;

	internal abstract class SafeFunctionEditActionBase<TCollectionContainer, TChildViewModel> : IEditAction
		where TCollectionContainer : class
		where TChildViewModel : class
	{
		/// <summary>
		/// Holds the exact runtime types that may be pasted. The check is Contains on GetType(), so
		/// an instance of a subclass of a listed type is rejected.
		/// </summary>
		HashSet<Type> compatibleDataModels;
		
		public SafeFunctionEditActionBase(IEnumerable<Type> compatibleDataModels)
		{
			this.compatibleDataModels = new HashSet<Type>(compatibleDataModels);
		}

		/// <summary>
		/// The cast sends the call to the IEnumerable overload; without it this constructor would
		/// resolve to itself.
		/// </summary>
		public SafeFunctionEditActionBase(params Type[] compatibleDataModels)
			: this((IEnumerable<Type>)compatibleDataModels)
		{
		}

		public string CanNotPasteReason { get; protected set; }
		public string CanNotCutReason { get; protected set; }
		public string CanNotCopyReason { get; protected set; }
		public string CanNotDeleteReason { get; protected set; }

		public virtual bool CanPaste(object objectToPaste, object pasteTarget)
		{
			var targetCollection = GetCollectionContainer(pasteTarget);
			if (targetCollection == null)
				return false;
			var collection = GetCollection(targetCollection);
			// Paste needs one free slot. For example, with Count 3 and Capacity 4 the check is 4
			// <= 4 and pasting is allowed; with Count 4 it is 5 <= 4 and pasting is refused.
			return collection != null && collection.Count + 1 <= collection.Capacity &&
			       compatibleDataModels.Contains(objectToPaste.GetType());
		}

		public void Paste(object objectToPaste, object pasteTarget)
		{
			// Running CanPaste again means a direct call to Paste still respects the capacity and
			// type rules, including any rules a subclass adds by overriding CanPaste.
			if (!CanPaste(objectToPaste, pasteTarget))
				return;

			// The container and collection are looked up again because CanPaste returns only a
			// bool.
			var targetCollection = GetCollectionContainer(pasteTarget);
			if (targetCollection == null)
				return;
			var collection = GetCollection(targetCollection);

			if (collection == null)
				return;

			// The new child is added only when CreateViewModel returns non-null and the
			// collection's own Contains does not already report it.
			var newChild = CreateViewModel(targetCollection, collection, objectToPaste);

			// paste doesnt guarantee doesnt contains
			if (newChild != null && !collection.Contains(newChild))
				collection.Add(newChild);
		}

		protected abstract ILimitedCollection<TChildViewModel> GetCollection(TCollectionContainer collectionContainer);
		protected abstract TCollectionContainer GetCollectionContainer(TChildViewModel child);
		protected abstract TChildViewModel CreateViewModel(TCollectionContainer targetCollection, ILimitedCollection<TChildViewModel> collection, object dataModel);

		/// <summary>
		/// Copy and delete are offered for any TChildViewModel without checking its container.
		/// Delete then silently does nothing if no container or collection can be found.
		/// </summary>
		public bool CanCopy(object objectToCopy)
		{
			return objectToCopy is TChildViewModel;
		}

		public object Copy(object objectToCopy)
		{
			var obj = (objectToCopy as TChildViewModel);
			if (obj == null)
				return null;

			return GetDataModel(obj);
		}

		protected abstract object GetDataModel(TChildViewModel child);

		public bool CanDelete(object objectToDelete)
		{
			return objectToDelete is TChildViewModel;
		}

		public void Delete(object objectToDelete)
		{
			var child = objectToDelete as TChildViewModel;
			if (child == null)
				return;

			var targetCollection = GetCollectionContainer(child);
			if (targetCollection == null)
				return;
			var collection = GetCollection(targetCollection);
			if (collection == null)
				return;

			collection.Remove(child);
		}

		/// <summary>
		/// A target that is itself a container takes precedence over being a child. Anything else,
		/// including null, gives null.
		/// </summary>
		protected TCollectionContainer GetCollectionContainer(object target)
		{
			var container = target as TCollectionContainer;
			if (container != null)
				return container;

			var child = target as TChildViewModel;
			// Here child is typed TChildViewModel, so this call resolves to the abstract overload
			// rather than back to this method.
			if (child != null)
				return GetCollectionContainer(child);

			return null;
		}
	}
}
